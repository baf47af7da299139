// Plain stand-in for SQL Server, which no registry serves: it runs no T-SQL. It listens on
// 127.0.0.1 at the port given as its argument and speaks just enough TDS for Mono's SqlClient.
// It keeps in memory the databases and the names of the tables, procedures and functions created
// in each; a batch is told apart by its first words alone, and no rows are stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServer
{
    public class Program
    {
        private static readonly object objLock = new object();
        private static readonly Dictionary<string, int> dctDatabaseIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { { "master", 1 } };
        // Per database: object name to its kind (TABLE, PROCEDURE or FUNCTION)
        private static readonly Dictionary<string, Dictionary<string, string>> dctObjects = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase) { { "master", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) } };

        public static void Main(string[] args)
        {
            TcpListener lsnServer = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            lsnServer.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);

            while (true)
            {
                TcpClient cliClient = lsnServer.AcceptTcpClient();
                new Thread(() => Serve(cliClient)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient cliClient)
        {
            string strDatabase = "master";
            byte bytType;
            byte[] bytMessage;

            using (cliClient)
            using (NetworkStream stmClient = cliClient.GetStream())
            {
                // A client gone mid-message ends its connection only
                try
                {
                    while (ReadMessage(stmClient, out bytType, out bytMessage))
                    {
                        MemoryStream stmReply = new MemoryStream();

                        if (bytType == 0x12)
                            WritePreLogin(stmReply);
                        else if (bytType == 0x10)
                            strDatabase = Login(bytMessage, stmReply);
                        else if (bytType == 0x01)
                            RunBatch(strDatabase, bytMessage, stmReply);
                        else if (bytType == 0x03)
                            RunProcedure(strDatabase, bytMessage, stmReply);
                        else
                            WriteError(stmReply, 50000, "The SQL Server stand-in does not take TDS messages of type " + bytType);

                        WriteMessage(stmClient, stmReply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        // A message is one or more packets, the last with the status bit 0x01 (end of message)
        private static bool ReadMessage(Stream stmClient, out byte bytType, out byte[] bytMessage)
        {
            MemoryStream stmMessage = new MemoryStream();
            byte[] bytHeader = new byte[8];
            bytType = 0;
            bytMessage = null;

            do
            {
                if (!ReadFully(stmClient, bytHeader, 8)) return false;
                byte[] bytData = new byte[(bytHeader[2] << 8 | bytHeader[3]) - 8];
                if (!ReadFully(stmClient, bytData, bytData.Length)) return false;
                bytType = bytHeader[0];
                stmMessage.Write(bytData, 0, bytData.Length);
            } while ((bytHeader[1] & 0x01) == 0);

            bytMessage = stmMessage.ToArray();
            return true;
        }

        private static bool ReadFully(Stream stmClient, byte[] bytBuffer, int intCount)
        {
            int intRead = 0;
            while (intRead < intCount)
            {
                int intPart = stmClient.Read(bytBuffer, intRead, intCount - intRead);
                if (intPart <= 0) return false;
                intRead += intPart;
            }
            return true;
        }

        // The reply goes in one packet of type 0x04 (tabular result)
        private static void WriteMessage(Stream stmClient, byte[] bytData)
        {
            int intLength = bytData.Length + 8;
            // Each reply goes out as one packet, its length held in two header bytes, whatever
            // packet size the login asked for; SQL Server splits a longer reply into packets of
            // the negotiated size.
            stmClient.Write(new byte[] { 0x04, 0x01, (byte)(intLength >> 8), (byte)intLength, 0, 0, 1, 0 }, 0, 8);
            stmClient.Write(bytData, 0, bytData.Length);
        }

        // Options VERSION and ENCRYPTION, the latter "not supported", so the client stays in plain text
        private static void WritePreLogin(MemoryStream stmReply)
        {
            byte[] bytReply = { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 };
            stmReply.Write(bytReply, 0, bytReply.Length);
        }

        private static string Login(byte[] bytLogin, MemoryStream stmReply)
        {
            // Only the packet size and the database name are read from the login, so any user name
            // and password are accepted; SQL Server checks them and answers a failed login with
            // error 18456.
            int intPacketSize = BitConverter.ToInt32(bytLogin, 8);
            string strDatabase = Encoding.Unicode.GetString(bytLogin, BitConverter.ToUInt16(bytLogin, 68), 2 * BitConverter.ToUInt16(bytLogin, 70));
            if (strDatabase == "") strDatabase = "master";

            lock (objLock)
            {
                if (!dctDatabaseIds.ContainsKey(strDatabase))
                {
                    WriteError(stmReply, 4060, "Cannot open database \"" + strDatabase + "\" requested by the login. The login failed.");
                    return strDatabase;
                }
            }

            MemoryStream stmToken = new MemoryStream();
            stmToken.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 }, 0, 5);
            WriteBVarChar(stmToken, "SQL Server stand-in");
            stmToken.Write(new byte[] { 15, 0, 0, 0 }, 0, 4);
            WriteToken(stmReply, 0xAD, stmToken.ToArray());

            stmToken = new MemoryStream();
            stmToken.WriteByte(0x04);
            WriteBVarChar(stmToken, intPacketSize.ToString());
            WriteBVarChar(stmToken, intPacketSize.ToString());
            WriteToken(stmReply, 0xE3, stmToken.ToArray());

            // The collation SQL_Latin1_General_CP1_CI_AS, which SqlClient needs to send text parameters
            WriteToken(stmReply, 0xE3, new byte[] { 0x07, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });

            WriteDone(stmReply, 0x00, 0, 0);
            return strDatabase;
        }

        // SQL batch: after ALL_HEADERS, the text in UCS-2
        private static void RunBatch(string strDatabase, byte[] bytRequest, MemoryStream stmReply)
        {
            int intOffset = HeadersLength(bytRequest);
            string strSQL = Encoding.Unicode.GetString(bytRequest, intOffset, bytRequest.Length - intOffset);
            Match mtcSQL;

            lock (objLock)
            {
                if ((mtcSQL = Regex.Match(strSQL, @"^\s*SELECT\s+DB_ID\s*\(\s*'([^']*)'\s*\)", RegexOptions.IgnoreCase)).Success)
                {
                    int intId;
                    // COLMETADATA: one nullable int column (INTN, 4 bytes) with no name
                    stmReply.Write(new byte[] { 0x81, 1, 0, 0, 0, 0, 0, 0x01, 0x00, 0x26, 4, 0 }, 0, 12);
                    stmReply.WriteByte(0xD1);
                    if (dctDatabaseIds.TryGetValue(mtcSQL.Groups[1].Value, out intId))
                    {
                        stmReply.WriteByte(4);
                        stmReply.Write(BitConverter.GetBytes(intId), 0, 4);
                    }
                    else
                        stmReply.WriteByte(0);
                    WriteDone(stmReply, 0x10, 0xC1, 1);
                }
                else if ((mtcSQL = Regex.Match(strSQL, @"^\s*CREATE\s+DATABASE\s+\[?(\w+)", RegexOptions.IgnoreCase)).Success)
                {
                    if (dctDatabaseIds.ContainsKey(mtcSQL.Groups[1].Value))
                        WriteError(stmReply, 1801, "Database '" + mtcSQL.Groups[1].Value + "' already exists. Choose a different database name.");
                    else
                    {
                        // Ids here count up from 2, after master's 1, while SQL Server keeps 1 to
                        // 4 for master, tempdb, model and msdb, so its first user database gets at
                        // least 5.
                        dctDatabaseIds.Add(mtcSQL.Groups[1].Value, dctDatabaseIds.Count + 1);
                        dctObjects.Add(mtcSQL.Groups[1].Value, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
                        WriteDone(stmReply, 0x00, 0, 0);
                    }
                }
                else if ((mtcSQL = Regex.Match(strSQL, @"^\s*CREATE\s+(TABLE|PROCEDURE|FUNCTION)\s+(\[?\w+\]?\.)?\[?(\w+)", RegexOptions.IgnoreCase)).Success)
                {
                    if (dctObjects[strDatabase].ContainsKey(mtcSQL.Groups[3].Value))
                        WriteError(stmReply, 2714, "There is already an object named '" + mtcSQL.Groups[3].Value + "' in the database.");
                    else
                    {
                        // The schema prefix is dropped, so one name in two schemas counts as a
                        // duplicate here, unlike SQL Server, where an object name needs to be
                        // unique only within its schema.
                        dctObjects[strDatabase].Add(mtcSQL.Groups[3].Value, mtcSQL.Groups[1].Value.ToUpperInvariant());
                        WriteDone(stmReply, 0x00, 0, 0);
                    }
                }
                else
                    WriteError(stmReply, 50000, "The SQL Server stand-in runs no T-SQL; this batch was not run: " + strSQL.Trim().Split('\n')[0]);
            }
        }

        // RPC: after ALL_HEADERS, the procedure's name (its length in characters, then UCS-2)
        private static void RunProcedure(string strDatabase, byte[] bytRequest, MemoryStream stmReply)
        {
            int intOffset = HeadersLength(bytRequest);
            string strName = Encoding.Unicode.GetString(bytRequest, intOffset + 2, 2 * BitConverter.ToUInt16(bytRequest, intOffset));
            string strKind;
            // The lookup likewise keeps only the last part of the name and ignores any schema or
            // database before it.
            strName = Regex.Match(strName, @"\[?(\w+)\]?$").Groups[1].Value;

            lock (objLock)
            {
                if (dctObjects[strDatabase].TryGetValue(strName, out strKind) && strKind == "PROCEDURE")
                    WriteError(stmReply, 50000, "The SQL Server stand-in runs no T-SQL; procedure '" + strName + "' was not run.");
                else
                    WriteError(stmReply, 2812, "Could not find stored procedure '" + strName + "'.");
            }
        }

        private static int HeadersLength(byte[] bytMessage)
        {
            return BitConverter.ToInt32(bytMessage, 0);
        }

        // ERROR token (number, state 1, class 16, message, server, procedure, line), then DONE with its error bit
        private static void WriteError(MemoryStream stmReply, int intNumber, string strMessage)
        {
            MemoryStream stmToken = new MemoryStream();
            stmToken.Write(BitConverter.GetBytes(intNumber), 0, 4);
            stmToken.Write(new byte[] { 1, 16 }, 0, 2);
            stmToken.Write(BitConverter.GetBytes((ushort)strMessage.Length), 0, 2);
            stmToken.Write(Encoding.Unicode.GetBytes(strMessage), 0, 2 * strMessage.Length);
            WriteBVarChar(stmToken, "");
            WriteBVarChar(stmToken, "");
            stmToken.Write(BitConverter.GetBytes(1), 0, 4);
            WriteToken(stmReply, 0xAA, stmToken.ToArray());
            WriteDone(stmReply, 0x02, 0, 0);
        }

        private static void WriteToken(MemoryStream stmReply, byte bytToken, byte[] bytData)
        {
            stmReply.WriteByte(bytToken);
            stmReply.Write(BitConverter.GetBytes((ushort)bytData.Length), 0, 2);
            stmReply.Write(bytData, 0, bytData.Length);
        }

        private static void WriteDone(MemoryStream stmReply, ushort intStatus, ushort intCommand, long lngRows)
        {
            stmReply.WriteByte(0xFD);
            stmReply.Write(BitConverter.GetBytes(intStatus), 0, 2);
            stmReply.Write(BitConverter.GetBytes(intCommand), 0, 2);
            stmReply.Write(BitConverter.GetBytes(lngRows), 0, 8);
        }

        private static void WriteBVarChar(MemoryStream stmToken, string strValue)
        {
            stmToken.WriteByte((byte)strValue.Length);
            stmToken.Write(Encoding.Unicode.GetBytes(strValue), 0, 2 * strValue.Length);
        }
    }
}

/*
 * Builds the application's SQL Server schema from literal SQL text sent through DataManager. Each
 * method returns true when its statements complete and false when any exception is thrown. The
 * database is created through the DataManager.DataBaseName.SQL_DATABASE_EMPTY connection. Tables,
 * the Label_Search procedure and the two barcode functions go through the overload that takes no
 * database name. Label_Search reads the three tables and calls StringToToBarcode128, which in turn
 * calls BC128IsNumber, so the helper function is created before the function that uses it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using FALCO.Shared;

namespace LabelPrinter.Classes
{
    public class InitApplication
    {
        /// <summary>
        /// Used both in the DB_ID lookup and in CREATE DATABASE; it is joined into the SQL text
        /// without quoting, so it must stay a plain identifier.
        /// </summary>
        public static string DB = "BOXLABELS";

        /// <summary>
        /// Returns true when DB_ID finds a database named DB, and false when it does not or when
        /// the query throws.
        /// </summary>
        public static Boolean CheckDatabase()
        {
            bool blnFail = true;
            string strSQL = "SELECT DB_ID('" + InitApplication.DB + "')";

            try {
                // DB_ID gives NULL for an unknown name; a scalar equal to DBNull.Value is treated
                // as not found.
                blnFail = DataManager.ExecuteScalar(DataManager.DataBaseName.SQL_DATABASE_EMPTY, CommandType.Text, strSQL) != System.DBNull.Value;
            }
            catch (Exception ex)
            {
                blnFail = false;
            }

            return blnFail;
        }

        public static Boolean CreateDatabase()

        {
            bool blnFail = true;
            string strSQL = "CREATE DATABASE " + InitApplication.DB;
            
            try
            {
                // Uses the SQL_DATABASE_EMPTY connection, not the default one used by the other
                // methods; if DB already exists, CREATE DATABASE raises an error, which the catch
                // turns into false.
                DataManager.ExecuteNonQuery(DataManager.DataBaseName.SQL_DATABASE_EMPTY, CommandType.Text, strSQL);
                blnFail = true;
            }
            catch (Exception ex)
            {
                blnFail = false;
            }

            return blnFail;
        }


        /// <summary>
        /// Creates InvoicePoint, Label and ShipTo in that order, with every column nullable and no
        /// keys; it stops at the first statement that throws.
        /// </summary>
        public static Boolean CreateTables()
        {
            bool blnFail = true;
            

            string strSQL = "";
            try
            {
                strSQL = "CREATE TABLE InvoicePoint(InvPointCode varchar(3) NULL,CompanyCode varchar(3) NULL,InvPoint varchar(30) NULL,Country varchar(15) NULL,AddressMain varchar(30) NULL,Address1 varchar(30) NULL,Address2 varchar(30) NULL," +
                        "Address3 varchar(30) NULL,Address4 varchar(30) NULL,Address5 varchar(30) NULL,TelephoneMain varchar(15) NULL,FaxMain varchar(15) NULL)";

                DataManager.ExecuteNonQuery(CommandType.Text, strSQL);


                // Label_Search joins Label to ShipTo on CustomerCode plus COShipToCode and to
                // InvoicePoint on InvPointCode, so these column types must stay in step with the
                // other two tables.
                strSQL = "CREATE TABLE Label(PlantCode varchar(3) NULL,BoxNo decimal(14, 0) NULL,FPN varchar(15) NULL,MADEIN varchar(15) NULL,REV varchar(3) NULL,CustomerCode varchar(6) NULL,CPN varchar(20) NULL," +
                        "CORev varchar(3) NULL,Qty decimal(14, 0) NULL,Weight decimal(20, 4) NULL,DateCode varchar(10) NULL,COLable varchar(80) NULL,COPONo varchar(15) NULL,CONo decimal(6, 0) NULL,SONo decimal(6, 0) NULL,ShipmentWH varchar(3) NULL,COShipToCode varchar(1) NULL,PalleteNo decimal(6, 0) NULL,ShipmentNo decimal(6, 0) NULL," +
                        "PaleSo int NULL,ReleaseNo decimal(2, 0) NULL,QtyReq decimal(14, 0) NULL,QtyBox decimal(14, 0) NULL,CO_SO decimal(6, 0) NULL,ShipmentClassCode varchar(1) NULL,InvPointCode varchar(3) NULL)";
                DataManager.ExecuteNonQuery(CommandType.Text, strSQL);

                strSQL = "CREATE TABLE ShipTo(CustomerCode varchar(6) NULL,ShipToCode varchar(1) NULL,Name varchar(30) NULL,Name2 varchar(30) NULL,Address varchar(150) NULL,Address2 varchar(50) NULL," +
                        "Address3 varchar(50) NULL,Address4 varchar(50) NULL,Address5 varchar(50) NULL,Country varchar(15) NULL,ReelLabelFormat varchar(1) NULL,AddressTel varchar(15) NULL)";
                DataManager.ExecuteNonQuery(CommandType.Text, strSQL);

                // Reached only if all three statements succeeded; a failure part way leaves the
                // earlier tables in place, so running again fails at the first CREATE TABLE.
                blnFail = true;
            }
            catch (Exception ex)
            {
                blnFail = false;
            }

            return blnFail;

        }

        public static Boolean CreateStoredProcedures()
        {
            bool blnFail = true;


            string strSQL = "";
            try
            {
                 // The procedure assembles a SELECT at run time over Label A, inner-joined to
                 // ShipTo S and InvoicePoint I, with a WHERE clause that starts as A.BoxNo>0 and
                 // ORDER BY PlantCode, BoxNo. The '''' pairs in the field list become empty string
                 // literals for Mixed and ParentPlant in the generated SQL.
                 strSQL = "CREATE PROCEDURE [dbo].[Label_Search] " +
                    "@vchShipmentWH	VARCHAR(3)='', " +
                    "@numShipmentNo	NUMERIC(6,0)=NULL, " +
                    "@vchPalletWH	VARCHAR(3)='', " +
                    "@numPalletNo	NUMERIC(6,0)=NULL, " +
                    "@vchPlantCode VARCHAR(3)='', " +
                    "@numBoxNo		NUMERIC(14,0)=NULL " +
                    "AS BEGIN " +
                    "DECLARE @vchSQL	VARCHAR(5000) " +
                    "DECLARE @vchFields	VARCHAR(1000) " +
                    "DECLARE @vchWhere	VARCHAR(2000) " +
                    "DECLARE @vchTable	VARCHAR(200) " +
                    "DECLARE @vchInner	VARCHAR(1000) " +
                    "DECLARE @vchOrderBy VARCHAR(500) " +
                    "SET @vchTable='Label' " +
                    "SET @vchFields='A.ShipmentWH Warehouse,A.ShipmentNo,A.ShipmentClassCode,A.PalleteNo,A.PlantCode,A.BoxNo,A.CustomerCode,A.FPN,A.CPN,A.Qty QTY,A.Weight,CAST(1 AS BIT) Sel,A.REV,A.COPONo PONo,A.CORev CPNREV,S.Address2,S.Address3,S.Address4,S.Address5,S.Address,S.Country ShipToCountry,S.AddressTel,A.ReleaseNo POLine,I.AddressMain FromAdd,I.Address1 FromAdd2,I.Address2 FromAdd3," +
                    "I.Address3 FromAdd4,I.Address4 FromAdd5,I.Country FromCountry,I.TelephoneMain FROMADDTEL,'''' Mixed,'''' ParentPlant,NULL ParentBoxNo,NULL Page,dbo.StringToToBarcode128(A.COPONo) PONo128,dbo.StringToToBarcode128(A.CPN) CPN128,A.DateCode' " +
                    "SET @vchWhere='A.BoxNo>0' " +
                    "SET @vchInner='INNER JOIN ShipTo S ON A.CustomerCode=S.CustomerCode AND A.COShipToCode=S.ShipToCode INNER JOIN InvoicePoint I ON A.InvPointCode=I.InvPointCode' " ;

                 // Each non-null number adds a filter paired with a code: shipment number with
                 // @vchShipmentWH, pallet number with @vchPalletWH (compared to A.ShipmentWH), and
                 // box number with @vchPlantCode. REPLACE doubles any quotes in the codes. For
                 // example, W1 and 12 give WHERE A.BoxNo>0 AND A.ShipmentWH='W1' AND
                 // A.ShipmentNo=12. With all numbers null, the procedure returns every joined row
                 // with a positive BoxNo.
                 strSQL = strSQL +   "IF NOT @numShipmentNo IS NULL " +
                        "SET @vchWhere=@vchWhere + ' AND A.ShipmentWH=''' + REPLACE(@vchShipmentWH, '''', '''''') + ''' AND A.ShipmentNo=' + CAST(@numShipmentNo AS VARCHAR) " +
                        "IF NOT @numPalletNo IS NULL " +
                        "SET @vchWhere=@vchWhere + ' AND A.ShipmentWH=''' + REPLACE(@vchPalletWH, '''', '''''') + ''' AND A.PalleteNo=' + CAST(@numPalletNo AS VARCHAR) " +
                        "IF NOT @numBoxNo IS NULL " +
                        "SET @vchWhere=@vchWhere + ' AND A.PlantCode=''' + REPLACE(@vchPlantCode, '''', '''''') + ''' AND A.BoxNo=' + CAST(@numBoxNo AS VARCHAR) " +
                        "SET @vchOrderBy='A.PlantCode,A.BoxNo' " +
                        "SET @vchSQL='SELECT ' + @vchFields + ' FROM ' + @vchTable + ' A ' + @vchInner + ' WHERE ' + @vchWhere + ' ORDER BY ' + @vchOrderBy " +
                        "EXECUTE(@vchSQL) " +
                        "END";

                // StringToToBarcode128 appears only inside the EXECUTE string, so it is resolved
                // when a search runs and not when the procedure is created.
                DataManager.ExecuteNonQuery(CommandType.Text, strSQL);


                blnFail = true;
            }
            catch (Exception ex)
            {
                blnFail = false;
            }
           
            return blnFail;
        }


        /// <summary>
        /// If BC128IsNumber is created but the second statement throws, the helper stays in the
        /// database and the method still returns false.
        /// </summary>
        public static Boolean CreateUserFunctions()
        {
            bool blnFail = true;
            string strSQL = "";
            try
            {
                // BC128IsNumber returns -1 when the @mincharPos characters starting at 0-based
                // @charPos all exist and are digits, scanning from the last one back. Otherwise it
                // returns a non-negative offset: the first non-digit it meets, or @mincharPos-1
                // when the run would pass the end. For example, 'AB1234' with @charPos 2 and
                // @mincharPos 4 checks offsets 5, 4, 3 and 2, finds only digits and returns -1.
                strSQL = "CREATE FUNCTION [dbo].[BC128IsNumber] (@Input@Value AS VARCHAR(100),@charPos AS INT,@mincharPos AS INT) RETURNS INT " +
                    "AS BEGIN SET @mincharPos = @mincharPos - 1 " +
                     "IF (@charPos + @mincharPos < LEN(@Input@Value)) " +
                    "BEGIN WHILE (@mincharPos >= 0) " +
                    "BEGIN IF (ASCII(Substring(@Input@Value, @charPos + @mincharPos + 1, 1)) < 48 OR ASCII(Substring(@Input@Value, @charPos + @mincharPos + 1, 1)) > 57) " +
                    "BEGIN break END SET @mincharPos = @mincharPos - 1 END END return @mincharPos END";

                 DataManager.ExecuteNonQuery(CommandType.Text, strSQL);

                // StringToToBarcode128 returns '' for empty input or for any character outside
                // ASCII 32 to 126. While @isTableB is 1 it copies one character per step. It
                // switches to pair mode when the next 4 characters are digits at the start, or
                // when exactly 4 characters remain, and otherwise when the next 6 are digits. A
                // switch at the start begins with CHAR(205), a switch later adds CHAR(199), and a
                // start without a switch uses CHAR(204). Pair mode adds CHAR(200) and returns to
                // single characters once two digits no longer follow.
                strSQL = "CREATE FUNCTION [dbo].[StringToToBarcode128](@Value AS VARCHAR(100)) RETURNS VARCHAR(100) " +
                            "AS " +
                            "BEGIN " +
                            "DECLARE @charPos AS INT " +
                            "DECLARE @mincharPos AS INT " +
                            "DECLARE @currentChar AS INT " +
                            "DECLARE @checksum AS INT " +
                            "DECLARE @isTableB AS BIT " +
                            "DECLARE @isValid AS BIT " +
                            "DECLARE @returnValue AS VARCHAR(100) " +
                            "DECLARE @charCount AS INT " +
                            "SET @isTableB = 1 " +
                            "SET @isValid = 1 " +
                            "SET @returnValue = '' " +
                            "IF LEN(@Value) > 0 " +
                            "BEGIN " +
                            "SET @charCount=0 " +
                            "WHILE (@charCount < LEN(@Value)) " +
                            "BEGIN " +
                            "SET @currentChar = ASCII(Substring(@Value, @charCount + 1, 1)) " +
                            "IF NOT(@currentChar >= 32 AND @currentChar <= 126) " +
                            "BEGIN " +
                            "SET @isValid = 0 " +
                            "BREAK " +
                            "END " +
                            "SET @charCount = @charCount + 1 " +
                            "END " +

                            "IF @isValid = 1 " +
                            "BEGIN " +
                            "SET @charPos = 0 " +
                            "WHILE (@charPos < LEN(@Value)) " +
		                        "BEGIN " +
		                        "IF (@isTableB = 1) " +
		                        "BEGIN " +
		                        "IF (@charPos = 0 OR @charPos + 4 = LEN(@Value)) " +
		                        "SET @mincharPos = 4 " +
		                        "ELSE " +
                                    "SET @mincharPos = 6 " +
                                    "SET @mincharPos = dbo.BC128IsNumber(@Value, @charPos, @mincharPos) " +
                                    "IF (@mincharPos < 0) " +
                                    "BEGIN " +

                                    "IF (@charPos = 0) " +
                                    "BEGIN " +
                                    "SET @returnValue = CHAR(205) " +
                                    "END " +
                                    "ELSE " +
					"BEGIN " +
                                    "SET @returnValue = @returnValue + CHAR(199) " +
                                    "END " +
                                    "SET @isTableB = 0 " +
                                    "END " +
                                    "ELSE " +
                                    "BEGIN " +
                                    "if (@charPos = 0) " +
                                    "BEGIN " +
                                    "SET @returnValue = CHAR(204)\t" +
			"END " +
		"END " +
	"END " +
                    "IF (@isTableB = 0) " +
                    "BEGIN " +
                    "SET @mincharPos = 2 " +
                    "SET @mincharPos = dbo.BC128IsNumber(@Value, @charPos, @mincharPos) " +
                    "IF (@mincharPos < 0) " +
                    "BEGIN " +
                    "SET @currentChar = CONVERT(INT, (Substring(@Value, @charPos + 1, 2))) " +
                    "IF (@currentChar < 95) " +
                    "SET @currentChar = @currentChar + 32 " +
                    "ELSE " +
                    "SET @currentChar = @currentChar + 100 " +
                    "SET @returnValue = @returnValue + CHAR(@currentChar) " +
                    "SET @charPos = @charPos + 2 " +
                    "END " +
                    "ELSE " +
                    "BEGIN " +
                    "SET @returnValue = @returnValue + CHAR(200) " +
                    "SET @isTableB = 1 " +
                    "END " +
                    "END " +

                    "IF (@isTableB = 1) " +
                    "BEGIN " +
                    "SET @returnValue = @returnValue + Substring(@Value, @charPos + 1, 1) " +
                    "SET @charPos = @charPos + 1 " +
                    "END " +

                "END " +

                "SET @checksum = 0 " +
                "DECLARE @loop AS INT " +
                "SET @loop = 0 " +
                "WHILE @loop < LEN(@returnValue) " +
                "BEGIN " +
                "SET @currentChar = ASCII(Substring(@returnValue, @loop + 1, 1)) " +
                "IF @currentChar < 127 " +
                "SET @currentChar = @currentChar - 32 " +
                "ELSE " +
                "SET @currentChar = @currentChar - 100 " +
            "IF (@loop = 0) " +
            "SET @checksum = @currentChar " +
            "ELSE " +
            "SET @checksum = (@checksum + (@loop * @currentChar)) % 103 " +
            "SET @loop = @loop + 1 " +
        "END " +

        "IF @checksum < 95 " +
        "SET @checksum = @checksum + 32 " +
        "ELSE " +
        "SET @checksum = @checksum + 100 " +
        "SET @returnValue = @returnValue + CHAR(@checksum) + CHAR(206) " +
        "END " +
    "END " +
    "RETURN @returnValue " +
"END";


                // Each digit pair becomes value+32 if it is below 95, else value+100. The checksum
                // maps each output character back (below 127 minus 32, else minus 100), takes the
                // first as the start, then adds position times value modulo 103 and maps the
                // result forward. For example, '1234' gives CHAR(205), ',' for 12 and 'B' for 34.
                // The sums are (105+12)%103=14 and then (14+68)%103=82, which gives 'r', so the
                // result is CHAR(205)+',Br'+CHAR(206).
                DataManager.ExecuteNonQuery(CommandType.Text, strSQL);

                blnFail = true;
            }
            catch (Exception ex) {
                blnFail = false;
            }

            return blnFail;
        }
    }
}

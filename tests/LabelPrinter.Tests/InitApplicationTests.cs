using System.Net.Sockets;
using System.Threading;
using LabelPrinter.Classes;
using Xunit;

namespace LabelPrinter.Tests
{
    public class InitApplicationTests
    {
        [Fact]
        public void StepsBuildTheDatabaseOnce()
        {
            // The SQL Server stand-in, on the port of this project's App.config
            new Thread(() => SqlServer.Program.Main(new[] { "14331" })) { IsBackground = true }.Start();
            // Each refused probe waits 100 ms, so the wait lasts about five seconds at most; after
            // 50 tries the asserts run whether or not the server is up.
            for (int i = 0; i < 50 && !Listening(); i++) Thread.Sleep(100);

            Assert.False(InitApplication.CheckDatabase());
            Assert.True(InitApplication.CreateDatabase());
            Assert.True(InitApplication.CreateTables());
            Assert.True(InitApplication.CreateStoredProcedures());
            Assert.True(InitApplication.CreateUserFunctions());
            Assert.True(InitApplication.CheckDatabase());

            Assert.False(InitApplication.CreateDatabase());
            Assert.False(InitApplication.CreateTables());
        }

        private static bool Listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", 14331)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}

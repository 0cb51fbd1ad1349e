/*
 * Runs the bridge's two interfaces against the test server, hosted in this process on a free
 * loopback port. xUnit builds a new instance for each test, so each test gets its own port, its
 * own host with one empty provider "Clientes", and a bridge already pointed at it. Dispose
 * releases the bridge before aborting the host. Login and DropSession set up session state, and
 * ServerLines captures what the server prints, so tests can see the arguments as they arrived.
 * Failures are expected as COMException, with a message built from the exception's type name and
 * its text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace ComBridge.Tests
{
    /// <summary>
    /// Calls ComAppServer as a COM client would, against the stand-in server opened in this process.
    /// </summary>
    public class ComAppServerTests : IDisposable
    {
        /// <summary>
        /// Text that the dropped-session test expects after the TimeoutException type name.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Field initializers run before the constructor, so the port is chosen before the host
        /// opens on it.
        /// </summary>
        private readonly int port = FreePort();
        private ServiceHost host;
        private readonly ComAppServer server = new ComAppServer();
        private IComAppServer Bridge => server;
        private Midas.IAppServer Midas => server;
        /// <summary>
        /// Passed by ref to every provider call and never assigned by the tests, so it stays null;
        /// the log lines checked in the argument-shaping test end in null for this reason.
        /// </summary>
        private object ownerData;

        public ComAppServerTests()
        {
            host = AppServer.Program.Open(port, "Clientes");
            Bridge.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            server.Dispose();
            host.Abort();
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick a free port. Stopping the listener releases it so the
            // host can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        private void Login()
        {
            // The test server accepts any non-empty user and password and stores the user in the
            // session. Most of its operations refuse a session without one.
            Assert.Equal(0, Bridge.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
        }

        /// <summary>Returns the lines that the stand-in prints while the calls run.</summary>
        private static string ServerLines(Action calls)
        {
            // Console.Out is shared by the whole process, and the server writes its log with
            // Console.WriteLine in this same process. That is why redirecting it here captures the
            // server's lines.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { calls(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        private void DropSession()
        {
            // Aborting ends the session the bridge holds. The new host starts a fresh provider
            // list, so rows written earlier are gone, and its next session has no logged-in user.
            host.Abort();
            host = AppServer.Program.Open(port, "Clientes");
        }

        [Fact]
        public void Connect_SetAppserverReplacesTheChannelWithTheGivenHostAndPort()
        {
            // The default host is gone, so this login can only succeed if the bridge now uses the
            // new port.
            host.Abort();
            var other = FreePort();
            host = AppServer.Program.Open(other, "Clientes");
            Bridge.Set_Appserver("localhost", other.ToString());
            Login();
        }

        [Fact]
        public void Login_ReturnsServerResultAndData()
        {
            Assert.Equal(0, Bridge.ProgramLogin(new object[] { "ana", "secreto" }, out var dataOut, out var error));
            // The server answers a good login with an array holding just the user name.
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ReadProviderData_NamesRecordsRowsAndDataRequest()
        {
            Login();
            // Stores two rows. A Count of 1 returns only the first row, and RowRequest matches on
            // the first element, so the key 2 finds the row [2, "b"].
            Midas.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, 0, out _, ref ownerData);
            // Provider names come back as one comma-joined string; with a single provider there is
            // no comma.
            Assert.Equal("Clientes", Midas.AS_GetProviderNames());
            object prms = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 1, "a" } }, Midas.AS_GetRecords("Clientes", 1, out var recsOut, 0, "", ref prms, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { 2, "b" }, Midas.AS_RowRequest("Clientes", new object[] { 2 }, 0, ref ownerData));
            // The server echoes the data it receives.
            Assert.Equal(new object[] { "x", 3 }, Midas.AS_DataRequest("Clientes", new object[] { "x", 3 }));
        }

        [Fact]
        public void WriteProviderData_ApplyUpdatesAndExecuteAreReadBack()
        {
            Login();
            var result = Midas.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "a" } }, 0, out var errorCount, ref ownerData);
            // The server returns null here, so this checks that the bridge hands it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(0, errorCount);
            object execParams = new object[] { "p", 7 };
            // The server stores these params on the provider, and AS_GetParams returns them.
            Midas.AS_Execute("Clientes", "UPDATE", ref execParams, ref ownerData);

            object prms = DBNull.Value;
            // A negative Count returns every row.
            Assert.Equal(new object[] { new object[] { 1, "a" } }, Midas.AS_GetRecords("Clientes", -1, out _, 0, null, ref prms, ref ownerData));
            Assert.Equal(new object[] { "p", 7 }, Midas.AS_GetParams("Clientes", ref ownerData));
        }

        [Fact]
        public void Generic_ReturnsServerResultAndData()
        {
            Login();
            // The server returns the length of the input array, here 2, and echoes the array back.
            Assert.Equal(2, Bridge.Generic(new object[] { 1, "x" }, out var dataOut));
            Assert.Equal(new object[] { 1, "x" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerClock()
        {
            // The server reads the same clock in this same process, so one minute of slack is
            // enough.
            Assert.InRange(Bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesServer()
        {
            Login();
            // The server writes strings in quotes and arrays in brackets, which gives
            // ActualizarSalidas["PRG01"].
            Assert.Contains("ActualizarSalidas[\"PRG01\"]", ServerLines(() => Bridge.ActualizarSalidas("PRG01")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_SendsEveryArgument()
        {
            Login();
            Bridge.BuscarPathProgramaArreglo(new object[] { "PRG01" }, "-x", "A", "ana", out var dataOut);
            // The server packs the four arguments in order, so a missing or reordered argument
            // would show here.
            Assert.Equal(new object[] { new object[] { "PRG01" }, "-x", "A", "ana" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerResult()
        {
            Login();
            // Three input elements, so the result is 3.
            Assert.Equal(3, Bridge.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_SetsSessionCompany()
        {
            Login();
            Bridge.AsignaEmpresa(new object[] { "E01" });
            // The server stores the formatted array ["E01"] as the session company, and every
            // later log line ends with it, so any call will show it.
            Assert.Contains("empresa=[\"E01\"]", ServerLines(() => Bridge.BuscarFechaServidor()));
        }

        [Fact]
        public void EjecutarSQL_ReturnsServerResultDataAndError()
        {
            Login();
            // One input element, so the result is 1.
            Assert.Equal(1, Bridge.EjecutarSQL(new object[] { "SELECT 1" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void GenerarReporte_ReturnsServerResultDataAndError()
        {
            Login();
            Assert.Equal(1, Bridge.GenerarReporte(new object[] { "R01" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "R01" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Progreso_ReturnsServerResultDataAndError()
        {
            Login();
            // Two input elements, so the result is 2.
            Assert.Equal(2, Bridge.Progreso(new object[] { "R01", 50 }, out var dataOut, out var error));
            Assert.Equal(new object[] { "R01", 50 }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Reconnect_RetryingCallLogsInAgainAndReturnsTheAnswer()
        {
            Login();
            // The reopened provider is empty, so the expected answer is an empty array with 0
            // records.
            DropSession();
            object prms = DBNull.Value;
            // The stand-in refuses a session that is not logged in, so an answer proves the new login.
            Assert.Equal(new object[0], Midas.AS_GetRecords("Clientes", -1, out var recsOut, 0, null, ref prms, ref ownerData));
            Assert.Equal(0, recsOut);
        }

        [Fact]
        public void Errors_ServerFaultReachesCallerWithItsText()
        {
            Login();
            // The server rejects an unknown provider name, and the caller must get that exact text
            // as the COMException message.
            var e = Assert.Throws<COMException>(() => Midas.AS_GetParams("Nadie", ref ownerData));
            Assert.Equal("Proveedor desconocido: Nadie", e.Message);
        }

        [Fact]
        public void Close_DisposeClosesTheChannel()
        {
            // After Dispose, the message must start with ObjectDisposedException's full name
            // followed by two spaces.
            server.Dispose();
            var e = Assert.Throws<COMException>(() => Bridge.BuscarFechaServidor());
            Assert.StartsWith(typeof(ObjectDisposedException).FullName + "  ", e.Message);
        }

        [Fact]
        public void ArgumentShaping_GetRecordsNormalizesCommandTextAndParams()
        {
            Login();
            object prms = DBNull.Value;
            var lines = ServerLines(() =>
            {
                // A null CommandText must arrive as "" and DBNull params as [""]. In the second
                // call, the int 5 arrives as [5]. In both calls prms comes back as "".
                Midas.AS_GetRecords("Clientes", -1, out _, 0, null, ref prms, ref ownerData);
                Assert.Equal("", prms);
                prms = 5;
                Midas.AS_GetRecords("Clientes", -1, out _, 0, "c", ref prms, ref ownerData);
                Assert.Equal("", prms);
            });
            Assert.Contains("AS_GetRecords[\"Clientes\", -1, 0, \"\", [\"\"], null]", lines);
            Assert.Contains("AS_GetRecords[\"Clientes\", -1, 0, \"c\", [5], null]", lines);
        }

        [Fact]
        public void ArgumentShaping_DataRequestAndGenericSendDBNullAsEmptyString()
        {
            Login();
            // DBNull sent as data arrives as an array holding one empty string, and the server
            // echoes it back.
            Assert.Equal(new object[] { "" }, Midas.AS_DataRequest("Clientes", DBNull.Value));
            Bridge.Generic(DBNull.Value, out var dataOut);
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void Errors_EmptyPasswordAndNonArrayInput()
        {
            // An empty password makes the server return 1 with its error text, without throwing.
            Assert.Equal(1, Bridge.ProgramLogin(new object[] { "ana", "" }, out _, out var error));
            Assert.Equal("Usuario o contraseña vacíos", error);
            // A string where an array is expected must fail with a message starting with
            // InvalidCastException's full name.
            var e = Assert.Throws<COMException>(() => Bridge.EjecutarSQL("SELECT 1", out _, out _));
            Assert.StartsWith(typeof(InvalidCastException).FullName + "  ", e.Message);
        }

        /// <summary>
        /// On Mono the first call over a dropped net.tcp session fails with a TimeoutException.
        /// </summary>
        [Fact]
        public void DroppedSession_CallsThatDoNotRetryReportTheFailure()
        {
            Login();
            DropSession();
            object prms = null;
            // For AS_Execute, the expected message is the type name directly followed by the
            // inactivity text. For BuscarFechaServidor below, two spaces separate them.
            var e = Assert.Throws<COMException>(() => Midas.AS_Execute("Clientes", "", ref prms, ref ownerData));
            Assert.Equal(typeof(TimeoutException).FullName + Inactividad, e.Message);

            // Points the bridge at the reopened host again and logs in before dropping the session
            // a second time.
            Bridge.Set_Appserver("localhost", port.ToString());
            Login();
            DropSession();
            e = Assert.Throws<COMException>(() => Bridge.BuscarFechaServidor());
            Assert.Equal(typeof(TimeoutException).FullName + "  " + Inactividad, e.Message);

            Bridge.Set_Appserver("localhost", port.ToString());
            Login();
            DropSession();
            // Here the call itself returns 0, but dataOut is expected to hold 0 and the error text
            // must not be empty.
            Assert.Equal(0, Bridge.ProgramLogin(new object[] { "ana", "secreto" }, out var dataOut, out var error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }
    }
}

/*
 * Exercises KNmCendo the way a COM caller would, against the service hosted inside the test
 * process. For each test, xUnit builds a new instance: the constructor hosts the service on a free
 * loopback port and points a fresh KNmCendo at it, and Dispose aborts the host. The Login and Sql
 * helpers write to the shared dataOut and error fields, so each call overwrites the last call's
 * outputs. The service keeps one static in-memory database for the whole process, so tables and
 * the calls log survive from test to test. Because of that, each test uses its own table names.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KNmCendoBD;
using Xunit;
//----------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------
namespace KNmCendoBD.Tests
{
    /// <summary>
    /// Drives KNmCendo as a COM client would, against the stand-in service hosted in this process.
    /// </summary>
    public class KNmCendoTests : IDisposable
    {
        readonly int port;
        ServiceHost host;
        readonly KNmCendo server = new KNmCendo();
        object dataOut, ownerData;
        string error;

        public KNmCendoTests()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped once
            // the number is read, so that the host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KNmCendoWCF.Program.Open(port);
            server.Set_Appserver("net.tcp://127.0.0.1:" + port, "KNmCendoWCF");
        }

        public void Dispose()
        {
            // Abort tears the host down at once, even while sessions are still open or a call is
            // running.
            host.Abort();
        }

        int Login(string password)
        {
            // Always logs in as admin and returns the status code; 0 means success.
            return server.ProgramLogin(new object[] { "admin", password }, out dataOut, out error);
        }

        object[] Sql(params object[] dataIn)
        {
            // Fails the test unless the status is 0. Each element of the returned array is one
            // row, as an object[].
            Assert.Equal(0, server.EjecutarSQL(dataIn, out dataOut, out error));
            return (object[])dataOut;
        }

        void Restart()
        {
            // Aborting the host drops the client's session, and the new host on the same port
            // starts every session logged out. The reconnect test relies on this.
            host.Abort();
            host = KNmCendoWCF.Program.Open(port);
        }
        //----------------------------------------------------------------------------------------------
        [Fact]
        public void LoginReturnsTheUserAndRefusesAnEmptyPassword()
        {
            Assert.Equal(0, Login("secreto"));
            Assert.Equal(new object[] { "admin" }, (object[])dataOut);

            // A second client, with a session of its own, checks that an empty password gives
            // status 1 and a non-empty error text.
            KNmCendo other = new KNmCendo();
            other.Set_Appserver("net.tcp://127.0.0.1:" + port, "KNmCendoWCF");
            Assert.Equal(1, other.ProgramLogin(new object[] { "admin", "" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void EjecutarSQLBindsParametersAndReportsErrors()
        {
            Login("secreto");
            Sql("CREATE TABLE sql_t (id INTEGER, name TEXT)");
            // Passing null binds an SQL NULL for @p4.
            Sql("INSERT INTO sql_t VALUES (@p1, @p2), (@p3, @p4)", 1, "uno", 2, null);
            object[] rows = Sql("SELECT id, name FROM sql_t WHERE id >= @p1 ORDER BY id", 1);
            // SQLite INTEGER values come back as long, hence 1L, and an SQL NULL comes back as
            // null rather than DBNull.
            Assert.Equal(new object[] { 1L, "uno" }, (object[])rows[0]);
            Assert.Equal(new object[] { 2L, null }, (object[])rows[1]);

            // A failing statement gives status 1, an error text that names the missing table, and
            // an empty output array.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT * FROM missing_t" }, out dataOut, out error));
            Assert.Contains("missing_t", error);
            Assert.Empty((object[])dataOut);

            // The channel is closed while the statement runs on the service: it must not run again.
            Task<COMException> call = Task.Factory.StartNew(() => Assert.Throws<COMException>(() => Sql("INSERT INTO sql_t SELECT COUNT(*), 'x' FROM (WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 20000000) SELECT x FROM c)")), TaskCreationOptions.LongRunning);
            // Gives the call time to reach the service before the channel closes.
            Thread.Sleep(500);
            server.Dispose();
            Assert.Contains("inactividad", call.Result.Message);
            // The client must still run statements after the interrupted call, and exactly one 'x'
            // row must exist.
            Assert.Single(Sql("SELECT * FROM sql_t WHERE name = 'x'"));
        }

        [Fact]
        public void ProviderCallsReadAndWriteTheProviderTable()
        {
            Login("secreto");
            Sql("CREATE TABLE prov_t (id INTEGER PRIMARY KEY, name TEXT)");
            Assert.Contains("prov_t", ((string)server.AS_GetProviderNames()).Split('\n'));

            int errors;
            // The delta is one row per line, with tab-separated fields. When nothing fails, the
            // service returns null, and this assertion requires the client to hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("prov_t", "1\tuno\n2\tdos\n3\ttres", -1, out errors, ref ownerData));
            Assert.Equal(0, errors);
            // id 1 is already the primary key of a stored row, so the insert fails: one error is
            // counted and the result is the error packet.
            Assert.NotEqual(DBNull.Value, server.AS_ApplyUpdates("prov_t", "1\trepetido", -1, out errors, ref ownerData));
            Assert.Equal(1, errors);

            int recsOut;
            object param = DBNull.Value;
            // A count of 2 stops after two rows of the whole table, each line holding
            // tab-separated fields.
            Assert.Equal("1\tuno\n2\tdos", server.AS_GetRecords("prov_t", 2, out recsOut, 0, null, ref param, ref ownerData));
            Assert.Equal(2, recsOut);
            // The DBNull passed in comes back through the ref parameter as an empty string.
            Assert.Equal("", param);
            param = new object[] { 3 };
            // The array's elements are bound in order, so 3 becomes @p1.
            Assert.Equal("3\ttres", server.AS_GetRecords("prov_t", -1, out recsOut, 0, "SELECT * FROM prov_t WHERE id = @p1", ref param, ref ownerData));

            // The column names of the table, joined with tabs.
            Assert.Equal("id\tname", server.AS_GetParams("prov_t", ref ownerData));
            // Looks up the row whose first column, id, equals 2.
            Assert.Equal("2\tdos", server.AS_RowRequest("prov_t", 2, 0, ref ownerData));
            Assert.Equal("a\tb", server.AS_DataRequest("prov_t", new object[] { "a", "b" }));

            // A single value is bound as @p1. After the delete, a row request for id 1 gives an
            // empty packet.
            param = 1;
            server.AS_Execute("prov_t", "DELETE FROM prov_t WHERE id = @p1", ref param, ref ownerData);
            Assert.Equal("", server.AS_RowRequest("prov_t", 1, 0, ref ownerData));
        }

        [Fact]
        public void GenericSendsArraysAndDBNull()
        {
            Login("secreto");
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
            // A DBNull input reaches the service as a one-element array holding an empty string,
            // so the count is 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServiceClock()
        {
            Login("secreto");
            // The one-minute margin on either side allows for the call's transit time and the gap
            // between the two clock reads.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BusinessCallsReachTheService()
        {
            Login("secreto");
            // The calls log is shared by every test and session, so the test counts the existing
            // GenerarRMT entries instead of assuming zero.
            int before = Sql("SELECT * FROM calls WHERE operation = 'GenerarRMT'").Length;
            server.ActualizarSalidas("PRG01");
            server.AsignaEmpresa(new object[] { "EMP1" });
            // GenerarRMT returns how many GenerarRMT calls have been recorded, including this one,
            // hence before + 1.
            Assert.Equal(before + 1, server.GenerarRMT(new object[] { "RMT" }));
            server.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "p", "A", "admin", out dataOut);
            Assert.Equal(new object[] { "PRG01.exe", "PRG02.exe" }, (object[])dataOut);

            // Each recorded input joins its arguments with tabs: BuscarPathProgramaArreglo gives
            // the program codes followed by the parameter, user type and user code. Together with
            // the inputs of ActualizarSalidas and AsignaEmpresa, that makes three matching rows.
            object[] calls = Sql("SELECT operation, input FROM calls WHERE input IN (@p1, @p2, @p3)", "PRG01", "EMP1", "PRG01\tPRG02\tp\tA\tadmin");
            Assert.Equal(3, calls.Length);
        }

        [Fact]
        public void ServiceFaultReachesTheCallerAsCOMException()
        {
            // No login has happened, so the service's fault, whose text names ProgramLogin, must
            // reach the caller as a COMException that carries that text.
            COMException ex = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.Contains("ProgramLogin", ex.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login("secreto");
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }

        [Fact]
        public void ReconnectLogsInAgainAndRetries()
        {
            Login("secreto");
            Sql("CREATE TABLE reconnect_t (id INTEGER)");

            // A delta is not sent again after a channel failure, but the channel is rebuilt.
            Restart();
            int errors;
            // The new host has no session for this client, so the call fails with a message that
            // mentions inactividad.
            COMException failed = Assert.Throws<COMException>(() => server.AS_ApplyUpdates("reconnect_t", "7", -1, out errors, ref ownerData));
            Assert.Contains("inactividad", failed.Message);
            // This statement succeeds on the rebuilt channel, so the client has logged in again;
            // the row is inserted by hand because the delta was dropped.
            Sql("INSERT INTO reconnect_t VALUES (@p1)", 7);

            Restart();
            int recsOut;
            object param = DBNull.Value;
            // After the restart, AS_GetRecords is retried and returns the row 7 instead of
            // failing.
            Assert.Equal("7", server.AS_GetRecords("reconnect_t", -1, out recsOut, 0, "", ref param, ref ownerData));

            Restart();
            // After a restart, AS_GetProviderNames is not retried: it fails with the inactividad
            // message.
            COMException ex = Assert.Throws<COMException>(() => server.AS_GetProviderNames());
            Assert.Contains("inactividad", ex.Message);
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KNmNoemaBD.Tests
{
    /// <summary>
    /// Each test drives KNmNoema as the desktop application does, against the stand-in application
    /// server opened in this process on a free loopback port.
    /// </summary>
    public class KNmNoemaTests : IDisposable
    {
        /// <summary>
        /// This is the expected end of the message when a session is gone. Tests match it with
        /// EndsWith, so any text KNmNoema puts before it is accepted.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>Rows that keep the server counting for seconds.</summary>
        const string Lento = "(WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 20000000) SELECT x FROM c)";
        /// <summary>
        /// The port is fixed for the test's lifetime. LoseSession reopens the host on it, so the
        /// client's address stays valid.
        /// </summary>
        readonly int port = FreePort();
        ServiceHost host;
        readonly KNmNoema noema = new KNmNoema();

        public KNmNoemaTests()
        {
            host = KNmNoemaWCF.Program.Open(port);
        }

        public void Dispose()
        {
            // Abort stops the host at once, even with sessions open or a call still running, where
            // Close would wait for them.
            host.Abort();
        }

        static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port. The listener is stopped right away so
            // the ServiceHost can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Login(string user = "ana")
        {
            // Login is called again after LoseSession and after Dispose, and each time it first
            // sets the server again.
            noema.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, noema.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error));
        }

        object[] Sql(params object[] dataIn)
        {
            object dataOut;
            string error;
            // A nonzero result fails the test. dataOut holds every value of every row, row after
            // row, so two rows of two columns give four items.
            Assert.Equal(0, noema.EjecutarSQL(dataIn, out dataOut, out error));
            return (object[])dataOut;
        }

        [Fact]
        public void LoginAcceptsUserAndRejectsEmptyOne()
        {
            noema.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(1, noema.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario requerido", error);

            Assert.Equal(0, noema.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            // SQLite integers come back as long, hence 42L. The bound ? receives the string "ana".
            Assert.Equal(new object[] { 42L, "ANA" }, Sql("SELECT 6 * 7, upper(?)", "ana"));
        }

        [Fact]
        public void SqlRunsStatementsWithBoundValuesAndReportsSqliteErrors()
        {
            Login();
            Sql("CREATE TABLE sql_test (nombre, valor)");
            Sql("INSERT INTO sql_test VALUES (?, ?), (?, ?)", "uno", 1, "dos", 2);
            Assert.Equal(new object[] { "uno", 1L, "dos", 2L }, Sql("SELECT nombre, valor FROM sql_test ORDER BY valor"));

            object dataOut;
            string error;
            // A SQLite error comes back as result 1 with its text in error, not as an exception.
            Assert.Equal(1, noema.EjecutarSQL(new object[] { "SELECT * FROM sin_tabla" }, out dataOut, out error));
            Assert.Contains("no such table: sin_tabla", error);

            // The insert is still running when the session drops. The count below expects exactly
            // one 'lento' row, so the call ran once and was not sent again.
            LoseSessionDuring(() => noema.EjecutarSQL(new object[] { "INSERT INTO sql_test SELECT 'lento', count(*) FROM " + Lento }, out dataOut, out error));
            Login();
            Assert.Equal(new object[] { 1L }, Sql("SELECT count(*) FROM sql_test WHERE nombre = 'lento'"));
        }

        [Fact]
        public void ServerDateIsTheServersCurrentTime()
        {
            Login();
            DateTime before = DateTime.Now;
            DateTime fecha = noema.BuscarFechaServidor();
            // Server and test share one clock here. The server's time must fall between the
            // moments before and after the call, with a second of slack on each side.
            Assert.InRange(fecha, before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void GenericAnswersUserCompanyAndValuesSent()
        {
            Login("gen");
            noema.AsignaEmpresa(new object[] { "EMP7" });
            object dataOut;
            Assert.Equal(2, noema.Generic(new object[] { "a", 5 }, out dataOut));
            Assert.Equal(new object[] { "gen", "EMP7", "a", 5 }, (object[])dataOut);

            // DBNull sent as the whole argument is expected to arrive as one empty string, so the
            // count is 1.
            Assert.Equal(1, noema.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "gen", "EMP7", "" }, (object[])dataOut);
        }

        [Fact]
        public void ActualizarSalidasRecordsProgramWithUserAndCompany()
        {
            Login("sal");
            noema.AsignaEmpresa(new object[] { "EMP3" });
            noema.ActualizarSalidas("PRG-SAL");
            // The row is read back with EjecutarSQL, since salidas sits in the one in-memory
            // database that every session of the process shares.
            Assert.Equal(new object[] { "sal", "EMP3" }, Sql("SELECT usuario, empresa FROM salidas WHERE programa = ?", "PRG-SAL"));
        }

        [Fact]
        public void GenerarRMTWritesOneRowPerValue()
        {
            Login("rmtuser");
            noema.AsignaEmpresa(new object[] { "EMP4" });
            Assert.Equal(2, noema.GenerarRMT(new object[] { "r1", "r2" }));
            Assert.Equal(new object[] { "r1", "EMP4", "r2", "EMP4" },
                Sql("SELECT valor, empresa FROM rmt WHERE usuario = ? ORDER BY valor", "rmtuser"));
        }

        [Fact]
        public void BuscarPathProgramaArregloAnswersPathsAndEmptyForUnknown()
        {
            Login();
            Sql("INSERT INTO programas VALUES (?, ?), (?, ?)", "P1", "/prog/uno", "P2", "/prog/dos");
            object dataOut;
            noema.BuscarPathProgramaArreglo(new object[] { "P2", "NADA", "P1" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "/prog/dos", "", "/prog/uno" }, (object[])dataOut);
        }

        [Fact]
        public void ProviderReadsAnswerFromTheTable()
        {
            Login();
            Sql("CREATE TABLE prov_lee (a, b)");
            Sql("INSERT INTO prov_lee VALUES (1, 'x'), (2, 'y'), (3, 'z')");
            // Names are all tables of the shared database joined by commas. Other tests' tables
            // may be listed too, hence Contains.
            Assert.Contains("prov_lee", ((string)noema.AS_GetProviderNames()).Split(','));

            int recsOut;
            object parametros = new object[] { 1 }, owner = null;
            Assert.Equal("2\ty\n3\tz", noema.AS_GetRecords("prov_lee", -1, out recsOut, 0,
                "SELECT a, b FROM prov_lee WHERE a > ? ORDER BY a", ref parametros, ref owner));
            Assert.Equal(2, recsOut);
            // Params is expected to come back as an empty string after the call.
            Assert.Equal("", parametros);

            parametros = DBNull.Value;
            // A null CommandText is expected to read the whole table. Count 2 stops after two
            // rows, where -1 above read all of them.
            Assert.Equal("1\tx\n2\ty", noema.AS_GetRecords("prov_lee", 2, out recsOut, 0, null, ref parametros, ref owner));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);

            Assert.Equal("a\tb", noema.AS_GetParams("prov_lee", ref owner));
            // Row is matched against SQLite's rowid, which is 1, 2, 3 for these inserts, so 2
            // selects ('2', 'y').
            Assert.Equal("2\ty", noema.AS_RowRequest("prov_lee", 2, 0, ref owner));
            // DBNull data is expected to add one empty field after the provider name, hence the
            // trailing tab.
            Assert.Equal("prov_lee\t", noema.AS_DataRequest("prov_lee", DBNull.Value));
        }

        [Fact]
        public void ProviderWritesApplyDeltaAndExecute()
        {
            Login();
            Sql("CREATE TABLE prov_esc (a, b)");
            int errorCount;
            object owner = null;
            Assert.Equal(DBNull.Value, noema.AS_ApplyUpdates("prov_esc", "1\tuno\n2\tdos", -1, out errorCount, ref owner));
            Assert.Equal(0, errorCount);

            // Only the second line fails, as it has three values for two columns. The first line
            // is still inserted, as the read below shows.
            object errores = noema.AS_ApplyUpdates("prov_esc", "3\ttres\n4\tcuatro\textra", -1, out errorCount, ref owner);
            Assert.Equal(1, errorCount);
            Assert.Contains("3 values", (string)errores);

            // A single Params that is not an array is bound as the only value. Values read back
            // are strings because the delta lines were split from text.
            object parametros = "2";
            noema.AS_Execute("prov_esc", "DELETE FROM prov_esc WHERE a = ?", ref parametros, ref owner);
            Assert.Equal(new object[] { "1", "uno", "3", "tres" }, Sql("SELECT a, b FROM prov_esc ORDER BY a"));

            // From here on, every insert into prov_esc runs the slow query, so the next apply
            // outlasts the session.
            Sql("CREATE TRIGGER prov_esc_lento AFTER INSERT ON prov_esc BEGIN SELECT count(*) FROM " + Lento + "; END");
            LoseSessionDuring(() => noema.AS_ApplyUpdates("prov_esc", "5\tcinco", -1, out errorCount, ref owner));
            Login();
            Assert.Equal(new object[] { 1L }, Sql("SELECT count(*) FROM prov_esc WHERE a = '5'"));
        }

        [Fact]
        public void ServiceFaultReachesCallerAsComExceptionWithItsMessageAlone()
        {
            noema.Set_Appserver("localhost", port.ToString());
            // Without a login the service faults, and the COMException message is expected to be
            // that fault text alone.
            Assert.Equal("ProgramLogin is required before any other call in this session",
                Assert.Throws<COMException>(() => noema.BuscarFechaServidor()).Message);

            Login();
            object parametros = null, owner = null;
            Assert.Equal("SQLite error\nnear \"mal\": syntax error",
                Assert.Throws<COMException>(() => noema.AS_Execute("p", "mal sql", ref parametros, ref owner)).Message);
        }

        void LoseSession()
        {
            // Aborting ends every open session. Reopening on the same port gives a client that
            // reconnects a server with no login in the new session.
            host.Abort();
            host = KNmNoemaWCF.Program.Open(port);
        }

        /// <summary>
        /// The server drops the session while it still runs the call, so the caller times out after
        /// the work is done; that call must fail with the timeout text and not be sent again.
        /// </summary>
        void LoseSessionDuring(Action call)
        {
            // After half a second the host is dropped and reopened while the slow statement still
            // runs. Waiting on the task keeps the steps after this from racing the reopen.
            Task lose = Task.Run(() => { Thread.Sleep(500); LoseSession(); });
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(call).Message);
            lose.Wait();
        }

        [Fact]
        public void LostSessionReconnectsAndLogsInAgain()
        {
            Login();
            LoseSession();
            int recsOut;
            object parametros = new object[] { 7 }, owner = null;
            // No Login comes between the lost session and this call, yet it is expected to
            // succeed, so the client logs in again itself. SELECT ? returns the bound 7.
            Assert.Equal("7", noema.AS_GetRecords("p", -1, out recsOut, 0, "SELECT ?", ref parametros, ref owner));
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void LostSessionOnCallsThatDoNotReconnect()
        {
            Login();
            LoseSession();
            // BuscarFechaServidor is expected not to recover, failing with the inactivity text
            // instead.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => noema.BuscarFechaServidor()).Message);

            Login();
            LoseSession();
            object dataOut;
            string error;
            // ProgramLogin on a lost session is expected to return 1 with a nonempty error and
            // dataOut set to 0.
            Assert.Equal(1, noema.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DisposeClosesProxyAndToleratesGoneServer()
        {
            Login();
            noema.Dispose();
            // After Dispose, calls are expected to fail with a message that starts with the
            // ObjectDisposedException type name.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => noema.BuscarFechaServidor()).Message);

            Login();
            host.Abort();
            Assert.Throws<COMException>(() => noema.BuscarFechaServidor());
            // With the host gone the call above fails, and Dispose is expected not to throw.
            noema.Dispose();
        }
    }
}

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KBiDocumBD.Tests
{
    /// <summary>Each test goes through a real KBiDocum connected to the stand-in server.</summary>
    [Collection("server")]
    public class KBiDocumTests
    {
        readonly ServerFixture server;
        /// <summary>
        /// Never assigned, so every AS_ call passes a null OwnerData by ref.
        /// </summary>
        object owner;

        public KBiDocumTests(ServerFixture server) { this.server = server; }

        KBiDocum LoggedIn()
        {
            var kbi = new KBiDocum();
            kbi.Set_Appserver(ServerFixture.Host, server.Port);
            // The login must give 0 here, so a test that uses LoggedIn fails at this point if the
            // server is not reachable.
            Assert.Equal(0, kbi.ProgramLogin(new object[] { "ANA" }, out _, out _));
            return kbi;
        }

        /// <summary>Creates a table of its own with rows (1, Ana) and (2, Luis); returns its name.</summary>
        static string NewTable(KBiDocum kbi)
        {
            // Format "N" gives 32 hex digits with no dashes, and the T prefix makes the name start
            // with a letter, so it can be used unquoted in SQL.
            string table = "T" + Guid.NewGuid().ToString("N");
            kbi.EjecutarSQL(new object[] { $"CREATE TABLE {table} (ID INTEGER PRIMARY KEY, NOMBRE TEXT)" }, out _, out _);
            kbi.EjecutarSQL(new object[] { $"INSERT INTO {table} VALUES (1, 'Ana'), (2, 'Luis')" }, out _, out _);
            return table;
        }

        static object[] Rows(KBiDocum kbi, string sql)
        {
            // Asserts a return code of 0 before casting, so a failed query fails the test here
            // rather than as a cast error.
            Assert.Equal(0, kbi.EjecutarSQL(new object[] { sql }, out object rows, out _));
            return (object[])rows;
        }

        [Fact]
        public void ProgramLogin_ReturnsTheUser_OrOneAndTheTextForAnEmptyUser()
        {
            var kbi = new KBiDocum();
            kbi.Set_Appserver(ServerFixture.Host, server.Port);
            Assert.Equal(0, kbi.ProgramLogin(new object[] { "ANA" }, out object data, out _));
            Assert.Equal("ANA", ((object[])data)[0]);
            // The same KBiDocum logs in again with an empty user and now gets code 1 and the
            // server's text instead of a fault.
            Assert.Equal(1, kbi.ProgramLogin(new object[] { "" }, out _, out string error));
            Assert.Equal("No user given", error);
        }

        [Fact]
        public void ProgramLogin_WithNoServerListening_ReturnsZeroAndTheError()
        {
            var kbi = new KBiDocum();
            // Nothing listens on port 1, yet ProgramLogin still returns 0; the failure shows only
            // as data equal to 0 and an error that holds the endpoint address.
            kbi.Set_Appserver(ServerFixture.Host, "1");
            Assert.Equal(0, kbi.ProgramLogin(new object[] { "ANA" }, out object data, out string error));
            Assert.Equal(0, data);
            Assert.Contains("net.tcp://127.0.0.1:1/IKBiDocumWCF", error);
        }

        [Fact]
        public void Generic_EchoesItsInput()
        {
            Assert.Equal(2, LoggedIn().Generic(new object[] { "eco", 42 }, out object data));
            Assert.Equal(new object[] { "eco", 42 }, data);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersTime()
        {
            // Client and server run on the same machine, so a margin of one minute either side
            // covers the call time.
            Assert.InRange(LoggedIn().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramAndUser()
        {
            var kbi = LoggedIn();
            // A fresh code, so the SALIDAS table that all tests share holds exactly one row for
            // it.
            string code = Guid.NewGuid().ToString("N");
            kbi.ActualizarSalidas(code);
            // USUARIO is the name given to ProgramLogin in LoggedIn, which shows that the server
            // keeps the logged-in user for this session.
            Assert.Equal(new object[] { new object[] { "ANA" } }, Rows(kbi, $"SELECT USUARIO FROM SALIDAS WHERE CODPROG = '{code}'"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UsesTheCompanyFromAsignaEmpresa()
        {
            var kbi = LoggedIn();
            kbi.AsignaEmpresa(new object[] { "EMP01" });
            kbi.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/auto", "A", "ANA", out object paths);
            // Each path is company/code.exe followed by the params text, for example
            // EMP01/NOMINA.exe /auto.
            Assert.Equal(new object[] { "EMP01/NOMINA.exe /auto", "EMP01/CONTAB.exe /auto" }, paths);
        }

        [Fact]
        public void GenerarRMT_AddsEachValue()
        {
            var kbi = LoggedIn();
            string value = Guid.NewGuid().ToString("N");
            // The same value is sent twice and both rows are counted, so GenerarRMT does not skip
            // duplicates.
            Assert.Equal(2, kbi.GenerarRMT(new object[] { value, value }));
            Assert.Equal(2, Rows(kbi, $"SELECT * FROM RMT WHERE VALOR = '{value}'").Length);
        }

        [Fact]
        public void EjecutarSQL_ReturnsRows_OrOneAndTheErrorText()
        {
            var kbi = LoggedIn();
            Assert.Equal(0, kbi.EjecutarSQL(new object[] { "SELECT ? + 1, ?", 41, "x" }, out object rows, out _));
            // 41 + 1 comes back as the long 42L because SQLite returns integers as 64-bit values,
            // and "x" comes back unchanged.
            Assert.Equal(new object[] { new object[] { 42L, "x" } }, rows);
            Assert.Equal(1, kbi.EjecutarSQL(new object[] { "SELECT * FROM NOWHERE" }, out rows, out string error));
            Assert.Contains("no such table", error);
        }

        [Fact]
        public void AS_GetRecords_ReturnsRows_AndLeavesParamsEmpty()
        {
            var kbi = LoggedIn();
            string table = NewTable(kbi);
            object parameters = new object[] { 2 };
            object rows = kbi.AS_GetRecords(table, -1, out int count, 0, $"SELECT NOMBRE FROM {table} WHERE ID = ?", ref parameters, ref owner);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { new object[] { "Luis" } }, rows);
            // After the call, the ref Params holds an empty string, not the array that went in.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetParams_ReturnsTheColumns()
        {
            var kbi = LoggedIn();
            Assert.Equal(new object[] { "ID", "NOMBRE" }, kbi.AS_GetParams(NewTable(kbi), ref owner));
        }

        [Fact]
        public void AS_RowRequest_ReturnsTheRowWithThatKey()
        {
            var kbi = LoggedIn();
            // The key 2 is matched against the first column, ID, and comes back as 2L.
            Assert.Equal(new object[] { 2L, "Luis" }, kbi.AS_RowRequest(NewTable(kbi), 2, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_SendsItsData()
        {
            Assert.Equal(new object[] { "ping", 7 }, LoggedIn().AS_DataRequest("P", new object[] { "ping", 7 }));
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheTables()
        {
            var kbi = LoggedIn();
            string table = NewTable(kbi);
            Assert.Contains(table, ((string)kbi.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsTheRows_WithDBNullWhenAllWentIn()
        {
            var kbi = LoggedIn();
            string table = NewTable(kbi);
            // When every row goes in, the result is DBNull.Value rather than null or an empty
            // array.
            Assert.Equal(DBNull.Value, kbi.AS_ApplyUpdates(table, new object[] { new object[] { 3, "Eva" } }, -1, out int errors, ref owner));
            Assert.Equal(0, errors);
            // Row 1 clashes with the existing key and fails, but with MaxErrors -1 row 4 is still
            // inserted, so the count is 1 and the table holds 1, 2, 3 and 4.
            object failures = kbi.AS_ApplyUpdates(table, new object[] { new object[] { 1, "Ana" }, new object[] { 4, "Rui" } }, -1, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Single((object[])failures);
            Assert.Equal(4, Rows(kbi, $"SELECT * FROM {table}").Length);
        }

        [Fact]
        public void AS_Execute_RunsTheCommandWithItsParams()
        {
            var kbi = LoggedIn();
            string table = NewTable(kbi);
            object parameters = new object[] { "Eva", 1 };
            kbi.AS_Execute(table, $"UPDATE {table} SET NOMBRE = ? WHERE ID = ?", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { "Eva" } }, Rows(kbi, $"SELECT NOMBRE FROM {table} WHERE ID = 1"));
        }

        [Fact]
        public void Faults_ReachTheCallerAsCOMExceptionsWithTheServersMessage()
        {
            var kbi = LoggedIn();
            // A fault thrown by the server reaches the caller as a COMException that carries the
            // server's message.
            Assert.Equal("No company given", Assert.Throws<COMException>(() => kbi.AsignaEmpresa(new object[] { "" })).Message);
            object parameters = new object[0];
            var ex = Assert.Throws<COMException>(() => kbi.AS_Execute("P", "SELECT * FROM NOWHERE", ref parameters, ref owner));
            Assert.Contains("no such table", ex.Message);
        }

        [Fact]
        public void DBNullInput_IsSentAsOneEmptyString()
        {
            var kbi = LoggedIn();
            object parameters = DBNull.Value;
            // DBNull.Value becomes { "" }, so "SELECT ?" returns one row holding "", and below
            // Generic reports a length of 1.
            Assert.Equal(new object[] { new object[] { "" } }, kbi.AS_GetRecords("P", -1, out _, 0, "SELECT ?", ref parameters, ref owner));
            Assert.Equal(new object[] { "" }, kbi.AS_DataRequest("P", DBNull.Value));
            Assert.Equal(1, kbi.Generic(DBNull.Value, out object data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void AS_DataRequest_WithDataThatIsNoArray_ThrowsInvalidCast()
        {
            // Data that is neither an array nor DBNull fails with InvalidCastException, which is
            // not wrapped in a COMException.
            Assert.Throws<InvalidCastException>(() => LoggedIn().AS_DataRequest("P", "ping"));
        }

        [Fact]
        public void AfterADrop_RetryingCallsLogInAgainAndAnswerFromTheNewServer()
        {
            var kbi = LoggedIn();
            string table = NewTable(kbi);
            // The restarted server has a new, empty database, so the empty result proves that
            // AS_GetRecords reconnected, logged in again and read from the new server.
            server.Restart();
            object parameters = new object[0];
            string sql = $"SELECT name FROM sqlite_master WHERE name = '{table}'";
            Assert.Empty((object[])kbi.AS_GetRecords("P", -1, out _, 0, sql, ref parameters, ref owner));
            // A second restart checks the same reconnect path through EjecutarSQL.
            server.Restart();
            Assert.Empty(Rows(kbi, sql));
        }

        [Fact]
        public void AfterADrop_AS_ExecuteAndGenericThrowWithoutRetrying()
        {
            var kbi = LoggedIn();
            server.Restart();
            object parameters = new object[0];
            Assert.Throws<COMException>(() => kbi.AS_Execute("P", "SELECT 1", ref parameters, ref owner));
            // A new KBiDocum with a live connection, so the Generic check starts from the same
            // state as the AS_Execute check.
            var other = LoggedIn();
            server.Restart();
            Assert.Throws<COMException>(() => other.Generic(new object[] { "eco" }, out _));
        }

        /// <summary>Logs in on a new channel whose calls give up after a quarter of a second.</summary>
        KBiDocum LoggedInWithAShortTimeout()
        {
            var kbi = LoggedIn();
            // Reads the private field com by name, so renaming that field in KBiDocum breaks this
            // helper; the cast to IContextChannel is what gives access to OperationTimeout.
            var com = (IContextChannel)typeof(KBiDocum).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kbi);
            com.OperationTimeout = TimeSpan.FromSeconds(0.25);
            return kbi;
        }

        [Fact]
        public void AfterATimeout_AS_ApplyUpdatesAndEjecutarSQL_ThrowWithoutSendingAgain()
        {
            var kbi = LoggedIn();
            string table = NewTable(kbi);
            // Each insert into table now keeps the server busy for about a second.
            kbi.EjecutarSQL(new object[] { $"CREATE VIEW S{table} AS WITH RECURSIVE C(X) AS (SELECT 1 UNION ALL SELECT X + 1 FROM C WHERE X < 3000000) SELECT MAX(X) FROM C" }, out _, out _);
            // The trigger selects from the recursive view, which counts to 3,000,000, once after
            // every insert into the table.
            kbi.EjecutarSQL(new object[] { $"CREATE TRIGGER G{table} AFTER INSERT ON {table} BEGIN SELECT * FROM S{table}; END" }, out _, out _);
            var slow = LoggedInWithAShortTimeout();
            // The 0.25 second timeout runs out well before the insert, which takes about a second,
            // so the call throws.
            Assert.Throws<COMException>(() => slow.AS_ApplyUpdates(table, new object[] { new object[] { 3, "Eva" } }, -1, out _, ref owner));
            // Mono's listener drops a new connection while a call whose client has gone is still running.
            Thread.Sleep(3000);
            slow = LoggedInWithAShortTimeout();
            Assert.Throws<COMException>(() => slow.EjecutarSQL(new object[] { $"INSERT INTO {table} (NOMBRE) VALUES ('Rui')" }, out _, out _));
            Thread.Sleep(3000);
            // 2 starting rows plus Eva plus Rui make 4: each insert ran exactly once on the server
            // although its client timed out, whereas a call sent again would leave 5 or 6 rows.
            Assert.Equal(4, Rows(LoggedIn(), $"SELECT * FROM {table}").Length);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var kbi = LoggedIn();
            kbi.Dispose();
            // A call after Dispose reaches the caller as a COMException whose message names
            // ObjectDisposed.
            Assert.Contains("ObjectDisposed", Assert.Throws<COMException>(() => kbi.Generic(new object[] { "eco" }, out _)).Message);
        }
    }
}

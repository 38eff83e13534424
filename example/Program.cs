// Does the desktop program's part, which it would do through COM: creates KBiDocum, connects to the
// application server at HOST PORT (the command line), logs in and makes each call once.
using System;
using System.Linq;
using KBiDocumBD;

// Recurses into nested object arrays so that a result set prints as rows in braces, for example {
// { 1, Ana }, { 2, Luis } }, and a null prints as the word null.
static string Show(object value) =>
    value is object[] items ? "{ " + string.Join(", ", items.Select(Show)) + " }" : value?.ToString() ?? "null";

var kbi = new KBiDocum();
// args[0] is the host and args[1] the port, and neither is checked, so running with fewer than two
// arguments throws here.
kbi.Set_Appserver(args[0], args[1]);

int login = kbi.ProgramLogin(new object[] { "ADMIN" }, out object session, out string error);
Console.WriteLine($"ProgramLogin: {login} {Show(session)} {error}");
kbi.AsignaEmpresa(new object[] { "EMP01" });

// The result of the CREATE is ignored, so a second run against a server where CLIENTES already
// exists still goes on to the insert.
kbi.EjecutarSQL(new object[] { "CREATE TABLE CLIENTES (ID INTEGER PRIMARY KEY, NOMBRE TEXT)" }, out _, out error);
// The values after the SQL text fill its ? placeholders in order, here giving rows (1, Ana) and
// (2, Luis).
int sql = kbi.EjecutarSQL(new object[] { "INSERT INTO CLIENTES VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out _, out error);
Console.WriteLine($"EjecutarSQL (insert): {sql} {error}");
sql = kbi.EjecutarSQL(new object[] { "SELECT * FROM CLIENTES WHERE ID > ?", 0 }, out object rows, out error);
Console.WriteLine($"EjecutarSQL (select): {sql} {Show(rows)}");

// DBNull.Value as Params is sent as one empty string; owner starts null and is passed by ref to
// every AS_ call below.
object owner = null, parameters = DBNull.Value;
// A Count of -1 asks for every row.
object records = kbi.AS_GetRecords("CLIENTES", -1, out int count, 0, "", ref parameters, ref owner);
Console.WriteLine($"AS_GetRecords: {count} {Show(records)}");
Console.WriteLine($"AS_GetParams: {Show(kbi.AS_GetParams("CLIENTES", ref owner))}");
Console.WriteLine($"AS_RowRequest 2: {Show(kbi.AS_RowRequest("CLIENTES", 2, 0, ref owner))}");
Console.WriteLine($"AS_DataRequest: {Show(kbi.AS_DataRequest("CLIENTES", new object[] { "ping", 7 }))}");
Console.WriteLine($"AS_GetProviderNames: {kbi.AS_GetProviderNames()}");

// The second row reuses key 1, which the insert above already holds, so one failure is expected
// back while row 3 still goes in.
object delta = new object[] { new object[] { 3, "Eva" }, new object[] { 1, "Ana again" } };
object failures = kbi.AS_ApplyUpdates("CLIENTES", delta, -1, out int errors, ref owner);
Console.WriteLine($"AS_ApplyUpdates: {errors} error(s) {Show(failures)}");
object update = new object[] { "Eva M.", 3 };
kbi.AS_Execute("CLIENTES", "UPDATE CLIENTES SET NOMBRE = ? WHERE ID = ?", ref update, ref owner);
Console.WriteLine($"AS_Execute, then row 3: {Show(kbi.AS_RowRequest("CLIENTES", 3, 0, ref owner))}");

kbi.ActualizarSalidas("NOMINA");
kbi.EjecutarSQL(new object[] { "SELECT CODPROG, USUARIO FROM SALIDAS" }, out rows, out error);
Console.WriteLine($"ActualizarSalidas, then SALIDAS: {Show(rows)}");
kbi.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/auto", "A", "ADMIN", out object paths);
Console.WriteLine($"BuscarPathProgramaArreglo: {Show(paths)}");
Console.WriteLine($"GenerarRMT: {kbi.GenerarRMT(new object[] { "R1", "R2", "R3" })}");
int generic = kbi.Generic(new object[] { "eco", 42 }, out object echoed);
Console.WriteLine($"Generic: {generic} {Show(echoed)}");
Console.WriteLine($"BuscarFechaServidor: {kbi.BuscarFechaServidor():yyyy-MM-dd HH:mm:ss}");

// After Dispose, further calls on kbi throw a COMException that names ObjectDisposed.
kbi.Dispose();

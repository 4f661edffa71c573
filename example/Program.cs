// Plays the legacy application's part: creates KNmRpate, as COM would by its ProgId, and calls
// every member of its two interfaces once against the application server HOST:PORT.
using System;
using System.Text;
using KNmRpateBD;
using Midas;

static class Program
{
    /// <summary>
    /// Turns what the interfaces return into text: byte arrays are read as UTF-8, object arrays are
    /// printed item by item on separate lines (recursing into nested arrays), and null and DBNull
    /// are named instead of printing empty.
    /// </summary>
    static string Show(object value)
    {
        if (value is byte[] bytes) return Encoding.UTF8.GetString(bytes);
        if (value is object[] items) return string.Join(Environment.NewLine, Array.ConvertAll(items, Show));
        return value == null ? "null" : value is DBNull ? "DBNull" : value.ToString();
    }

    /// <summary>
    /// Expects host, port, user name and password as the first four arguments; with fewer, indexing
    /// args throws.
    /// </summary>
    static int Main(string[] args)
    {
        var component = new KNmRpate();
        // One object serves both interfaces, so the IAppServer calls below go through the same
        // instance that logs in here.
        IKNmRpate rpate = component;
        IAppServer appServer = component;
        rpate.Set_Appserver(args[0], args[1]);

        object dataOut;
        string error;
        // A result of 1 means the login failed: the error text is printed and the process exits
        // with code 1.
        if (rpate.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
        {
            Console.WriteLine("Login failed: " + error);
            return 1;
        }
        Console.WriteLine("ProgramLogin: " + Show(dataOut));

        rpate.AsignaEmpresa(new object[] { "ACME" });
        Console.WriteLine("AsignaEmpresa: done");
        int count = rpate.Generic(new object[] { "a", "b" }, out dataOut);
        Console.WriteLine("Generic: " + count + Environment.NewLine + Show(dataOut));
        Console.WriteLine("BuscarFechaServidor: " + rpate.BuscarFechaServidor());
        rpate.ActualizarSalidas("PRG01");
        Console.WriteLine("ActualizarSalidas: done");
        rpate.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "params", "admin", "U1", out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo:" + Environment.NewLine + Show(dataOut));
        Console.WriteLine("GenerarRMT: " + rpate.GenerarRMT(new object[] { "x", "y", "z" }));
        Console.WriteLine("EjecutarSQL: " + rpate.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error) + " " + Show(dataOut) + " " + error);
        Console.WriteLine("GenerarReporte: " + rpate.GenerarReporte(new object[] { "report" }, out dataOut, out error) + " " + Show(dataOut) + " " + error);

        int errorCount, recsOut;
        // Both are passed by ref and reused, so a value one call writes back carries into the next
        // call.
        object ownerData = null, parameters = "";
        // Two newline-terminated "id;name" lines.
        byte[] packet = Encoding.UTF8.GetBytes("1;Ana\n2;Luis\n");
        Console.WriteLine("AS_ApplyUpdates: " + Show(appServer.AS_ApplyUpdates("Employees", packet, -1, out errorCount, ref ownerData)) + ", errors " + errorCount);
        appServer.AS_Execute("Employees", "3;Eva", ref parameters, ref ownerData);
        Console.WriteLine("AS_Execute: done");
        // Reset so AS_GetRecords receives DBNull rather than whatever AS_Execute left in
        // parameters.
        parameters = DBNull.Value;
        object records = appServer.AS_GetRecords("Employees", -1, out recsOut, 0, null, ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + recsOut + " records" + Environment.NewLine + Show(records));
        Console.WriteLine("AS_DataRequest: " + Show(appServer.AS_DataRequest("Employees", new object[] { "k", 1 })));
        Console.WriteLine("AS_GetProviderNames: " + Show(appServer.AS_GetProviderNames()));
        Console.WriteLine("AS_GetParams: " + Show(appServer.AS_GetParams("Employees", ref ownerData)));
        // OwnerData is printed after the call because AS_RowRequest can rewrite it through ref.
        Console.WriteLine("AS_RowRequest: " + Show(appServer.AS_RowRequest("Employees", "2;Luis", 4, ref ownerData)) + ", OwnerData " + Show(ownerData));

        component.Dispose();
        return 0;
    }
}

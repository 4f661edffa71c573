/*
 * Runs each test against an AppServerService host opened in-process on a free loopback port, and
 * drives KNmRpate through IKNmRpate and IAppServer as a COM caller would. xUnit builds a new
 * instance per test, so every test gets its own host, which Dispose aborts. Data packets live in a
 * static dictionary that all hosts in the process share, so each test writes under its own
 * provider name. The server logs every call it receives to Console, so Printed captures that log
 * to check what arrived, and Slow with TimingOut turn the logging into a delay longer than the
 * client's timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmRpateBD;
using Midas;
using Xunit;

public class KNmRpateTests : IDisposable
{
    readonly int port;
    ServiceHost host;

    public KNmRpateTests()
    {
        // Binding to port 0 makes the OS pick a free port; the listener is stopped so the host can
        // take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = AppServer.AppServerService.Open(port);
    }

    public void Dispose()
    {
        // Abort ends open sessions without waiting for them to close.
        host.Abort();
    }

    /// <summary>
    /// Gives a new instance with its own logged-in session; the server faults every call except
    /// ProgramLogin until a session has a user.
    /// </summary>
    KNmRpate Connected(string user = "ana")
    {
        var rpate = new KNmRpate();
        rpate.Set_Appserver("127.0.0.1", port.ToString());
        object dataOut;
        string error;
        Assert.Equal(0, rpate.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error));
        return rpate;
    }

    static object Packet(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }

    static string Text(object packet)
    {
        return Encoding.UTF8.GetString((byte[])packet);
    }

    /// <summary>What the in-process stand-in prints for the calls that it receives.</summary>
    static string Printed(Action call, StringWriter printed = null)
    {
        TextWriter console = Console.Out;
        printed = printed ?? new StringWriter();
        Console.SetOut(printed);
        try
        {
            call();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    /// <summary>Keeps the stand-in busy, once it has printed the first call, past the client's timeout.</summary>
    class Slow : StringWriter
    {
        bool slept;

        public override void WriteLine(string value)
        {
            base.WriteLine(value);
            if (!slept) Thread.Sleep(2000);
            slept = true;
        }
    }

    /// <summary>The binding's timeout is a minute; this shortens the instance's channel's to half a second.</summary>
    static KNmRpate TimingOut(KNmRpate rpate)
    {
        ((IContextChannel)typeof(KNmRpate).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rpate)).OperationTimeout = TimeSpan.FromMilliseconds(500);
        return rpate;
    }

    [Fact]
    public void ProgramLogin_ReturnsTheUser_AndOnFailureOneWithTheErrorText()
    {
        IKNmRpate rpate = new KNmRpate();
        rpate.Set_Appserver("127.0.0.1", port.ToString());
        object dataOut;
        string error;
        // An empty password gives 1 with the error text; the same instance can still log in
        // afterwards.
        Assert.Equal(1, rpate.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
        Assert.Equal("User and password are required", error);
        Assert.Equal(0, rpate.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);
    }

    [Fact]
    public void Generic_ReturnsTheSessionUserAndCompanyThenItsItems_AfterAsignaEmpresa()
    {
        IKNmRpate rpate = Connected("luis");
        rpate.AsignaEmpresa(new object[] { "ACME" });
        object dataOut;
        // Returns the item count, 2, and dataOut starts with the session's user and then its
        // company.
        Assert.Equal(2, rpate.Generic(new object[] { "a", "b" }, out dataOut));
        Assert.Equal(new object[] { "luis", "ACME", "a", "b" }, (object[])dataOut);
    }

    [Fact]
    public void BuscarFechaServidor_ReturnsTheServersTime()
    {
        // One minute either way, since the server runs on the same machine's clock.
        Assert.InRange(((IKNmRpate)Connected()).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_ReachesTheServer()
    {
        IKNmRpate rpate = new KNmRpate();
        rpate.Set_Appserver("127.0.0.1", port.ToString());
        // Before any login the server's fault reason arrives as the COMException message; once
        // logged in, the same call completes.
        Assert.Equal("ActualizarSalidas: no login in this session", Assert.Throws<COMException>(() => rpate.ActualizarSalidas("PRG01")).Message);
        ((IKNmRpate)Connected()).ActualizarSalidas("PRG01");
    }

    [Fact]
    public void BuscarPathProgramaArreglo_ReturnsAPathForEachProgram()
    {
        object dataOut;
        ((IKNmRpate)Connected()).BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x", "admin", "U1", out dataOut);
        // Each program becomes "program|params|user type|user code".
        Assert.Equal(new object[] { "P1|x|admin|U1", "P2|x|admin|U1" }, (object[])dataOut);
    }

    [Fact]
    public void GenerarRMT_ReturnsTheServersAnswer()
    {
        Assert.Equal(3, ((IKNmRpate)Connected()).GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void EjecutarSQL_And_GenerarReporte_ReturnTheResultOrTheErrorText()
    {
        IKNmRpate rpate = Connected();
        object dataOut;
        string error;
        // A non-empty first item gives 0 and echoes the input; an empty one gives 1 and the error
        // text.
        Assert.Equal(0, rpate.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
        Assert.Equal(1, rpate.EjecutarSQL(new object[] { "" }, out dataOut, out error));
        Assert.Equal("The first item of pDataIN is empty", error);
        Assert.Equal(0, rpate.GenerarReporte(new object[] { "R1" }, out dataOut, out error));
        Assert.Equal(new object[] { "R1" }, (object[])dataOut);
        Assert.Equal(1, rpate.GenerarReporte(new object[] { "" }, out dataOut, out error));
        Assert.Equal("The first item of pDataIN is empty", error);
    }

    [Fact]
    public void AS_ApplyUpdates_StoresAPacketThat_AS_GetRecords_ReturnsAsNullResultDBNull()
    {
        IAppServer appServer = Connected();
        object ownerData = null, parameters = new object[] { 1 };
        int errorCount, recsOut;
        // The server method returns null, yet the caller is expected to see DBNull.Value.
        Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Apply", Packet("1;Ana\n2;Luis\n"), -1, out errorCount, ref ownerData));
        Assert.Equal(0, errorCount);
        Assert.Equal("1;Ana\n2;Luis\n", Text(appServer.AS_GetRecords("Apply", -1, out recsOut, 0, null, ref parameters, ref ownerData)));
        Assert.Equal(2, recsOut);
        // Params goes out as {1} and is expected back as an empty string.
        Assert.Equal("", parameters);
    }

    [Fact]
    public void AS_Execute_AddsALineThat_AS_GetParams_Counts()
    {
        IAppServer appServer = Connected();
        object ownerData = null, parameters = "";
        int errorCount;
        appServer.AS_ApplyUpdates("Execute", Packet("1;Ana\n"), -1, out errorCount, ref ownerData);
        appServer.AS_Execute("Execute", "2;Luis", ref parameters, ref ownerData);
        // "1;Ana\n" plus the appended "2;Luis" makes two lines, so AS_GetParams gives 2.
        Assert.Equal(2, appServer.AS_GetParams("Execute", ref ownerData));
    }

    [Fact]
    public void AS_DataRequest_ReturnsTheServersAnswer()
    {
        Assert.Equal("k,1", ((IAppServer)Connected()).AS_DataRequest("P", new object[] { "k", 1 }));
    }

    [Fact]
    public void AS_GetProviderNames_ListsTheProvidersWithAPacket()
    {
        IAppServer appServer = Connected();
        object ownerData = null;
        int errorCount;
        appServer.AS_ApplyUpdates("Names", Packet("1\n"), -1, out errorCount, ref ownerData);
        // Contains, not Equal, because providers that other tests stored stay in the shared
        // dictionary.
        Assert.Contains("Names", ((string)appServer.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void AS_RowRequest_ReturnsTheRowAndTheServersOwnerData()
    {
        object ownerData = null;
        Assert.Equal("2;Luis", ((IAppServer)Connected()).AS_RowRequest("P", "2;Luis", 4, ref ownerData));
        // The server writes RequestType into OwnerData, so 4 comes back through the ref argument.
        Assert.Equal(4, ownerData);
    }

    [Fact]
    public void Dispose_ClosesTheChannel_AndNeedsNoConnection()
    {
        // Disposing an instance that never got a server address must not throw; after Dispose,
        // calls fail with COMException.
        new KNmRpate().Dispose();
        KNmRpate rpate = Connected();
        rpate.Dispose();
        Assert.Throws<COMException>(() => rpate.BuscarFechaServidor());
    }

    [Fact]
    public void DBNullAndSingleValues_AreSentAsArrays()
    {
        KNmRpate rpate = Connected();
        object ownerData = null, parameters = DBNull.Value, dataOut;
        int errorCount, recsOut;
        rpate.AS_ApplyUpdates("Nulls", Packet("1\n"), -1, out errorCount, ref ownerData);
        // The log reads ProviderName, Count, Options, CommandText, Params, OwnerData: a DBNull
        // Params reaches the server as an empty array, shown as {}.
        Assert.Contains("AS_GetRecords(Nulls, -1, 0, , {}, null)", Printed(() => rpate.AS_GetRecords("Nulls", -1, out recsOut, 0, "", ref parameters, ref ownerData)));
        Assert.Equal("", parameters);
        parameters = 5;
        // A single value is wrapped in a one-item array, {5}.
        Assert.Contains("AS_GetRecords(Nulls, -1, 0, , {5}, null)", Printed(() => rpate.AS_GetRecords("Nulls", -1, out recsOut, 0, "", ref parameters, ref ownerData)));
        Assert.Equal("", parameters);
        Assert.Equal("", rpate.AS_DataRequest("Nulls", DBNull.Value));
        // Here DBNull arrives as one item, "", so the count is 1 and that item follows user and
        // company.
        Assert.Equal(1, rpate.Generic(DBNull.Value, out dataOut));
        Assert.Equal("", ((object[])dataOut)[2]);
    }

    [Fact]
    public void ServerFault_ReachesTheCallerAsCOMExceptionWithItsReason()
    {
        object ownerData = null, parameters = "";
        int recsOut;
        // The reason comes from the server's lookup of a provider with no stored packet.
        Assert.Equal("Provider Missing has no data packet", Assert.Throws<COMException>(() => ((IAppServer)Connected()).AS_GetRecords("Missing", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
    }

    [Fact]
    public void DroppedConnection_IsRetriedOnTheReplayedLogin_OnlyWhereTheCodeRetries()
    {
        KNmRpate retrying = Connected(), reporting = Connected();
        object ownerData = null, parameters = "";
        int errorCount, recsOut;
        retrying.AS_ApplyUpdates("Dropped", Packet("1\n2\n"), -1, out errorCount, ref ownerData);
        // Reopening on the same port drops both sessions, and the new sessions start with no user,
        // while the static packets remain.
        host.Close();
        host = AppServer.AppServerService.Open(port);
        // Getting the packet back shows this instance logged in again on a new session before
        // retrying.
        Assert.Equal("1\n2\n", Text(retrying.AS_GetRecords("Dropped", -1, out recsOut, 0, "", ref parameters, ref ownerData)));
        Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => reporting.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void TimedOut_ApplyUpdatesAndEjecutarSQL_AreReported_NotSentAgain()
    {
        KNmRpate applying = TimingOut(Connected()), executing = TimingOut(Connected());
        object ownerData = null, dataOut;
        int errorCount;
        string error, inactive = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        // The log must hold exactly one line, so the timed-out call reached the server once; note
        // the two messages expect different spacing after the exception name.
        Assert.Equal("AS_ApplyUpdates(Slow, 1;Ana, -1, null)" + Environment.NewLine, Printed(() => Assert.Equal("System.TimeoutException" + inactive, Assert.Throws<COMException>(() => applying.AS_ApplyUpdates("Slow", Packet("1;Ana"), -1, out errorCount, ref ownerData)).Message), new Slow()));
        Assert.Equal("EjecutarSQL(SELECT 1)" + Environment.NewLine, Printed(() => Assert.Equal("System.TimeoutException  " + inactive, Assert.Throws<COMException>(() => executing.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message), new Slow()));
    }
}

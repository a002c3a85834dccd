using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AppServerBridge;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>Runs the stand-in application server as a process of its own on a free port.</summary>
    public class StandInServer : IDisposable
    {
        /// <summary>
        /// Chosen once, so Restart brings the server back on the same port, where earlier proxies
        /// still point.
        /// </summary>
        public readonly string Port = FreePort();
        public readonly BlockingCollection<string> Output = new BlockingCollection<string>();
        Process process;

        public StandInServer() { Start(); }

        public static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Start()
        {
            process = Process.Start(new ProcessStartInfo("mono", "AppServerStandIn.exe " + Port)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) Output.Add(e.Data); };
            process.BeginOutputReadLine();
            Assert.StartsWith("Listening", NextLine());
        }

        public string NextLine()
        {
            string line;
            // Waits up to 30 seconds for a line, else fails the test.
            Assert.True(Output.TryTake(out line, 30000), "the stand-in printed nothing");
            return line;
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    public class AppServerProxyTests : IClassFixture<StandInServer>
    {
        readonly StandInServer server;

        public AppServerProxyTests(StandInServer server) { this.server = server; }

        AppServerProxy Connect()
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", server.Port);
            return proxy;
        }

        AppServerProxy Login(string user = "alice")
        {
            AppServerProxy proxy = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { user }, out dataOut, out error));
            return proxy;
        }

        // Under Mono, CreateChannel already connects, so a port where nothing listens fails in
        // Set_Appserver; the login's failure branch is reached through a server that died.
        [Fact]
        public void LoginAfterTheServerDiedReturnsZeroWithTheFailure()
        {
            // Its own server, so killing it spares the shared one.
            StandInServer dying = new StandInServer();
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", dying.Port);
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "alice" }, out dataOut, out error));
            dying.Dispose();
            // Once the server is gone the proxy still returns 0; the test expects the failure in
            // error and dataOut 0.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "alice" }, out dataOut, out error));
            Assert.False(string.IsNullOrEmpty(error));
            Assert.Equal(0, dataOut);
        }

        [Fact]
        public void LoginIsAcceptedOrRefusedForAnEmptyUser()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Connect().ProgramLogin(new object[] { "alice" }, out dataOut, out error));
            Assert.Equal(new object[] { "alice" }, (object[])dataOut);
            Assert.Equal(1, Connect().ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Contains("user", error);
        }

        [Fact]
        public void ApplyUpdatesRowsComeBackFromGetRecords()
        {
            AppServerProxy proxy = Login();
            int errorCount, recsOut;
            object ownerData = null, parameters = DBNull.Value;
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("records", "one", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            proxy.AS_ApplyUpdates("records", "two", 0, out errorCount, ref ownerData);
            Assert.Equal("one\ntwo", proxy.AS_GetRecords("records", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { "" }, (object[])parameters);
            parameters = 5;
            // Count 1 takes only the first row; the scalar 5 returns wrapped as {5}.
            Assert.Equal("one", proxy.AS_GetRecords("records", 1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { 5 }, (object[])parameters);
        }

        [Fact]
        public void ProviderCallsReachTheServer()
        {
            AppServerProxy proxy = Login();
            int errorCount;
            object ownerData = null, parameters = null;
            proxy.AS_ApplyUpdates("providers", "a", 0, out errorCount, ref ownerData);
            proxy.AS_ApplyUpdates("providers", "b", 0, out errorCount, ref ownerData);
            proxy.AS_ApplyUpdates("providers", "a", 0, out errorCount, ref ownerData);
            Assert.Contains("providers", ((string)proxy.AS_GetProviderNames()).Split('\n'));
            // Rows a, b, a are stored, so AS_GetParams reports 3 and row 1 is b.
            Assert.Equal(3, proxy.AS_GetParams("providers", ref ownerData));
            Assert.Equal("b", proxy.AS_RowRequest("providers", 1, 0, ref ownerData));
            Assert.Equal("x,y", proxy.AS_DataRequest("providers", new object[] { "x", "y" }));
            Assert.Equal("", proxy.AS_DataRequest("providers", DBNull.Value));
            // AS_Execute removes rows equal to the command text; RemoveAll's count, 2, returns in
            // parameters.
            proxy.AS_Execute("providers", "a", ref parameters, ref ownerData);
            Assert.Equal(2, parameters);
            Assert.Equal(1, proxy.AS_GetParams("providers", ref ownerData));
        }

        [Fact]
        public void BusinessCallsReachTheServer()
        {
            AppServerProxy proxy = Login("bob");
            object dataOut;
            string error;
            Assert.Equal(2, proxy.Generic(new object[] { "x", 7 }, out dataOut));
            Assert.Equal(new object[] { "x", 7 }, (object[])dataOut);
            // DBNull.Value arrives as a one-element array holding an empty string, so Generic
            // returns 1.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.ActualizarSalidas("P01");
            Assert.Equal("ActualizarSalidas: user bob, program P01", server.NextLine());
            proxy.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "-q", "U", "bob", out dataOut);
            Assert.Equal(new object[] { "P01.exe -q", "P02.exe -q" }, (object[])dataOut);
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));
            proxy.AsignaEmpresa(new object[] { "ACME" });
            Assert.Equal("AsignaEmpresa: user bob, company ACME", server.NextLine());
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Contains("SQL", error);
        }

        [Fact]
        public void CallAfterDisposeThrowsComException()
        {
            AppServerProxy proxy = Login();
            proxy.Dispose();
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFaultReachesTheCallerWithItsReason()
        {
            // RequireLogin's FaultException is expected back as a COMException that keeps the
            // server's text.
            COMException ex = Assert.Throws<COMException>(() => Connect().AS_GetProviderNames());
            Assert.Contains("No user is logged in", ex.Message);
        }

        AppServerProxy LoginThenRestart()
        {
            // The login was made on the old process; after the restart the server has neither
            // session nor rows.
            AppServerProxy proxy = Login();
            server.Restart();
            return proxy;
        }

        [Fact]
        public void LostConnectionIsRebuiltWithTheLoginReplayed()
        {
            int errorCount, recsOut;
            object ownerData = null, parameters = "", dataOut;
            string error;
            // This succeeds only if the proxy rebuilds the channel and replays the login, since
            // the new process refuses calls without one.
            Assert.Equal("", LoginThenRestart().AS_GetRecords("restart", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // A write that times out may already have run on the server: it is reported, not sent
            // again, and the next call goes through the rebuilt channel.
            AppServerProxy proxy = LoginThenRestart();
            Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("restart", "r", 0, out errorCount, ref ownerData));
            proxy.AS_ApplyUpdates("restart", "s", 0, out errorCount, ref ownerData);
            // GetRecords returning only s shows r never reached the new process.
            Assert.Equal("s", proxy.AS_GetRecords("restart", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            proxy = LoginThenRestart();
            Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // EjecutarSQL follows the same pattern: the first call after the restart fails, the
            // next succeeds.
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            COMException ex = Assert.Throws<COMException>(() => LoginThenRestart().Generic(new object[] { "x" }, out dataOut));
            // Right after a restart Generic is expected to fail with this message.
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }
    }
}

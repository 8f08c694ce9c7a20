/*
 * Each test drives AppServerBridge the way a COM client would, against the AppServer stub hosted
 * in this process on a loopback port. xUnit builds a new instance of the class for every test and
 * disposes it afterwards, so each test gets its own port, host and bridge. Login, SignIn and
 * Records wrap common bridge calls. Restart replaces the host on the same port, which throws away
 * the stub's per-session state (the signed-in user and the provider list). Server faults are
 * expected to reach the caller as COMException, and the tests match those exceptions by their
 * message text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;

using Xunit;

namespace Kactus.Bridge.Tests
{
    /// <summary>
    /// Each test drives the bridge as a COM client does, against the stand-in server of
    /// stubs/AppServer hosted in this process on a free port.
    /// </summary>
    public class AppServerBridgeTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly AppServerBridge bridge = new AppServerBridge();
        private object ownerData = null;

        public AppServerBridgeTests()
        {
            // Binding to port 0 makes the OS pick a free port. The listener is stopped straight
            // away so that the host can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // The host must be open before the bridge is pointed at this port.
            host = AppServer.Program.Start(port);
            bridge.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>
        /// The stub is PerSession, so the new host starts with no signed-in user and no providers.
        /// </summary>
        private void Restart()
        {
            host.Abort();
            host = AppServer.Program.Start(port);
        }

        private int Login(string user, out string error)
        {
            object data;
            return bridge.ProgramLogin(new object[] { user }, out data, out error);
        }

        private void SignIn()
        {
            string error;
            Login("ana", out error);
        }

        /// <summary>
        /// The provider is always "Empleados" with Count -1 and Options 0, and ownerData is shared
        /// by every call in a test. The stub returns { ProviderName, CommandText, Params }, so
        /// index 2 shows the Params the server received.
        /// </summary>
        private object[] Records(string commandText, ref object parameters, out int recsOut)
        {
            return (object[])bridge.AS_GetRecords("Empleados", -1, out recsOut, 0, commandText, ref parameters, ref ownerData);
        }

        [Fact]
        public void ConnectAndSignIn()
        {
            object data;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(new object[] { "ana", "clave" }, data);
            Assert.Equal("", error);

            Assert.Equal(1, Login("", out error));
            Assert.StartsWith("Usuario vacío", error);

            // The host stays down. The test still expects a return of 0, but with a non-empty
            // error.
            host.Abort();
            Assert.Equal(0, Login("ana", out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ReadRecords()
        {
            int recsOut;
            SignIn();

            // The expected result { "Empleados", "", { "" } } shows that a null CommandText
            // reached the server as "" and DBNull parameters as { "" }. recsOut is 1 because the
            // stub sets it to Params.Length, and parameters comes back as { "" } through the ref.
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { "Empleados", "", new object[] { "" } }, Records(null, ref parameters, out recsOut));
            Assert.Equal(new object[] { "" }, parameters);
            Assert.Equal(1, recsOut);

            // A scalar 5 is expected to arrive wrapped as { 5 }.
            parameters = 5;
            Assert.Equal(new object[] { 5 }, Records("select", ref parameters, out recsOut)[2]);

            parameters = new object[] { 1, "a" };
            Assert.Equal(new object[] { 1, "a" }, Records("select", ref parameters, out recsOut)[2]);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { 1, "a" }, parameters);
        }

        [Fact]
        public void ApplyUpdates()
        {
            // The value starts at -1, so the later assert of 0 proves the out value was written.
            int errorCount = -1;
            SignIn();

            // The stub returns null, and the test expects the bridge to hand back DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Empleados", new object[] { 1 }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void ProviderRequests()
        {
            SignIn();

            // DBNull becomes { "" } and an array passes unchanged. A scalar 5 is expected to fail
            // with an InvalidCastException message here, unlike AS_GetRecords, which wraps a
            // scalar.
            Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("Empleados", DBNull.Value));
            Assert.Equal(new object[] { 2 }, bridge.AS_DataRequest("Empleados", new object[] { 2 }));
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => bridge.AS_DataRequest("Empleados", 5)).Message);
            Assert.Equal(new object[] { "Cargos" }, bridge.AS_GetParams("Cargos", ref ownerData));
            Assert.Equal(new object[] { 7 }, bridge.AS_RowRequest("Cargos", new object[] { 7 }, 1, ref ownerData));

            object parameters = "";
            // The stub's AS_Execute overwrites Params with CommandText, so the ref value becomes
            // the SQL text.
            bridge.AS_Execute("Cargos", "delete from cargos", ref parameters, ref ownerData);
            Assert.Equal("delete from cargos", parameters);
            // Providers are listed in first-use order for this session: Empleados from
            // AS_DataRequest, then Cargos.
            Assert.Equal("Empleados,Cargos", bridge.AS_GetProviderNames());
        }

        [Fact]
        public void GenericCall()
        {
            object output;
            SignIn();

            Assert.Equal(2, bridge.Generic(new object[] { "a", 1 }, out output));
            Assert.Equal(new object[] { "a", 1 }, output);
            // DBNull becomes { "" }, so the stub returns a length of 1.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, output);
        }

        [Fact]
        public void ServerDate()
        {
            SignIn();

            DateTime before = DateTime.Now;
            DateTime date = bridge.BuscarFechaServidor();
            // The server runs in this process on the same clock, so its time must fall between the
            // two local readings.
            Assert.InRange(date, before, DateTime.Now);
        }

        [Fact]
        public void ProgramExitsAndCompany()
        {
            SignIn();

            // Both operations return nothing, so the test only checks that they don't throw.
            bridge.ActualizarSalidas("NM001");
            bridge.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void ProgramPaths()
        {
            object output;
            SignIn();

            bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "U", "ana", out output);
            Assert.Equal(new object[] { "NM001", "NM002" }, output);
            // A plain string where an object[] is expected is expected to give an
            // InvalidCastException message.
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => bridge.BuscarPathProgramaArreglo("NM001", "", "U", "ana", out output)).Message);
        }

        [Fact]
        public void GenerateRMT()
        {
            SignIn();

            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ExecuteSQL()
        {
            string error;
            object output;
            Login("ana", out error);

            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "update cargos" }, out output, out error));
            Assert.Equal(new object[] { "update cargos" }, output);
            Assert.Equal("", error);
        }

        [Fact]
        public void ServerFaultsBeforeLogin()
        {
            int recsOut;
            object parameters = "";
            // With no login, the stub's Call throws a FaultException whose text starts with "Debe
            // iniciar sesión". The test expects that text in a COMException.
            Assert.StartsWith("Debe iniciar sesión", Assert.Throws<COMException>(() => Records("select", ref parameters, out recsOut)).Message);
            Assert.StartsWith("Debe iniciar sesión", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ReconnectAfterLostSession()
        {
            string error;
            int recsOut, errorCount;
            object output;
            object parameters = 5;
            Login("ana", out error);

            // After each restart the server session has no user. The asserts still expect
            // AS_GetRecords, AS_ApplyUpdates and EjecutarSQL to succeed.
            Restart();
            Assert.Equal(new object[] { 5 }, Records("select", ref parameters, out recsOut)[2]);
            Restart();
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Empleados", new object[] { 1 }, 0, out errorCount, ref ownerData));
            Restart();
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "update cargos" }, out output, out error));
            Assert.Equal(new object[] { "update cargos" }, output);

            Restart();
            // After a restart, Generic is expected to fail with a message asking the user to sign
            // in again.
            Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out output)).Message);

            bridge.Set_Appserver("localhost", port.ToString());
            // The empty user leaves error holding the stub's "Usuario vacío" text. After the next
            // restart, AS_GetRecords is expected to fail with exactly that message.
            Assert.Equal(1, Login("", out error));
            Restart();
            Assert.Equal(error, Assert.Throws<COMException>(() => Records("select", ref parameters, out recsOut)).Message);
        }

        [Fact]
        public void Release()
        {
            object output;
            SignIn();

            // Once the bridge is disposed, any further call is expected to throw a COMException.
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out output));
        }
    }
}

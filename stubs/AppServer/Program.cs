// Stand-in for the application server, which is another program that can't be had here. It hosts
// IKNmRhocoWCF over net.tcp, one instance per session, and answers each call from what it received,
// so that the bridge can run; it holds no data and runs no SQL.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

using Kactus.Bridge.ServiceReference;
using KactusDiscovery;

namespace AppServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the host at net.tcp://localhost:port/ and returns it.
        /// </summary>
        public static ServiceHost Start(int port)
        {
            string address = "net.tcp://localhost:" + port + "/";
            ServiceHost host = new ServiceHost(typeof(KNmRhocoService));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmRhocoWCF), new NetTcpBinding(SecurityMode.None), address));
            host.Open();
            Console.WriteLine("AppServer escuchando en " + address);
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmRhocoService : IKNmRhocoWCF
    {
        private string g_user;
        private List<string> g_providers = new List<string>();

        private static string Show(object value)
        {
            object[] array = value as object[];
            if (array == null) return value == null ? "null" : value.ToString();
            return "{ " + string.Join(", ", Array.ConvertAll(array, Show)) + " }";
        }

        // Prints the call; every operation but ProgramLogin needs a signed-in session.
        private void Call(string operation, params object[] received)
        {
            Console.WriteLine("{0} [{1}] {2}", operation, g_user ?? "-", string.Join(" ", Array.ConvertAll(received, Show)));
            if (g_user == null) throw new FaultException("Debe iniciar sesión (ProgramLogin) antes de " + operation);
        }

        private void Provider(string ProviderName)
        {
            if (!g_providers.Contains(ProviderName)) g_providers.Add(ProviderName);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Provider(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            Provider(ProviderName);
            RecsOut = Params.Length;
            return new object[] { ProviderName, CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            Provider(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", g_providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            Provider(ProviderName);
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            Provider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Provider(ProviderName);
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin [{0}] {1}", g_user ?? "-", Show(pDataIN));
            string user = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            if (string.IsNullOrEmpty(user))
            {
                pStError = "Usuario vacío: no se puede iniciar sesión";
                return 1;
            }
            g_user = user;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}

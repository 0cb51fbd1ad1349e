// Stand-in for the application server: hosts IAppServiceWcf on net.tcp://localhost:PORT/ and
// answers from what each call brings and from the session. It is not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ComBridge.ServiceReference;
using KactusDiscovery;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Servidor de prueba en net.tcp://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the stand-in on the given port with empty providers of the given names.</summary>
        public static ServiceHost Open(int port, params string[] providers)
        {
            AppService.Providers = providers.ToDictionary(p => p, p => new Provider());
            var host = new ServiceHost(typeof(AppService));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServiceWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            KnownTypesBehavior.ApplyTo(endpoint.Contract);
            host.Open();
            return host;
        }
    }

    public class Provider
    {
        public List<object> Rows = new List<object>();
        public object Params;
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppService : IAppServiceWcf
    {
        public static Dictionary<string, Provider> Providers;

        private string user;
        private string company;

        private static string Show(object value)
        {
            var array = value as object[];
            if (array != null) return "[" + string.Join(", ", array.Select(Show)) + "]";
            return value == null ? "null" : value is string ? "\"" + value + "\"" : value.ToString();
        }

        private void Log(string operation, params object[] args)
        {
            Console.WriteLine(operation + Show(args) + " usuario=" + user + " empresa=" + company);
        }

        private void CheckLogin()
        {
            if (user == null) throw new FaultException("Sesión no iniciada: llame primero a ProgramLogin");
        }

        private Provider Find(string name)
        {
            CheckLogin();
            Provider provider;
            if (!Providers.TryGetValue(name ?? "", out provider)) throw new FaultException("Proveedor desconocido: " + name);
            return provider;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Find(ProviderName).Rows.AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            var rows = Find(ProviderName).Rows;
            var result = (Count < 0 ? rows : rows.Take(Count)).ToArray();
            RecsOut = result.Length;
            return result;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            Find(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            CheckLogin();
            // The contract names no known type for this operation, so the names go as one string.
            return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            return Find(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Find(ProviderName).Rows.FirstOrDefault(r => Equals(((object[])r)[0], ((object[])Row)[0]));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Find(ProviderName).Params = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o contraseña vacíos";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            return Echo("Generic", pDataIN, out pDataOUT, out _);
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            CheckLogin();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            CheckLogin();
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Echo("GenerarRMT", pDataIN, out _, out _);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Show(pDataIN);
            Log("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo("EjecutarSQL", pDataIN, out pDataOUT, out pStError);
        }

        public int GenerarReporte(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("GenerarReporte", pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("Progreso", pDataIn, out pDataOut, out pStError);
        }

        private int Echo(string operation, object[] dataIn, out object[] dataOut, out string error)
        {
            Log(operation, dataIn);
            CheckLogin();
            dataOut = dataIn;
            error = "";
            return dataIn.Length;
        }
    }
}

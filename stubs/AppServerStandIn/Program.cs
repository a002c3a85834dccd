// Stand-in for the application server that AppServerProxy reaches over WCF, which can't be had
// here: it implements IAppServerService in memory over NetTcpBinding with one instance per
// session. Run as `mono AppServerStandIn.exe PORT`; it runs until it is killed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AppServerBridge.ServiceReference;

namespace AppServerStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStandIn : IAppServerService
    {
        // One list of text rows per provider name, shared by all sessions.
        static readonly Dictionary<string, List<string>> providers = new Dictionary<string, List<string>>();

        string user, company;

        void RequireLogin()
        {
            if (string.IsNullOrEmpty(user)) throw new FaultException("No user is logged in on this session");
        }

        List<string> Rows(string providerName)
        {
            List<string> rows;
            return providers.TryGetValue(providerName, out rows) ? rows : new List<string>();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            string row = Convert.ToString(Delta);
            ErrorCount = string.IsNullOrEmpty(row) ? 1 : 0;
            lock (providers)
            {
                if (ErrorCount == 0)
                {
                    if (!providers.ContainsKey(ProviderName)) providers[ProviderName] = new List<string>();
                    providers[ProviderName].Add(row);
                }
            }
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequireLogin();
            lock (providers)
            {
                List<string> rows = Rows(ProviderName).Take(Count < 0 ? int.MaxValue : Count).ToList();
                RecsOut = rows.Count;
                return string.Join("\n", rows);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            lock (providers) return string.Join("\n", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireLogin();
            lock (providers) return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequireLogin();
            int index = Convert.ToInt32(Row);
            lock (providers)
            {
                List<string> rows = Rows(ProviderName);
                if (index < 0 || index >= rows.Count) throw new FaultException("Row " + index + " is out of range");
                return rows[index];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequireLogin();
            lock (providers) Params = Rows(ProviderName).RemoveAll(row => row == CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "A user is needed to log in";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            Console.WriteLine("ActualizarSalidas: user " + user + ", program " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pArrPrograma.Select(program => (object)(program + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            company = Convert.ToString(pDataIN[0]);
            Console.WriteLine("AsignaEmpresa: user " + user + ", company " + company);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            string statement = Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(statement))
            {
                pDataOUT = new object[0];
                pStError = "An SQL statement is needed";
                return 1;
            }
            pDataOUT = new object[] { statement };
            pStError = "";
            return 0;
        }

        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerStandIn));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KNmRDeApWCF");
            host.Open();
            Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/KNmRDeApWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

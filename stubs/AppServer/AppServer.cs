// Stand-in for the application server, a whole business server that is not rebuilt here. It hosts
// the KNmRpateWCF contract on net.tcp and computes each answer from the call's input.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmRpateBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        /// <summary>One data packet per provider, for the whole server.</summary>
        static readonly ConcurrentDictionary<string, byte[]> packets = new ConcurrentDictionary<string, byte[]>();

        string user;
        string company;

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/KNmRpateWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            using (Open(int.Parse(args[0])))
            {
                Console.WriteLine("AppServer listening on port " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Received(string call, params object[] args)
        {
            Console.WriteLine(call + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null)
            {
                throw new FaultException(call + ": no login in this session");
            }
        }

        static string Show(object value)
        {
            if (value is byte[] bytes) return Encoding.UTF8.GetString(bytes);
            if (value is object[] items) return "{" + string.Join(", ", items.Select(Show)) + "}";
            return value == null ? "null" : value.ToString();
        }

        static string[] Lines(byte[] packet)
        {
            return Encoding.UTF8.GetString(packet).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static byte[] Packet(string provider)
        {
            if (string.IsNullOrEmpty(provider)) throw new FaultException("ProviderName is empty");
            byte[] packet;
            if (!packets.TryGetValue(provider, out packet)) throw new FaultException("Provider " + provider + " has no data packet");
            return packet;
        }

        static int Fails(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Show(pDataIN[0])) ? "The first item of pDataIN is empty" : "";
            return pStError == "" ? 0 : 1;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN.Length > 0 ? Show(pDataIN[0]) : "";
            Console.WriteLine("ProgramLogin(" + name + ", ***)");
            pDataOUT = new object[0];
            if (name == "" || pDataIN.Length < 2 || string.IsNullOrEmpty(Show(pDataIN[1])))
            {
                pStError = "User and password are required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            if (string.IsNullOrEmpty(ProviderName)) throw new FaultException("ProviderName is empty");
            packets[ProviderName] = (byte[])Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            byte[] packet = Packet(ProviderName);
            RecsOut = Lines(packet).Length;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data.Select(Show));
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames");
            return string.Join(",", packets.Keys.OrderBy(k => k));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName, OwnerData);
            return Lines(Packet(ProviderName)).Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            string text = Encoding.UTF8.GetString(Packet(ProviderName)).TrimEnd('\n');
            packets[ProviderName] = Encoding.UTF8.GetBytes(text + "\n" + CommandText + "\n");
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Received("Generic", pDataIN);
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)string.Join("|", Show(p), pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", pDataIN);
            company = Show(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("EjecutarSQL", pDataIN);
            return Fails(pDataIN, out pDataOUT, out pStError);
        }

        public int GenerarReporte(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Received("GenerarReporte", pDataIn);
            return Fails(pDataIn, out pDataOut, out pStError);
        }
    }
}

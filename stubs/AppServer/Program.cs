// Stand-in del servidor de aplicaciones (una aplicacion entera, que no se reconstruye): un ServiceHost WCF en
// net.tcp://localhost:PUERTO/KNmDisceWCF que deja correr cada llamada de IAppServerWcf y responde con lo que recibe.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KNmDisceBD.ServiceReference;

namespace AppServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = Host(int.Parse(args[0]));
            Console.WriteLine("Servidor escuchando en " + host.Description.Endpoints[0].Address + " (Enter para terminar)");
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Host(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmDisceWCF));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmDisceWCF");
            host.Open();
            return host;
        }
    }

    /// <summary>
    /// Una instancia por sesion; toda llamada sin ProgramLogin previo falla. Mono solo envia el texto
    /// de una FaultException al cliente con IncludeExceptionDetailInFaults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmDisceWCF : IAppServerWcf
    {
        private string usuario;
        private Dictionary<string, object> proveedores = new Dictionary<string, object>();

        private void Log(string llamada, params object[] args)
        {
            string[] textos = Array.ConvertAll(args, Texto);
            Console.WriteLine(llamada + "(" + string.Join(", ", textos) + ")" + (usuario == null ? "" : " [" + usuario + "]"));
            if (usuario == null && llamada != "ProgramLogin")
                throw new FaultException("Sesion sin login: ejecute ProgramLogin primero");
        }

        private static string Texto(object valor)
        {
            if (valor == null) return "null";
            if (valor is object[]) return "[" + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + "]";
            if (valor is byte[]) return "bytes:" + BitConverter.ToString((byte[])valor);
            if (valor is string) return "\"" + valor + "\"";
            return valor.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", new object[] { pDataIN });
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = new object[0];
                pStError = "Usuario vacio: ingrese el usuario";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", new object[] { pDataIN });
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = Array.ConvertAll(pArrPrograma, p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + pStParams));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", new object[] { pDataIN });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", new object[] { pDataIN });
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            proveedores[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object datos;
            proveedores.TryGetValue(ProviderName, out datos);
            RecsOut = 0;
            return datos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            // En Mono un object[] no viaja en una respuesta declarada object: se responde su primer elemento.
            return Data[0];
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }
    }
}

// Stand-in for the Kactus application server: hosts IKNmNivelWCF (src/Kactus/KShared/ServiceReference/Reference.cs)
// over net.tcp and answers each call from what it receives, keeping its data in memory while it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmNivelBD.ServiceReference;

namespace KNmNivelWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmNivel : IKNmNivelWCF
    {
        static readonly Dictionary<string, object> gProveedores = new Dictionary<string, object>();
        string gStUsuario;

        static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("KNmNivelWCF escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int pPuerto)
        {
            return Abrir(typeof(ServidorKNmNivel), pPuerto);
        }

        public static ServiceHost Abrir(Type pServicio, int pPuerto)
        {
            ServiceHost objHost = new ServiceHost(pServicio);
            objHost.AddServiceEndpoint(typeof(IKNmNivelWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + pPuerto + "/IKNmNivelWCF");
            objHost.Open();
            return objHost;
        }

        void Escribir(string pStOperacion, object[] pDatos)
        {
            Console.WriteLine(pStOperacion + " usuario=" + gStUsuario + " datos=" + string.Join(",", pDatos));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            gStUsuario = (string)pDataIN[0];
            pDataOUT = new object[] { gStUsuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Escribir("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Escribir("AsignaEmpresa", pDataIN);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Escribir("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(vlrCodigo => (object)(vlrCodigo + ".exe")).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia esta vacia";
                return 1;
            }
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (gProveedores)
            {
                gProveedores[ProviderName] = Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object objDatos;
            lock (gProveedores)
            {
                if (!gProveedores.TryGetValue(ProviderName, out objDatos))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
            }
            RecsOut = Count;
            return objDatos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            lock (gProveedores)
            {
                return string.Join(";", gProveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Console.WriteLine("AS_Execute " + ProviderName + " " + CommandText);
            OwnerData = CommandText;
        }
    }
}

/*
 * Runs KNmNivel against a ServidorKNmNivel host in this process and checks each call's result,
 * that failures surface as COMException, timeouts, reconnection and disposal. One host on port
 * 18090, owned by ServidorFixture, is shared by every test in the class. Tests that close it open
 * a new one and store it back in the fixture. A second host on 18091 runs ServidorLento, whose
 * delayed writes let a short operation timeout trip. Clients come from Nuevo, or from Conectar,
 * which also logs in as ana.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using KNmNivelBD;
using KNmNivelBD.ServiceReference;
using KNmNivelWCF;
using Xunit;

namespace KNmNivelBD.Tests
{
    /// <summary>
    /// xUnit builds one instance through IClassFixture before the class's tests and calls Dispose
    /// after them, closing whatever host Host holds then.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public const int Puerto = 18090;
        /// <summary>
        /// Public and writable so tests that reopen the host on the same port can store the new one
        /// here, and Dispose then closes the live host.
        /// </summary>
        public ServiceHost Host = ServidorKNmNivel.Abrir(Puerto);

        public void Dispose()
        {
            Host.Close();
        }
    }

    /// <summary>
    /// Reimplements two writing operations of IKNmNivelWCF so WCF dispatches to these instead of
    /// the base methods; each counts the call, waits, then runs the base method unchanged.
    /// </summary>
    public class ServidorLento : ServidorKNmNivel, IKNmNivelWCF
    {
        /// <summary>
        /// Static because WCF creates the service instances itself; it counts writes that reached
        /// the server across every session of the host.
        /// </summary>
        public static int vlrEscrituras;

        object IKNmNivelWCF.AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Interlocked.Increment(ref vlrEscrituras);
            // 1500 ms is longer than the 500 ms operation timeout set in
            // TiempoAgotado_NoRepiteLaEscritura, so the client gives up while the server is still
            // working.
            Thread.Sleep(1500);
            // The unqualified call binds to the inherited public method, not back to this explicit
            // implementation, so there is no recursion.
            return AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        }

        int IKNmNivelWCF.EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Interlocked.Increment(ref vlrEscrituras);
            Thread.Sleep(1500);
            return EjecutarSQL(pDataIN, out pDataOUT, out pStError);
        }
    }

    public class KNmNivelTests : IClassFixture<ServidorFixture>
    {
        // Mono's net.tcp listener can lose a new connection while it closes another session of the same host, and that
        // client then waits without end: no connection is let go, so sessions end only when their host closes.
        static readonly List<KNmNivel> gConexiones = new List<KNmNivel>();
        readonly ServidorFixture gServidor;

        public KNmNivelTests(ServidorFixture pServidor)
        {
            gServidor = pServidor;
        }

        /// <summary>
        /// Registers the client in gConexiones before pointing it at localhost and the given port;
        /// no login happens here.
        /// </summary>
        static KNmNivel Nuevo(int pPuerto)
        {
            KNmNivel objNivel = new KNmNivel();
            gConexiones.Add(objNivel);
            objNivel.Set_Appserver("localhost", pPuerto.ToString());
            return objNivel;
        }

        /// <summary>
        /// The login result is ignored, so Conectar("") returns a client whose login was refused.
        /// </summary>
        static KNmNivel Conectar(string pStClave)
        {
            KNmNivel objNivel = Nuevo(ServidorFixture.Puerto);
            object objDatos;
            string pStError;
            objNivel.ProgramLogin(new object[] { "ana", pStClave }, out objDatos, out pStError);
            return objNivel;
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaClaveVacia()
        {
            KNmNivel objNivel = Nuevo(ServidorFixture.Puerto);
            object objDatos;
            string pStError;
            // On the same client, a good login returns 0 and echoes the user back, and an empty
            // key returns 1 with the server's message.
            Assert.Equal(0, objNivel.ProgramLogin(new object[] { "ana", "secreta" }, out objDatos, out pStError));
            Assert.Equal(new object[] { "ana" }, (object[])objDatos);
            Assert.Equal(1, objNivel.ProgramLogin(new object[] { "ana", "" }, out objDatos, out pStError));
            Assert.Equal("Usuario o clave vacios", pStError);
        }

        [Fact]
        public void Generic_DevuelveConteoYDatos()
        {
            object objDatos;
            Assert.Equal(2, Conectar("secreta").Generic(new object[] { "a", 7 }, out objDatos));
            Assert.Equal(new object[] { "a", 7 }, (object[])objDatos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveFechaDelServidor()
        {
            // Client and host share the machine's clock, so a window of two minutes either side
            // only has to absorb the call time.
            Assert.InRange(Conectar("secreta").BuscarFechaServidor(), DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(2));
        }

        [Fact]
        public void ActualizarSalidasAsignaEmpresaYGenerarRMT_LleganAlServidor()
        {
            KNmNivel objNivel = Conectar("secreta");
            // The host runs in this process, so the server's Escribir lines go to the captured
            // Console.Out; the finally restores the writer even when a call fails.
            TextWriter objSalida = Console.Out;
            StringWriter objConsola = new StringWriter();
            Console.SetOut(objConsola);
            try
            {
                objNivel.ActualizarSalidas("NM001");
                objNivel.AsignaEmpresa(new object[] { "420" });
                Assert.Equal(3, objNivel.GenerarRMT(new object[] { "2026", "12", "X" }));
            }
            finally
            {
                Console.SetOut(objSalida);
            }
            string pStConsola = objConsola.ToString();
            // usuario=ana shows the session kept the user from login; data are joined with commas,
            // so 2026, 12 and X give 2026,12,X.
            Assert.Contains("ActualizarSalidas usuario=ana datos=NM001", pStConsola);
            Assert.Contains("AsignaEmpresa usuario=ana datos=420", pStConsola);
            Assert.Contains("GenerarRMT usuario=ana datos=2026,12,X", pStConsola);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            object objDatos;
            // The server appends .exe to each code, keeping the input order.
            Conectar("secreta").BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "U", "ana", out objDatos);
            Assert.Equal(new object[] { "NM001.exe", "NM002.exe" }, (object[])objDatos);
        }

        [Fact]
        public void EjecutarSQL_EjecutaYRechazaSentenciaVacia()
        {
            KNmNivel objNivel = Conectar("secreta");
            object objDatos;
            string pStError;
            Assert.Equal(0, objNivel.EjecutarSQL(new object[] { "select 1", 5 }, out objDatos, out pStError));
            Assert.Equal(new object[] { "select 1", 5 }, (object[])objDatos);
            Assert.Equal(1, objNivel.EjecutarSQL(new object[] { "" }, out objDatos, out pStError));
            Assert.Equal("La sentencia esta vacia", pStError);
        }

        [Fact]
        public void TiempoAgotado_NoRepiteLaEscritura()
        {
            // A separate port keeps the slow service away from the shared host.
            ServiceHost objHost = ServidorKNmNivel.Abrir(typeof(ServidorLento), 18091);
            try
            {
                KNmNivel objNivel = Nuevo(18091);
                // Reads the private field com of KNmNivel by reflection; the test treats its value
                // as the WCF channel and cuts its operation timeout to 500 ms.
                FieldInfo objCanal = typeof(KNmNivel).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
                object objDatos;
                string pStError;
                int vlrErrores;
                object objPropietario = "";
                objNivel.ProgramLogin(new object[] { "ana", "secreta" }, out objDatos, out pStError);
                ((IContextChannel)objCanal.GetValue(objNivel)).OperationTimeout = TimeSpan.FromMilliseconds(500);
                Assert.Throws<COMException>(() => objNivel.EjecutarSQL(new object[] { "insert" }, out objDatos, out pStError));
                Assert.Throws<COMException>(() => objNivel.AS_ApplyUpdates("pvLento", new byte[] { 1 }, 0, out vlrErrores, ref objPropietario));
                // Gives any repeated write time to reach the server before the count is read; 2
                // means the two writes arrived and none was sent again.
                Thread.Sleep(500);
                Assert.Equal(2, ServidorLento.vlrEscrituras);
            }
            finally
            {
                objHost.Close();
            }
        }

        [Fact]
        public void IAppServer_GuardaLeeYResponde()
        {
            KNmNivel objNivel = Conectar("secreta");
            object objPropietario = "dueno";
            object objParams = DBNull.Value;
            int vlrErrores;
            int vlrRegistros;
            // The server returns null here, and the test expects DBNull.Value from KNmNivel; the
            // delta is kept under its provider name in the server's static dictionary.
            Assert.Equal(DBNull.Value, objNivel.AS_ApplyUpdates("pvEmpleados", new byte[] { 1, 2, 3 }, 0, out vlrErrores, ref objPropietario));
            // Returns the stored delta, and RecsOut echoes the requested Count, 4.
            Assert.Equal(new byte[] { 1, 2, 3 }, objNivel.AS_GetRecords("pvEmpleados", 4, out vlrRegistros, 0, null, ref objParams, ref objPropietario));
            Assert.Equal(4, vlrRegistros);
            // Names come back as one string joined with ; and include providers saved by any test
            // in this process.
            Assert.Contains("pvEmpleados", ((string)objNivel.AS_GetProviderNames()).Split(';'));
            Assert.Equal("dueno", objNivel.AS_GetParams("pvEmpleados", ref objPropietario));
            Assert.Equal("fila", objNivel.AS_RowRequest("pvEmpleados", "fila", 1, ref objPropietario));
            // The server returns Data.Length, and the test expects a lone DBNull.Value to count as
            // 1.
            Assert.Equal(1, objNivel.AS_DataRequest("pvEmpleados", DBNull.Value));
            Assert.Equal(2, objNivel.AS_DataRequest("pvEmpleados", new object[] { "a", "b" }));
            // The server writes CommandText into OwnerData, which comes back through ref.
            objNivel.AS_Execute("pvEmpleados", "delete", ref objParams, ref objPropietario);
            Assert.Equal("delete", objPropietario);
        }

        [Fact]
        public void FallaDelServidor_SaleComoCOMException()
        {
            object objPropietario = "";
            object objParams = "";
            int vlrRegistros;
            // No delta was stored for pvNoExiste, so the server throws a FaultException; the test
            // expects its text inside the COMException message.
            COMException objError = Assert.Throws<COMException>(() => Conectar("secreta").AS_GetRecords("pvNoExiste", 1, out vlrRegistros, 0, "", ref objParams, ref objPropietario));
            Assert.Contains("Proveedor desconocido: pvNoExiste", objError.Message);
        }

        [Fact]
        public void CanalRoto_SeReconstruyeYVuelveAIngresar()
        {
            KNmNivel objNivel = Conectar("secreta");
            KNmNivel objRechazado = Conectar("");
            object objPropietario = "";
            object objParams = "";
            int vlrErrores;
            int vlrRegistros;
            // The delta goes into the server's static dictionary, so it outlives the host that is
            // closed next.
            objNivel.AS_ApplyUpdates("pvReinicio", new byte[] { 9 }, 0, out vlrErrores, ref objPropietario);
            gServidor.Host.Close();
            gServidor.Host = ServidorKNmNivel.Abrir(ServidorFixture.Puerto);
            // The test expects the old client to rebuild its channel, log in again and read the
            // kept delta.
            Assert.Equal(new byte[] { 9 }, objNivel.AS_GetRecords("pvReinicio", 1, out vlrRegistros, 0, "", ref objParams, ref objPropietario));
            // The client whose login was refused repeats the login, fails again, and the test
            // expects exactly the login error as the message.
            COMException objError = Assert.Throws<COMException>(() => objRechazado.AS_GetRecords("pvReinicio", 1, out vlrRegistros, 0, "", ref objParams, ref objPropietario));
            Assert.Equal("Usuario o clave vacios", objError.Message);
        }

        [Fact]
        public void ServidorCaido_GenericDaMensajeDeInactividad()
        {
            KNmNivel objNivel = Conectar("secreta");
            gServidor.Host.Close();
            try
            {
                object objDatos;
                // With no host listening, the test expects the call to fail with the inactivity
                // message.
                COMException objError = Assert.Throws<COMException>(() => objNivel.Generic(new object[] { "a" }, out objDatos));
                Assert.Contains("El tiempo de inactividad ha sido superado", objError.Message);
            }
            finally
            {
                // Reopens the shared host even when an assertion fails, so later tests in the
                // class still find a server.
                gServidor.Host = ServidorKNmNivel.Abrir(ServidorFixture.Puerto);
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmNivel objNivel = Conectar("secreta");
            objNivel.Dispose();
            object objDatos;
            // After Dispose, the test expects calls to fail as COMException.
            Assert.Throws<COMException>(() => objNivel.Generic(new object[] { "a" }, out objDatos));
        }
    }
}

/*
 * Exposes a COM-creatable object that forwards every data-access and session call to a WCF service
 * channel and turns service failures into COMException for COM callers. The caller first calls
 * Set_Appserver with server and port, which builds the channel, then ProgramLogin, whose input is
 * kept so the session can be rebuilt later. On a CommunicationException several methods call
 * InicializaServer. It recreates the channel from the stored server and port, repeats the login
 * with the stored input, and then the original call is retried once. DBNull and null arguments are
 * replaced by arrays or empty strings before they cross the channel.
 */
using System;
using System.ServiceModel;
using Midas;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmNivelBD 
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6FD15055-7ADA-446F-AF1C-0DE6BB1A8E5D")]
    [ProgId("KNmNivelBD.KNmNivel")]
    public class KNmNivel : IKNmNivel, IAppServer, IDisposable
    {

        /// <summary>
        /// Text appended to the exception type name when a call fails by timeout or lost
        /// communication; in Spanish it says the inactivity time was exceeded and asks the user to
        /// log in again. Example: a timeout in AS_GetParams yields "System.TimeoutException"
        /// followed directly by this text with no separator, while BuscarFechaServidor through
        /// AsignaEmpresa insert two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the session after a communication failure: creates a new channel from the last
        /// server and port, then logs in again with the input saved by the last ProgramLogin. Only
        /// a login result of 1 is treated as failure and raised with the server's error text.
        /// Set_Appserver and ProgramLogin must both have run before this, or the saved values are
        /// null.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Empty because COM activation needs a public parameterless constructor; no channel exists
        /// until Set_Appserver is called, and a forwarding call before that fails on the null
        /// channel and surfaces as a COMException.
        /// </summary>
        public KNmNivel()
        {
            
        }


        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller receives a null variant
        /// rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref object OwnerData)
        {
            object ret;
            try
            {
                ret =  com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref  OwnerData);
                if (ret == null)
                {
                    return System.DBNull.Value;
                }
                else { return ret; } 
            }
            catch (FaultException fe)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // before the retry branch; faults raised by the service itself are passed on with
                // their message and never retried.
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Lost connection: rebuild channel and session, then repeat the call once. The
                // repeat runs inside the catch block, so if it fails too, its exception reaches
                // the COM caller without being converted.
                InicializaServer();
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return System.DBNull.Value;
                }
                else { return ret; } 
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }


        public object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Arguments are adjusted for the contract first: a null command becomes an empty
            // string, and DBNull params become an empty string that is then wrapped, so DBNull is
            // sent as the one-element array {""}.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] objAux;
            if(Params is object[] && !(Params is DBNull))
                objAux = (object[])Params;
            else
            {
                // Any non-array value, such as a single string or number, is sent as a one-element
                // array because the contract takes object[].
                objAux = new object[]{Params};
            }
            object ret;
            try
            {
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objAux, ref OwnerData);
                // The array the service returns through objAux is not copied back; on success the
                // caller's Params comes back as an empty string.
                Params = "";
                return ret;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objAux, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here is also handled by reconnecting and
                // retrying once instead of reporting the inactivity message.
                InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objAux, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objAux;
            // Only DBNull is substituted; any other value is cast to object[] outside the try, so
            // a non-array argument raises InvalidCastException directly instead of a COMException.
            if (!(Data is DBNull))
            {
                objAux = (object[])Data;
            }
            else
            {
                objAux = new object[]{""};
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objAux);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objAux);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch(TimeoutException ex){
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same reconnect-and-retry handling as AS_GetParams; OwnerData is passed by reference so
        /// the service's changes reach the caller.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, Int32 RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No retry on any failure: a lost connection is reported with its own message, so a
        /// dropped session is not re-established here.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel. The input is saved before the cast so InicializaServer
        /// can replay it, even when this call then fails. Communication and timeout failures do not
        /// throw: they return 0, set the output data to the boxed integer 0 and hand back the
        /// exception text as the error.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] objAux = (object[])p_data_in;

                // objAux serves as both input and output; after the call it holds the service's
                // output array.
                int ret = com.ProgramLogin(objAux, out objAux, out p_txtError);
                
                p_data_out = objAux;
                return ret;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cx)
            {
                p_data_out = 0;
                p_txtError = cx.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Same DBNull-to-{""} substitution as AS_DataRequest, with the cast outside the try; lost
        /// connections are reported with the inactivity message and not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objAux;
            if (pDataIN is DBNull)
            {
                objAux = new object[] { "" };
            }
            else
            {
                objAux = (object[])pDataIN;
            }
            
            try
            {
                int vlrRetorno = com.Generic(objAux, out objAux);
                pDataOUT = objAux;
                return vlrRetorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }  
        }

        /// <summary>
        /// Returns the server's date and time. Methods from here to AsignaEmpresa do not reconnect;
        /// communication and timeout failures become a COMException built from the type name, two
        /// spaces and the inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast sits inside the try, so a non-array argument is reported as a
                // COMException naming InvalidCastException.
                object[] objAux = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(objAux, pStParams, pStTipUsua, pStCodUsua, out objAux);
                pDataOUT = objAux;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The service's integer result is returned unchanged; failures follow the same no-retry
        /// mapping as BuscarFechaServidor.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] objAux = (object[])pDataIN;
                return com.GenerarRMT(objAux);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] objAux = (object[])pDataIN;
                com.AsignaEmpresa(objAux);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cx)
            {
                throw new COMException(cx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
    }

        /// <summary>
        /// On a lost connection this method reconnects and retries once; timeouts are reported with
        /// the inactivity message.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] objAux = (object[])pDataIN;
                int vlrRetorno = com.EjecutarSQL(objAux, out objAux, out pStError);
                pDataOUT = objAux;
                return vlrRetorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // objAux from the try block is out of scope here, so the input is cast again for
                // the retry.
                object[] objAux = (object[])pDataIN;
                int vlrRetorno = com.EjecutarSQL(objAux, out objAux, out pStError);
                pDataOUT = objAux;
                return vlrRetorno;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IAppServer Members
        
        /// <summary>
        /// Channel proxy used by every forwarding call; assigned by Set_Appserver and closed or
        /// aborted by Dispose.
        /// </summary>
        private KNmNivelBD.ServiceReference.IKNmNivelWCF com;
        /// <summary>
        /// Last login input, written by ProgramLogin and replayed by InicializaServer.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output data and error text of the login replayed by InicializaServer.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Target of the last Set_Appserver, reused when InicializaServer rebuilds the channel.
        /// </summary>
        string g_Servidor;
        string g_Puerto;

        /// <summary>
        /// Remembers server and port and overwrites the channel reference with a new proxy for that
        /// endpoint. The contract requires sessions, so a new channel needs a fresh ProgramLogin
        /// before data calls.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;
            com = new ServiceWrapper<KNmNivelBD.ServiceReference.IKNmNivelWCF>(pStServidor,pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        #endregion

        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel cannot be closed normally, so it is aborted and the method
        /// returns; otherwise Close ends the session. Nothing happens if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }
                ((IClientChannel)com).Close();
            }
        }
        #endregion
    }
}

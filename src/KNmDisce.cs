/*
 * Exposes a COM object that relays each call from a COM client to a WCF session channel held in
 * com. Set_Appserver creates that channel and must run before any other call. Variant arguments
 * are reshaped into object[] where the contract needs arrays, and WCF errors are rethrown as
 * COMException; communication and timeout failures get the exception type name plus Message.
 * ProgramLogin records its input so InicializaServer can rebuild the channel from the stored
 * endpoint pair and log in again. After such a reconnect, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest repeat the call once, AS_ApplyUpdates and
 * EjecutarSQL report failure, and the remaining methods never reconnect.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmDisceBD
{
    [ComVisibleAttribute(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D9D088A6-3E32-4CAB-84B3-E243550845AC")]
    [ProgId("KNmDisceBD.KNmDisce")]
    public class KNmDisce : IKNmDisce, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended right after the exception type name to build communication and timeout error
        /// texts. The AS_ methods and Generic use no separator; the other methods put two spaces
        /// between the name and this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. Every forwarding call on it sits inside a try, so a call
        /// made before that fails with a NullReferenceException wrapped in a COMException.
        /// </summary>
        private ServiceReference.IAppServerWcf com;
        /// <summary>
        /// g_data_in keeps the last payload passed to ProgramLogin, which InicializaServer replays.
        /// g_data_out receives the output of that replayed login.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the replayed login; any non-empty value makes InicializaServer throw it.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, reused unchanged whenever the
        /// channel is rebuilt.
        /// </summary>
        private string g_valueA, g_valueB;

        /// <summary>
        /// Leaves com null, so the object cannot be used until Set_Appserver is called. COM
        /// activation through the ProgId needs this public parameterless constructor.
        /// </summary>
        public KNmDisce()
        {
        }

        #region IAppServer Members
        /// <summary>
        /// A communication failure or timeout triggers one reconnect and login, and the call is
        /// reported as failed: the Delta may already have reached the server, so it is not resent.
        /// A null result becomes DBNull because the COM caller expects a variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The FaultException clause must stay ahead of CommunicationException, which it
            // derives from. Otherwise a fault reported by the server would be treated as a lost
            // connection and would trigger a reconnect.
            try
            {
                // ErrorCount is filled by the service, and OwnerData is passed by reference so the
                // service may replace it.
                object vararray = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vararray == null)
                    return System.DBNull.Value;
                return vararray;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // If the replayed login fails, InicializaServer throws its own COMException with
                // the login error text, and the exception below is never built.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reshapes variant arguments into the string and object[] the contract wants. For example,
        /// a Params of DBNull becomes [""], a scalar 7 becomes [7], and an existing object[] is
        /// passed as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            if (Params == System.DBNull.Value) { Params = ""; }

            object[] varParams;
            if (Params is object[])
                varParams = (object[])Params;
            else
            {
                varParams = new object[1];
                varParams[0] = Params;
            }

            try
            {
                System.Object varData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                // Params goes back to the caller as an empty string. The array the service returns
                // through varParams is not copied into it.
                Params = "";
                return varData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the request once with the same arguments. This second
                // call sits outside the try, so any exception it raises reaches the COM caller as
                // it is rather than as a COMException.
                InicializaServer();
                System.Object varData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                Params = "";
                return varData;
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same single reconnect and repeat. Only this method repeats a
                // call after a timeout.
                InicializaServer();
                System.Object varData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varParams, ref OwnerData);
                Params = "";
                return varData;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data other than DBNull must already be an object[]. The cast runs before the try, so a
        /// wrong type escapes as InvalidCastException, not COMException. A null Data is not DBNull
        /// and is sent as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] varData;
            if ((Data is System.DBNull) != true)
            {  
                varData = (object[])Data; 
            }
            else
            {
                // DBNull is sent as [""], the same shape Generic uses.
                varData = new object[1];
                varData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, varData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats once. The repeated call is outside the try, so its
                // exceptions are not converted; a timeout below gets no retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, varData);
            }

            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest pattern: one reconnect and repeat on a communication failure,
        /// none on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference to the service in both the first and the repeated call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded without any conversion, unlike Data in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication failure is rethrown with only its own message, without
        /// the type name or Message used by the other AS_ methods.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion


        /// <summary>
        /// Rebuilds the channel from g_valueA and g_valueB and replays the stored login, so
        /// Set_Appserver and ProgramLogin must both have run earlier. A login result of 1, or any
        /// error text, ends in a COMException carrying that text.
        /// </summary>
        private void InicializaServer()
        {
            //1) Re-instanciar el ChannelFactory
            Set_Appserver(g_valueA, g_valueB);
            //2) Dar login
            int lInt_Error = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // A dropped connection during the login returns 0 with the error text in g_Txterror.
            if (lInt_Error == 1 || !string.IsNullOrEmpty(g_Txterror))
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// Stores the pair first so a later reconnect reuses it, then replaces the channel. The
        /// casts here and in Dispose expect the wrapper's Channel to implement IClientChannel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The channel being replaced is aborted, as it may be faulted or its connection lost.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerWcf>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members
        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. com
        /// keeps its reference after this.
        /// </summary>
        public void Dispose()
        {
            if (com != null) {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion

        #region IKNmDisce Members
        /// <summary>
        /// Stores p_data_in before calling, so the payload is kept for InicializaServer even if
        /// this login fails. p_data_in must be an object[]; the cast is inside the try, so another
        /// type arrives as a COMException with only the cast error's message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] arrOut;
                int intOut = com.ProgramLogin((object[])p_data_in, out arrOut, out p_txtError);
                p_data_out = arrOut;
                return intOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection or timeout is reported through the return value instead of an
                // exception: 0, the message in p_txtError and a boxed 0 in p_data_out.
                // InicializaServer relies on that non-empty p_txtError to tell this case apart
                // from a successful login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes [""]; anything else must be an object[]. That cast runs before the try,
        /// so a wrong type escapes as InvalidCastException. No reconnect is attempted.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrAux;
            if (pDataIN is System.DBNull)
            {
                arrAux = new object[1];
                arrAux[0] = "";
            }
            else
            {
                arrAux = (object[])pDataIN;
            }
            try
            {
                object[] arrDataOUT;
                int intOut = com.Generic(arrAux, out arrDataOUT);
                pDataOUT = arrDataOUT;
                return intOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards with no conversion and no reconnect. This method and the ones after it put two
        /// spaces between the exception type name and the message text.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the code string straight through, with no null check.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try, so another type surfaces
        /// as a COMException naming InvalidCastException. The array returned by the service is
        /// handed back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrOut;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrOut);
                pDataOUT = arrOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer unchanged. pDataIN follows the same object[] rule as
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends pDataIN as an object[] and returns nothing. Any failure other than a server fault
        /// becomes a COMException that starts with the exception type name.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// One reconnect and login on a communication failure or timeout, and the call is reported
        /// as failed: the statement may already have run on the server, so it is not resent.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrOut;
                // The cast to object[] sits inside the try, so a wrong input type is reported as a
                // COMException and does not lead to a reconnect.
                int intError = com.EjecutarSQL((object[])pDataIN, out arrOut, out pStError);
                pDataOUT = arrOut;
                return intError;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The reconnect happens before the exception is raised, so the next call from the
                // COM side finds a fresh, logged-in channel. A failed relogin throws its own
                // COMException instead of this one.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
    }
}

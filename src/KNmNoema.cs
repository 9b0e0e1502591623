/*
 * Adapts a session-based WCF proxy to COM. Each member forwards to the channel held in com and
 * turns service errors into a COMException. Set_Appserver builds the channel and keeps its two
 * values, and ProgramLogin keeps its input. Together these let InicializaServer rebuild the
 * channel and log in again after a communication failure (and, in AS_GetRecords, after a timeout),
 * after which some calls retry once. Variant inputs are reshaped into the object[] the contract
 * needs, with DBNull usually turned into a one-element array holding an empty string, and Dispose
 * closes the channel or aborts it when faulted.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KNmNoemaBD.ServiceReference;

namespace KNmNoemaBD
{
    /// <summary>
    /// Registered with COM under this class GUID and ProgId, and AutoDual also generates a class
    /// interface listing the public members, including the Midas.IAppServer ones.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("F6C784B4-468A-4568-B017-F3C613624FDE"), ProgId("KNmNoemaBD.KNmNoema")]
    public class KNmNoema : IKNmNoema, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name in the COMException text for timeouts and, in most
        /// IKNmNoema calls, for communication failures too.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel proxy for the current session: null until Set_Appserver runs, and replaced, not
        /// reused, whenever the proxy is rebuilt.
        /// </summary>
        private IKNmNoemaWCF com;
        /// <summary>
        /// Login payload kept by ProgramLogin so that InicializaServer can replay it on a fresh
        /// channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the replayed login's output and error text; only g_Txterror is read back,
        /// to build the exception when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, passed again when InicializaServer
        /// rebuilds the proxy.
        /// </summary>
        private string g_valueA, g_valueB;

        public KNmNoema()
        {
        }

        /// <summary>
        /// Rebuilds the proxy from the stored values and logs in again with the stored payload. It
        /// needs Set_Appserver and ProgramLogin to have run once before; otherwise it rebuilds from
        /// null values and a null payload. A login result of 1, also given when the login
        /// cannot reach the service, becomes a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror); 

            }
        }







        /// <summary>
        /// Must be called before any other member, because com stays null until then. Calling it
        /// again aborts the old proxy and replaces it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort rather than Close, because the old channel may already be faulted, and Close
            // on a faulted channel throws.
            if (com != null) ((IClientChannel)com).Abort();
            // Only the wrapper's Channel is kept, and the wrapper object itself is not stored.
            com = new ServiceWrapper<IKNmNoemaWCF>(valueA, valueB).Channel;
        }



        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch has to come first:
            // faults raised by the service pass on with their message and never trigger a
            // reconnect. TimeoutException does not derive from CommunicationException, so it needs
            // its own catch.
            try
            {
                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant instead of an empty one.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs outside the try, so a failure on the second attempt, or the
                // COMException from a refused re-login, reaches the caller as thrown.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (TimeoutException ex)
            {
                // The server may already have applied the delta, so a timeout is not retried.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped with its type name prefixed, so the caller still
                // receives a COMException.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null CommandText and a DBNull Params both become empty strings before sending.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] objArr;

            // Any single value that is not an array is wrapped into a one-element array, because
            // the contract expects object[].
            if (Params is object[])
            {
                objArr = (object[])Params;
            }
            else
            {
                // Example: Params = 7 is sent as {7}, and Params = DBNull.Value is sent as {""}
                // after the step above.
                objArr = new Object[1] { Params };
            }
            
            object retorno;
            
            try
            {
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                // Params is handed back as an empty string, not as the array the service may have
                // written into objArr, so the caller never sees parameter changes from the server.
                Params = "";
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                Params = "";                
                return retorno;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ calls, a timeout here is handled like a communication
                // failure: the proxy is rebuilt, the login is replayed, and the call is retried
                // once.
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                Params = "";                
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objArr;

            // Data must be DBNull or an object[]. Any other value fails the cast below before the
            // try, so that InvalidCastException is not turned into a COMException.
            if (!(Data is DBNull))
            {
                objArr = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}, not as an empty array.
                objArr = new Object[1] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objArr);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objArr);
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
                // No input is reshaped here, so the retry after reconnecting repeats exactly the
                // same request.
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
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

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Here a communication failure neither reconnects nor retries. The caller gets the
                // bare message, and com stays as it is until Set_Appserver or another method's
                // reconnect replaces it.
                throw new COMException(ex.Message);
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
        
        #region MetodosIKNmNoema
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a payload whose login fails becomes
                // the one that InicializaServer replays.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other value, DBNull included, throws
                // InvalidCastException, which the last catch wraps with its message only.
                object[] args = (object[])p_data_in;
                object[] evArray;
                // The service's int result passes straight through, and InicializaServer treats a
                // result of 1 as failure.
                int iResult = com.ProgramLogin(args, out evArray, out p_txtError);
                p_data_out = evArray;

                return iResult;


            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts are not thrown here; the caller gets 1, out
                // data 0 and the exception text, as for a rejected login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIN;

            // DBNull becomes {""}. Any other non-array value fails the cast in the else branch,
            // which lies outside the try, so that error is not wrapped.
            if (pDataIN is DBNull)
            {
               dataIN = new Object[1] { "" };
            }
            else
            {
               dataIN = (object[])pDataIN;
            } 

            try
            {
                object[] evArray;
                int iResult = com.Generic(dataIN, out evArray);
                pDataOUT = evArray;
                return iResult;


            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect here: a communication failure is reported with Message, the same
                // way as a timeout.
                throw new COMException(ex.GetType().FullName + Message);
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
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The service's DateTime is returned as received, with no time-zone conversion in
                // this method.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // Like the other IKNmNoema calls apart from EjecutarSQL, a failure here is
                // reported once and never retried.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // The cast is inside the try, so a non-array pArrPrograma comes back as a
                // COMException whose text starts with the InvalidCastException type name.
                object[] vArrPrograma = (object[])pArrPrograma;
                object[] ObjRetorno;
                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out ObjRetorno);
                pDataOUT = ObjRetorno;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Unlike Generic, DBNull is not turned into {""}. A DBNull or other non-array
                // pDataIN fails this cast and is wrapped like any other error.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // Same cast rule as GenerarRMT, and a communication failure is reported, not
                // retried.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
        /// Only this IKNmNoema call reconnects. A communication failure rebuilds the proxy, logs in
        /// again and retries once with the same input; a timeout fails with Message.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] vDataIN;
            object[] vDataOUT;
            int iResult;

            try
            {
                // The cast is inside the try, so a bad pDataIN is wrapped and never retried,
                // because InvalidCastException is neither a communication error nor a timeout.
                vDataIN = (object[])pDataIN;
                iResult = com.EjecutarSQL(vDataIN, out vDataOUT, out pStError);
                pDataOUT = vDataOUT;

                return iResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again from pDataIN. Exceptions from this retry are not caught,
                // including the COMException from a refused re-login.
                vDataIN = (object[])pDataIN;
                iResult = com.EjecutarSQL(vDataIN, out vDataOUT, out pStError);
                pDataOUT = vDataOUT;

                return iResult;
            }
            catch (TimeoutException ex)
            {
                // The server may already have run the statement, so a timeout is not retried.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        #endregion //METODOS IKNOMEMA



        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead, and
                // any other state is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}

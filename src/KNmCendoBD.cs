/*
 * A COM-visible client that forwards calls from a COM caller (Midas IAppServer data-provider calls
 * and application calls) to a session-based WCF service through the channel held in `com`.
 * Set_Appserver must run first to build the channel; ProgramLogin then logs in and keeps its
 * input, so that InicializaServer can rebuild the channel and log in again later. Each method
 * converts COM arguments to the service's object[] shapes and turns service, communication,
 * timeout and other exceptions into COMException. After a communication failure, the read calls
 * reconnect and try once more. ApplyUpdates and EjecutarSQL reconnect but still throw, and the
 * remaining calls only throw. Dispose closes the channel, or aborts it if it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using System.ServiceModel;
using KNmCendoBD.ServiceReference;
//----------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------
namespace KNmCendoBD
{
    /// <summary>
    /// The COM contract that callers bind to through its fixed GUID. Changing a member's order or
    /// signature changes the COM layout that existing callers were built against.
    /// </summary>
    [ComVisible(true)]
    [Guid("B84C79F9-68F7-4AB8-92BC-7BAEF997BF5C")]
    public interface IKNmCendo
    {
        /// <summary>
        /// inicializa el canal de comunicación del servidor
        /// </summary>
        void Set_Appserver(string baseAddress, string serviceName);

        /// <summary>
        /// Returns 1 when the login fails. A communication failure or timeout also gives 1, with
        /// the text in p_txtError, rather than throwing.
        /// </summary>
        int ProgramLogin
        (
            // datos de entrada
            object p_data_in,

            // datos de salida
            out object p_data_out,

            // texto de error
            out string p_txtError
        );

        /// <summary>
        /// pDataIN may be DBNull, which is sent to the service as a one-element array holding an
        /// empty string.
        /// </summary>
        int Generic(
            object pDataIN,
            out object pDataOUT
        );
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(
            object pArrPrograma,
            string pStParams,
            string pStTipUsua,
            string pStCodUsua,
            out object pDataOUT
        );
        int GenerarRMT(
            object pDataIN
        );
        void AsignaEmpresa(
            object pDataIN
        );
        //Metodo que ejecuta Querys
        int EjecutarSQL(
            object pDataIN,
            out object pDataOUT,
            // texto de error
            out string pStError);
    }
    //----------------------------------------------------------------------------------------------
    //----------------------------------------------------------------------------------------------
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("24F931B4-56B7-4E45-AC0F-81E8A2A35DFE")]
    [ProgId("KNmCendoBD.KNmCendo")]
    public class KNmCendo : IKNmCendo, IAppServer, IDisposable
    {
        /// <summary>
        /// The service channel. It is null until Set_Appserver first runs, so any call before that
        /// fails inside its try block and reaches the caller as a COMException naming
        /// NullReferenceException.
        /// </summary>
        IKNmCendoWCF com;
        /// <summary>
        /// The last login input, saved by ProgramLogin so that InicializaServer can repeat the same
        /// login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// The outputs of a re-login are written to these fields, and only the error text is used,
        /// as the message of the COMException thrown on failure.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver so that a reconnect reuses the address and service name the
        /// caller gave.
        /// </summary>
        private string g_baseAddress;
        private string g_serviceName;

        /// <summary>
        /// Text appended to the exception type name when a call fails through communication loss or
        /// timeout, for example "System.TimeoutException" followed directly by this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmCendo() { }

        private void InicializaServer()
        {
            // The contract sets SessionMode.Required, so the new channel is a new session. That is
            // why the login is repeated on it before any retry.
            Set_Appserver(g_baseAddress, g_serviceName);
            // ProgramLogin reports failure with 1, a communication failure or timeout included,
            // so a failed login raises and the call is not sent on a dead channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        //----------------------------------------------------------------------------------------------

        #region IAppServer interface
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // When InicializaServer itself fails to log in, its COMException carries the login
            // error text and replaces the inactivity message thrown below.
            try
            {
                object rdt = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // rather than an empty one.
                return rdt == null ? DBNull.Value : rdt;
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                // On a communication failure the channel is replaced, but the delta is not sent
                // again: the service may already have applied it. The caller is told with the
                // inactivity message.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout is handled the same way, since the call may already have run on the
                // service.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        //----------------------------------------------------------------------------------------------
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // A DBNull parameter is replaced by an empty string, so it is sent as the
            // single-element array [""].
            if (Params is DBNull) Params = "";
            object[] args = new object[1];
            // An object[] is sent as it is, and any other value is wrapped. For example, Params =
            // 5 gives args = [5], while Params = {1, 2} is passed on as that same array.
            if ((Params is object[]) && !(Params is DBNull)) args = (object[])Params; else args[0] = Params;
            try
            {
                // The service may rewrite args through ref, but that result is not copied back to
                // the caller.
                object rdt = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);
                // After a successful call the caller's Params is always set to the empty string.
                Params = "";
                return rdt;
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                // The read is repeated once on the new session. The repeated call is outside the
                // try, so an exception from it reaches the caller as thrown, not as a
                // COMException.
                InicializaServer();
                object rdt = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);
                Params = "";
                return rdt;
            }
            catch (TimeoutException)
            {
                // A timeout gets the same single reconnect and retry as a communication failure.
                InicializaServer();
                object rdt = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);
                Params = "";
                return rdt;
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        //----------------------------------------------------------------------------------------------
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] args;
            // A DBNull argument is sent as [""]. Any other value must be an object[], and this
            // cast runs before the try, so a mismatch surfaces as InvalidCastException rather than
            // COMException.
            if (!(Data is DBNull)) args = (object[])Data; else { args = new object[1]; args[0] = ""; }
            try
            { return com.AS_DataRequest(ProviderName, args); }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                // Only a communication failure is retried here; a timeout below is thrown without
                // reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, args);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        //----------------------------------------------------------------------------------------------
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                // One reconnect and retry. The second call is outside the try, so a second failure
                // is not wrapped.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        //----------------------------------------------------------------------------------------------
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                // OwnerData is passed by ref again on the retry, and the new session's value comes
                // back to the caller.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        //----------------------------------------------------------------------------------------------
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as the other read calls.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        //----------------------------------------------------------------------------------------------
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No reconnect happens here. A communication failure is thrown with only its own
                // message, and the channel is left as it was.
                com.AS_Execute(ProviderName, CommandText, ref  Params, ref OwnerData);
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new COMException(ex.Message); }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        #endregion

        #region metodos conexion
        //----------------------------------------------------------------------------------------------

        public void Set_Appserver(string baseAddress, string serviceName)
        {
            // Stored before the channel is built, so InicializaServer can rebuild it later with
            // the same values.
            g_baseAddress = baseAddress;
            g_serviceName = serviceName;
            // The previous channel is aborted, so that its connection is released.
            if (com != null) ((IClientChannel)com).Abort();
            // Every call reuses this one channel until Set_Appserver or InicializaServer replaces
            // it.
            com = new ServiceWrapper<IKNmCendoWCF>(baseAddress, serviceName).Channel;
        }
        //----------------------------------------------------------------------------------------------

        private void OnChannelFaulted(object sender, EventArgs e) { }
        #endregion

        #region metodos de la aplicacion
        //----------------------------------------------------------------------------------------------

        public int ProgramLogin
        (
            // datos de entrada
            object p_data_in,

            // datos de salida
            out object p_data_out,

            // texto de error
            out string p_txtError
        )
        {
            try
            {
                // Saved before the call, so the input is kept for re-login even when this login
                // fails.
                this.g_data_in = p_data_in;
                object[] pDataOUT;
                // The input must be an object[]. A cast failure here is caught by the general
                // handler below and thrown as a COMException with its message.
                int res = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return res;
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                // A communication failure is reported as a failed login, with 1 and the error
                // text, not thrown. The output holds the boxed 0, not an array.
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
            { throw new COMException(ex.Message); }
        }

        //----------------------------------------------------------------------------------------------
        public int Generic(
            object pDataIN,
            out object pDataOUT
        )
        {
            object[] pDataIn;
            // A DBNull input becomes [""], mirroring AS_DataRequest.
            if (pDataIN is DBNull) { pDataIn = new object[1]; pDataIn[0] = ""; }
            else pDataIn = (object[])pDataIN;

            try
            {
                object[] pDataOut;
                // The service's return code is passed through unchanged.
                int res = com.Generic(pDataIn, out pDataOut);
                pDataOUT = pDataOut;
                return res;
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // These messages join the type name and the text with two spaces, unlike the AS_
                // methods, which use no separator.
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
        //----------------------------------------------------------------------------------------------
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Returns nothing, so success is shown only by the absence of an exception.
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
        //----------------------------------------------------------------------------------------------
        public void BuscarPathProgramaArreglo
        (
            object pArrPrograma,
            string pStParams,
            string pStTipUsua,
            string pStCodUsua,
            out object pDataOUT
        )
        {
            try
            {
                object[] pDataOut;
                // pArrPrograma must be an object[]. The cast is inside the try, so a mismatch
                // comes back as a COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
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
        //----------------------------------------------------------------------------------------------
        public int GenerarRMT
        (
            object pDataIN
        )
        {
            try
            {
                // The service's integer result is returned as it is.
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
        //----------------------------------------------------------------------------------------------
        public void AsignaEmpresa
        (
            object pDataIN
        )
        {
            try
            {
                // The input is cast to object[] inside the try, so a wrong type is thrown as a
                // COMException.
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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOut;
                // The error text comes from the service. pDataOUT is only assigned when the call
                // returns.
                int resp = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return resp;
            }
            catch (FaultException ex)
            { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                // The channel is rebuilt with a new login, but the SQL is not sent again: the
                // statement may already have run before the channel failed.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout is handled the same way, so a slow statement does not run twice.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        //----------------------------------------------------------------------------------------------
        #endregion
        public void Dispose()
        {
            // Does nothing when Set_Appserver never ran.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // Closing a faulted channel throws, so a faulted channel is aborted instead.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    // A graceful close ends the service session.
                    channel.Close();
                }
            }
        }
    }
}

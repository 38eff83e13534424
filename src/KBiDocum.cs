/*
 * Exposes a sessionful WCF service to COM callers through one class. Each method forwards its
 * arguments to the channel held in com, turning COM values such as DBNull or single values into
 * the object arrays the contract expects, and wraps service errors in COMException. Set_Appserver
 * must run first to open the channel, then ProgramLogin. Both keep their inputs so that
 * InicializaServer can reopen the channel and log in again. Several methods use it to retry a call
 * once after a CommunicationException. Dispose closes the channel, or aborts it if it is faulted.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using KBiDocumBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KBiDocumBD
{
    /// <summary>
    /// The ProgId lets COM clients create the class by name. AutoDual gives it a dual class
    /// interface, so callers also reach the IAppServer methods and Dispose, not only the IKBiDocum
    /// ones.
    /// </summary>
    [ComVisible(true), Guid("9072A7A0-26F5-4DF5-A313-9BD84187B521"),
    ProgId("KBiDocumBD.KBiDocum"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiDocum : IKBiDocum, IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy built by Set_Appserver and replaced on every re-login. It is null until
        /// Set_Appserver runs. Calls made before that raise NullReferenceException, which the
        /// general catch blocks wrap in COMException.
        /// </summary>
        IKBiDocumWCF com;
        /// <summary>
        /// Text appended to the exception type name when a call times out or, in some methods,
        /// loses communication.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// Login input saved by ProgramLogin so that InicializaServer can repeat the same login
        /// later.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These two fields only receive the output and error text of the automatic re-login in
        /// InicializaServer. Callers never read them back.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver. InicializaServer reuses it to rebuild the channel.
        /// </summary>
        string g_host;
        string g_port;


        /// <summary>
        /// Rebuilds the channel from the saved host and port and logs in again with the saved login
        /// input. It depends on Set_Appserver and ProgramLogin having run before, since otherwise
        /// the saved values are still null.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Only a result of 1 counts as failure here. ProgramLogin returns 0 when it hits a
            // communication error or timeout, so a re-login that cannot reach the server does not
            // throw, and the caller goes on to its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }


        #region IKBiDocum Members

        #region IAppserver
        /// <summary>
        /// A communication error leads to one re-login and one repeated call. That repeated call
        /// sits outside the try, so a second failure reaches the caller without being wrapped in a
        /// COMException. A timeout is not repeated, as the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vData;
            // FaultException derives from CommunicationException, so it has to be caught first. In
            // the other order the code would not compile, and a service fault would start a
            // re-login instead of being reported.
            try
            {
                vData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, so COM callers get a variant Null
                // instead of Empty.
                if (vData == null)
                    return DBNull.Value;
                return vData;
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();

                vData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vData == null)
                    return DBNull.Value;
                return vData;
            }
            catch (TimeoutException ex)
            {
                // The type name and Message are joined with no separator between them.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {
            // A null command is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // DBNull becomes "", which the next step wraps into a one-element array.
            if (Params is DBNull)
                Params = "";

            object[] vParams;
            // Only an object[] goes to the service unchanged. Any other value is wrapped. For
            // example, Params = 5 is sent as {5}, and DBNull is sent as {""}.
            if ((Params is object[]) && (!(Params is DBNull)))
                vParams = (object[])Params;
            else
            {
                vParams = new object[1];
                vParams[0] = Params;
            }
            object vData;
            try
            {
                // The service may return a changed vParams through ref, but it is never copied
                // back into Params.
                vData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                // On success the caller's Params always comes back as "".
                Params = "";
                return vData;
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                vData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return vData;
            }
            catch (TimeoutException)
            {
                // Unlike most other methods, a timeout here also leads to a re-login and one
                // repeated call. An exception from that repeated call escapes without being
                // wrapped.
                InicializaServer();
                vData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return vData;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vData;
            // The cast sits outside the try. A Data value that is neither DBNull nor an object
            // array raises InvalidCastException, which reaches the caller unwrapped. A null Data
            // is passed as a null array.
            if (!(Data is DBNull))
                vData = (object[])Data;
            else
            {
                vData = new object[1];
                vData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // Single retry after re-login. A second failure is not wrapped.
                return com.AS_DataRequest(ProviderName, vData);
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
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                // Single retry on a fresh channel. A second failure propagates unwrapped.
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
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                // Single retry on a fresh channel. A second failure propagates unwrapped.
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
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                // Single retry on a fresh channel. A second failure propagates unwrapped.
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
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication error is not retried here. It is reported with its message only,
                // without the type name.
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
        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a failed login becomes the input
                // that later re-logins reuse.
                g_data_in = p_data_in;
                object[] vDataout;

                // The cast is inside the try. A non-array input therefore becomes a COMException
                // through the last catch.
                int vresp = com.ProgramLogin((object[])p_data_in, out vDataout, out p_txtError);
                p_data_out = vDataout;
                return vresp;
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication errors and timeouts are returned, not thrown. The result is 0,
                // with a boxed 0 as output and the exception message as error text. The caller has
                // to check p_txtError to tell this apart from a normal result.
                p_data_out = 0;
                p_txtError = ex.Message;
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vDataIN;
            object[] vDataOUT;
            // DBNull is sent as the one-element array {""}.
            if (pDataIN is DBNull)
            {
                vDataIN = new object[1];
                vDataIN[0] = "";
            }
            else
            {
                // This cast is outside the try. A value that is neither DBNull nor an array raises
                // an unwrapped InvalidCastException.
                vDataIN = (object[])pDataIN;
            }
            try
            {
                int vresp = com.Generic(vDataIN, out vDataOUT);
                pDataOUT = vDataOUT;
                return vresp;
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry. A lost connection is reported with the inactivity text, and the caller
                // has to set up the session again.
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
                return com.BuscarFechaServidor();
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, the type name and the text are separated by two spaces.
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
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
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vdtReturn;
                // The output is assigned only when the call succeeds. In every failure path an
                // exception leaves the method.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vdtReturn);
                pDataOUT = vdtReturn;
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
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
                // The cast is inside the try. A non-array input becomes a COMException with the
                // InvalidCastException type name.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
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
                // Same pattern with no return value. Failures are only ever reported as
                // COMException.
                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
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
            object[] vArrOUT;
            try
            {
                // A null pDataIN casts to a null array and is passed as is.
                int vInt = com.EjecutarSQL((object[])pDataIN, out vArrOUT, out pStError);
                pDataOUT = vArrOUT;
                return vInt;
            }
            catch (FaultException FaultException)
            {
                throw new COMException(FaultException.Message);
            }
            catch (CommunicationException ex)
            {
                // After re-login the same arguments are sent once more. A second failure, or an
                // invalid cast, propagates unwrapped.
                InicializaServer();
                int vInt = com.EjecutarSQL((object[])pDataIN, out vArrOUT, out pStError);
                pDataOUT = vArrOUT;
                return vInt;
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried, because the statement may already have run on the
                // server.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Creates a new channel each time it is called, aborting the one before. These values are
        /// kept for later re-logins.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // The endpoint is saved before the channel is built, so later re-logins target it even
            // if building the channel throws.
            g_host = host;
            g_port = port;
            // The old channel is aborted, not closed. Abort neither waits nor throws, even if the
            // channel is faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKBiDocumWCF>(host, port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {



        }
        /// <summary>
        /// Detecta la llamada de dispose desde el cliente para liberar el Servicio WCF que se estaba ocupando.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close throws on a faulted channel, so a faulted channel is aborted instead. com
                // is not cleared afterward.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

    }
}

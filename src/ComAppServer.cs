/*
 * Exposes a remote application service to COM clients: each service method forwards its arguments
 * over the WCF channel held in com and turns most WCF failures into COMException, so the caller
 * gets an HRESULT with text. Set_Appserver must run first to build the channel and store the
 * endpoint, and ProgramLogin stores the login input; InicializaServer replays both to rebuild the
 * channel and log in again. Some methods catch CommunicationException or TimeoutException,
 * reconnect that way and repeat the call once, while others only report the failure. Variant
 * inputs that arrive as DBNull are replaced by arrays holding one empty string before sending.
 */
using System;
using System.Runtime.InteropServices; //Contiene los atributos de la clase.
using Midas;
using ComBridge.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace ComBridge
{
    /// <summary>
    /// The generated class interface covers every public method, so COM clients can bind to it
    /// early or call it late through IDispatch; the fixed Guid and ProgId give the same
    /// registration on every build.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]//ClassInterfaceType.AutoDual nos llama a los métodos en la "vtable temprana".
    [Guid("6FDB870C-4D1F-4F88-B63B-B5EDEA0F0B45")]
    [ProgId("PririVo.BridaLio")]
    public class ComAppServer : ComBridge.IComAppServer, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Every service call goes through this proxy, and Set_Appserver replaces it with a new
        /// object, including during a reconnect.
        /// </summary>
        private IAppServiceWcf com;
        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can send the same login again
        /// on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the output of the repeated login; the error text becomes the COMException
        /// message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint kept by Set_Appserver so that a reconnect reaches the same host and port.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Text meaning that the idle time was exceeded and the user must sign in again; it is
        /// appended to the exception type name when a timeout or communication failure is reported
        /// rather than retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// On a communication failure or timeout this reconnects and sends the same delta once
        /// more.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException must be caught before CommunicationException because it derives from
            // it; a fault returned by the service is passed on as its message, with no reconnect.
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM receives as a Null variant rather
                // than an empty one.
                return result ?? DBNull.Value;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so a second failure is not handled by the
                // catches here and reaches the caller as it is. InicializaServer can also throw
                // first if the repeated login returns 1.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? DBNull.Value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? DBNull.Value;
            }
            catch (Exception e)
            {
                // Any other exception, such as a failed cast, is reported as its full type name
                // with the message appended directly, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The variant Params is packed into the array the contract needs. For example, Params of 5
        /// is sent as {5}, an existing object array is sent as it is, and DBNull is sent as {""}. A
        /// null CommandText is sent as an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";

            // DBNull becomes an empty string here, so the else branch below wraps it like any
            // other single value.
            if (Params is DBNull) Params = "";

            object[] prms;
            if (Params is object[] && !(Params is DBNull))
                prms = (object[])Params;
            else
            {
                prms = new object[1];
                prms[0] = Params;
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                // Params is reset to an empty string after each successful call, so values the
                // service writes back into prms do not reach the caller.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Any Data that is not DBNull must already be an object array. The cast runs before the
        /// try, so a mismatch throws InvalidCastException to the COM caller directly instead of as
        /// a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] prms;
            if (!(Data is DBNull))
            {
                prms = (object[])Data;
            }
            else
            {
                prms = new object[1];
                prms[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, prms);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, prms);
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried, and the
                // caller gets the type name followed by the sign-in text.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Uses the same pattern as AS_DataRequest and the two methods after it: it reconnects and
        /// retries once after a communication failure, and reports a timeout with the sign-in text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This method never retries; a communication failure is reported with only its own
        /// message, and a timeout with the sign-in text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the saved host and port, then repeats the saved login on it.
        /// The order matters because ProgramLogin sends over com, so the new channel must exist
        /// first. A login result of 1 becomes a COMException carrying the returned error text. If
        /// the repeated login itself meets a communication failure or timeout, ProgramLogin returns
        /// 0 without throwing, and the caller's retry still goes ahead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// COM creation needs a public parameterless constructor. No channel exists yet, so
        /// Set_Appserver must be called before any service method.
        /// </summary>
        public ComAppServer()
        {
        }

        /// <summary>
        /// The cast requires the object from ServiceWrapper to implement IClientChannel. On the
        /// first call com is null, so nothing is aborted.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Aborts the channel it replaces, often a dropped one, once the new one is built.
            var previous = (IClientChannel)com;
            com = new ServiceWrapper<IAppServiceWcf>(host, port).Channel;
            if (previous != null) previous.Abort();
        }

        /// <summary>
        /// The input is saved before sending, so InicializaServer can replay it even if this
        /// attempt fails. A non-array input throws inside the try and is reported as a
        /// COMException. A communication failure or timeout does not throw; it returns 0, sets
        /// p_data_out to a boxed 0 and sets the error text to the exception message. A return of 0
        /// therefore does not show on its own that the login succeeded.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                var dataIN = (object[])p_data_in;
                object[] ret;

                var result = com.ProgramLogin(dataIN, out ret, out p_txtError);

                p_data_out = ret;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// DBNull input is sent as {""}, and any other value must be an object array. This method
        /// never retries: a communication failure or timeout becomes the type name followed by the
        /// sign-in text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] prms;
            if (pDataIN is DBNull)
            {
                prms = new object[1];
                prms[0] = "";
            }
            else
                prms = (object[])pDataIN;

            try
            {
                object[] ret;
                var result = com.Generic(prms, out ret);

                pDataOUT = ret;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, the type name and the text are separated by two spaces.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException naming InvalidCastException; GenerarRMT and AsignaEmpresa behave
                // the same way.
                var pArray_Prog = (object[])pArrPrograma;
                object[] ret;
                com.BuscarPathProgramaArreglo(pArray_Prog, pStParams, pStTipUsua, pStCodUsua, out ret);

                pDataOUT = ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var prms = (object[])pDataIN;
                return com.GenerarRMT(prms);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                var prms = (object[])pDataIN;
                com.AsignaEmpresa(prms);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Retries once after a communication failure or timeout, once InicializaServer has rebuilt
        /// the channel and logged in. The cast is repeated in each retry path because the variables
        /// declared in the try are out of scope in the catch blocks.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var prms = (object[])pDataIN;
                object[] ret;
                var result = com.EjecutarSQL(prms, out ret, out pStError);
                pDataOUT = ret;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var prms = (object[])pDataIN;
                object[] ret;
                var result = com.EjecutarSQL(prms, out ret, out pStError);
                pDataOUT = ret;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var prms = (object[])pDataIN;
                object[] ret;
                var result = com.EjecutarSQL(prms, out ret, out pStError);
                pDataOUT = ret;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// This method never retries, unlike EjecutarSQL before it and Progreso after it.
        /// </summary>
        public int GenerarReporte(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                var dataIn = (object[])pDataIn;
                object[] ret;

                var result = com.GenerarReporte(dataIn, out ret, out pStError);

                pDataOut = ret;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                var dataIn = (object[])pDataIn;
                object[] ret;

                var result = com.Progreso(dataIn, out ret, out pStError);

                pDataOut = ret;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Uses the same reconnect-and-retry pattern as EjecutarSQL, so a second failure
                // reaches the caller as it is.
                InicializaServer();

                var dataIn = (object[])pDataIn;
                object[] ret;

                var result = com.Progreso(dataIn, out ret, out pStError);

                pDataOut = ret;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                var dataIn = (object[])pDataIn;
                object[] ret;

                var result = com.Progreso(dataIn, out ret, out pStError);

                pDataOut = ret;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// A channel in the Faulted state is aborted, because Close on a faulted WCF channel
        /// throws; in any other state Close ends the session. The field keeps its reference
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }
    }
}

/*
 * Implements IKNmRpate and IAppServer as a COM-visible object that forwards each call to a
 * session-based WCF service through the channel held in com, and reports service errors to COM
 * callers as COMException. Set_Appserver must run before any other call: it saves its two
 * arguments and builds the channel, and ProgramLogin saves its input as well. The AS_ methods
 * other than AS_Execute, plus EjecutarSQL, handle a CommunicationException by rebuilding the
 * channel from those saved arguments, replaying the login through InicializaServer and retrying
 * the call once. Most other failures surface as COMException, and Dispose closes or aborts the
 * last channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmRpateBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;
using Midas;

namespace KNmRpateBD
{
    /// <summary>
    /// Registered for COM under this Guid and ProgId. AutoDual generates a class interface from all
    /// public members, so COM clients can also reach the AS_ methods, which IKNmRpate does not
    /// declare.
    /// </summary>
    [Guid("F4FD5A4B-CEAA-4360-8A3A-AA6DF1A508F2")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmRpateBD.KNmRpate")]
    public class KNmRpate : IKNmRpate, IAppServer, IDisposable
    {
        /// <summary>
        /// Current WCF channel, null until Set_Appserver runs. Every forwarding method uses it
        /// without a null check, so a call made before Set_Appserver fails with a
        /// NullReferenceException, which the general catch turns into a COMException.
        /// </summary>
        private IAppServerService com = null;

        #region Variables para reanudar la comunicacion de la conexion

        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Only an out target for the replayed login; nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused to rebuild the channel on reconnect.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Inactivity-timeout text appended to the exception type name when a call times out or, in
        /// methods without a retry, loses its connection.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Leaves com null, so Set_Appserver has to be called before any other member.
        /// </summary>
        public KNmRpate()
        {
        }
        /// <summary>
        /// Serves the retry paths. It rebuilds the channel from the saved Set_Appserver arguments,
        /// then logs in again with the saved login input, so it relies on both Set_Appserver and
        /// ProgramLogin having run earlier. A replayed login that returns 1 aborts the retry with
        /// its error text. ProgramLogin returns 0 when its own call hits a CommunicationException
        /// or TimeoutException, so those cases do not throw here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion
        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built so InicializaServer can later repeat this call
            // with the same values.
            g_valueA = valueA;
            g_valueB = valueB;

            // Aborts the previous channel before replacing it. The service contract requires a
            // session, so server-side session state starts over on the new channel.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Sends a delta to the service. A lost connection leads to one reconnect and one resend.
        /// An exception raised by that resend is thrown from inside a catch block, so the sibling
        /// catches do not see it and it escapes as the raw exception rather than a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, [MarshalAs(UnmanagedType.Struct)] object Delta, int MaxErrors, out int ErrorCount, [MarshalAs(UnmanagedType.Struct)] ref object OwnerData)
        {
            try
            {
                object lObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed to COM as DBNull.Value rather than null, and the retry
                // path applies the same mapping.
                if (lObj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lObj;
                }
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // before the next one; otherwise service faults would trigger a reconnect and a
                // resend.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object lObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lObj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lObj;
                }
            }
            catch (TimeoutException e)
            {
                // The server may already have applied the delta, so a timeout is reported and the
                // delta is not sent again.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Unexpected errors get the full type name prepended with no separator, so an
                // InvalidCastException reads as "System.InvalidCastException" followed directly by
                // its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM-side arguments before the call, because the contract takes Params as
        /// object[] and COM callers may pass DBNull or a single value.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, [MarshalAs(UnmanagedType.Struct)]        ref object Params,
                                    [MarshalAs(UnmanagedType.Struct)]        ref object OwnerData)
        {
            // A missing command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull parameter set becomes an empty string, which the next step wraps, so the
            // service receives a one-element array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] p;
            // An array is passed as is and any other value is wrapped, so Params = 5 is sent as {
            // 5 }.
            if (Params is object[])
            {
                p = (object[])Params;
            }
            else
            {
                p = new object[1];
                p[0] = Params;
            }

            try
            {
                var lobj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // The caller's Params is reset to an empty string, and whatever the service
                // returns through the ref array p is not copied back.
                Params = "";
                return lobj;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var lobj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return lobj;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the call
                // once, the same way a lost connection does.
                InicializaServer();
                var lobj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return lobj;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. DBNull becomes a one-element array holding "". Any
        /// other type fails the cast before the try block, so that InvalidCastException reaches the
        /// caller unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, [MarshalAs(UnmanagedType.Struct)] object Data)
        {
            object[] p;
            if (!(Data is DBNull))
            {
                p = (object[])Data;
            }
            else
            {
                p = new object[1];
                p[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (System.TimeoutException e)
            {

                // A timeout is reported with the inactivity message and is not retried.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This method, AS_GetParams and AS_RowRequest follow the AS_DataRequest pattern: a fault
        /// passes its message through, a lost connection gets one reconnect and retry, and a
        /// timeout is reported without a retry.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData goes by reference straight through to the proxy, so the value the service
        /// returns reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, [MarshalAs(UnmanagedType.Struct)] ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded untouched; unlike AS_GetRecords and AS_DataRequest, there is no DBNull
        /// or array normalization.
        /// </summary>
        public object AS_RowRequest(string ProviderName, [MarshalAs(UnmanagedType.Struct)] object Row, int RequestType, [MarshalAs(UnmanagedType.Struct)]        ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Does not reconnect. A lost connection is reported as a COMException carrying the WCF
        /// message, and the command is not sent again.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, [MarshalAs(UnmanagedType.Struct)]        ref object Params, [MarshalAs(UnmanagedType.Struct)]        ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Saves the input before anything else so InicializaServer can replay the login after a
        /// reconnect; the saved value is kept even if this call then fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last catch turns into a
                // COMException carrying only the message.
                object[] loObjeto = (object[])p_data_in;
                object[] outObject;
                int intReturn = com.ProgramLogin(loObjeto, out outObject, out p_txtError);
                p_data_out = outObject;
                return intReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Connection failures and timeouts are not thrown. The method returns 0, sets the
                // output data to the boxed integer 0 and puts the exception message in p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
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

        /// <summary>
        /// DBNull input is sent as a one-element array holding "". Any other input must be an
        /// object[], and because the cast runs before the try, a wrong type escapes as an
        /// InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] a;
            if (pDataIN is DBNull)
            {
                a = new object[1];
                a[0] = "";
            }
            else
            {
                a = (object[])pDataIN;
            }
            try
            {
                object[] outObject;
                int intReturn = com.Generic(a, out outObject);
                pDataOUT = outObject;
                return intReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect here: a lost connection and a timeout both report the inactivity
                // message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // From this method on, messages put two spaces between the exception type name and
                // the text.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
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
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program array must be an object[]. The cast sits inside the try, so a wrong type is
        /// reported as a COMException whose text names InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] a = (object[])pArrPrograma;
                object[] outObject;
                com.BuscarPathProgramaArreglo(a, pStParams, pStTipUsua, pStCodUsua, out outObject);
                pDataOUT = outObject;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Like BuscarPathProgramaArreglo, this method and AsignaEmpresa cast inside the try and
        /// never reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] a = (object[])pDataIN;
                return com.GenerarRMT(a);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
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
                object[] a = (object[])pDataIN;
                com.AsignaEmpresa(a);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// On a lost connection it reconnects and runs the statement once more. The input is cast
        /// again in the catch because a and outObject are scoped to the try block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] a = (object[])pDataIN;
                object[] outObject;
                int intReturn = com.EjecutarSQL(a, out outObject, out pStError);
                pDataOUT = outObject;
                return intReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] a = (object[])pDataIN;
                object[] outObject;
                int intReturn = com.EjecutarSQL(a, out outObject, out pStError);
                pDataOUT = outObject;
                return intReturn;
            }
            catch (TimeoutException e)
            {
                // The server may already have run the statement, so it is not sent again.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same shape as EjecutarSQL without the reconnect: a lost connection is reported with the
        /// inactivity message.
        /// </summary>
        public int GenerarReporte(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] a = (object[])pDataIn;
                object[] outObject;
                int intReturn = com.GenerarReporte(a, out outObject, out pStError);
                pDataOut = outObject;
                return intReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead. Only the
        /// current channel is released. Set_Appserver already aborted the channels it replaced.
        /// </summary>
        public void Dispose()
        {
            // com is null only if Set_Appserver never ran, and then there is nothing to release.
            if (com != null)
            {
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

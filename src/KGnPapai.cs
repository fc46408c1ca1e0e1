/*
 * Exposes a remote payroll service to COM clients by forwarding each call to a WCF channel held in
 * com, and converts COM-style values (DBNull, single values) into the object arrays the service
 * contract expects. Set_Appserver must run first to build the channel. ProgramLogin stores its
 * input so InicializaServer can later rebuild the channel and log in again with the same data.
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL retry once after a communication or timeout
 * error, while AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest retry only
 * after a communication error. Service faults and other errors are rethrown as COMException, the
 * form COM callers receive.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KGnPapaiBD
{
    /// <summary>
    /// Comunicación WCF cuando se conecta desde clientes COM
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("C377FC9E-1827-42C3-9DF1-D59CD8ECE86A"), ProgId("KGnPapaiBD.KGnPapai")]
    public class KGnPapai : IKGnPapai, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Comunicación WCF
        /// </summary>
        private ServiceReference.IPayrollServiceContract com;

        /// <summary>
        /// Data de inicio de sesión cuando la sesión se vuelve a solicitar
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Data de inicio de sesión cuando la sesión se vuelve a solicitar
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error de Inicio de sesion cuando la sesión se vuelve a solicitar
        /// </summary>
        private string g_Txterror;

        /// <summary>
        /// Mensaje que se muestra cuando la sesión ha expirado
        /// </summary>
        private string MensajeSesionExpirada = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// El dominio del servidor
        /// </summary>
        private string g_dominio;
        /// <summary>
        /// El puerto del servidor
        /// </summary>
        private string g_puerto;

        /// <summary>
        /// Método que aplica las actualizaciones por medio del WCF. Reintenta 
        /// cuando la conexión se ha perdido
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Delta"></param>
        /// <param name="MaxErrors"></param>
        /// <param name="ErrorCount"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null service result is mapped to DBNull.Value, which COM callers receive as a
                // null variant. For example, a null reply becomes DBNull, and any other object
                // passes through unchanged.
                return res != null ? res : DBNull.Value;
            }
            catch (FaultException f)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the CommunicationException one. Otherwise a server-side fault would
                // trigger a reconnect and a resend instead of surfacing its message.
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again, then resends the same call once. An
                // exception thrown inside this catch block is not handled by the sibling catch
                // clauses, so a failed resend reaches the caller as the raw WCF exception type
                // rather than a COMException.
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res != null ? res : DBNull.Value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res != null ? res : DBNull.Value;
            }
            catch (Exception e)
            {
                // Any other error, such as a null channel when Set_Appserver was never called, is
                // wrapped with its type name placed directly before the message, with no
                // separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Método que obtiene los registros de acuerdo a los criterios dados
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Count"></param>
        /// <param name="RecsOut"></param>
        /// <param name="Options"></param>
        /// <param name="CommandText"></param>
        /// <param name="Params"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises COM inputs before the call: a null CommandText becomes empty, and a
            // DBNull Params becomes an empty string so that the next step wraps it.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            // The contract takes object[] by ref, so an array is passed as is and any single value
            // is wrapped. For example, DBNull gives new object[] { "" }, and 5 gives new object[]
            // { 5 }.
            object[] Params2 = Params as object[] ?? new object[] { Params };
           
            try
            {
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params2, ref OwnerData);
                // The service may update Params2 through ref, but that array is not copied back.
                // Instead, the caller's Params is set to an empty string after each successful
                // call.
                Params = "";
                return res;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                // Uses the same single reconnect-and-resend as AS_ApplyUpdates. A failure of the
                // resend propagates unwrapped.
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params2, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params2, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Método que solicita los datos
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data = null;

            try
            {
                // The cast sits inside the try, so a Data value that is neither DBNull nor an
                // object array raises InvalidCastException, which the last catch turns into a
                // COMException. DBNull becomes a one-element array holding an empty string.
                data = !(Data is DBNull) ? (object[])Data : new object[] { "" };
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // data was assigned before the first call could fail, so the resend uses the same
                // array.
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates, a timeout here is not retried. The caller gets the
                // exception type name followed directly by the session-expired text.
                throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Método que obtiene los nombres de proveedores
        /// </summary>
        /// <returns></returns>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Resends once after reconnecting. A timeout, by contrast, is reported as an
                // expired session without a retry.
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Método que obtiene los parámetros
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Both attempts pass the same OwnerData reference, so the retry sends whatever the
                // caller supplied.
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Método que obtiene la solicitud de fila
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="Row"></param>
        /// <param name="RequestType"></param>
        /// <param name="OwnerData"></param>
        /// <returns></returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same reconnect-then-resend pattern as the other read calls, limited to one extra
                // attempt.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Método que obtiene el Execute
        /// </summary>
        /// <param name="ProviderName"></param>
        /// <param name="CommandText"></param>
        /// <param name="Params"></param>
        /// <param name="OwnerData"></param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This call has no retry path: a communication error is passed to the caller as a
                // COMException carrying only its message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Método que obtiene el inicio de sesion
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so InicializaServer can replay this exact login after a
                // reconnect. It is kept even when the cast or the call fails.
                g_data_in = p_data_in;
                // Throws InvalidCastException for anything other than an object array, and the
                // final catch rethrows it as a COMException with only the message.
                object[] data = (object[])p_data_in;
                object[] data2;
                int res = com.ProgramLogin(data, out data2, out p_txtError);
                p_data_out = data2;
                return res;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                // Connection failures are reported through the out values instead of an exception:
                // p_data_out is set to 0, the text goes to p_txtError, and the method returns 0.
                // InicializaServer only throws on a result of 1, so a re-login that fails this way
                // does not throw, and the caller's resend proceeds.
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

        /// <summary>
        /// Genera la Data Generica
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            // Converted outside the try. DBNull becomes new object[] { "" }, and any other
            // non-array value throws InvalidCastException straight to the caller rather than as a
            // COMException.
            object[] _pDataIN =
                pDataIN is DBNull ? new object[] { "" } : (object[])pDataIN;
            try
            {
                object[] data;
                int res = com.Generic(_pDataIN, out data);
                pDataOUT = data;
                return res;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                // Connection loss is not retried here; it is reported with the session-expired
                // text after the exception type name.
                throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Busca la fecha del servidor
        /// </summary>
        /// <returns></returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                // Here and in the methods below, the type name and the text are joined with two
                // spaces.
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Actualiza las salidas
        /// </summary>
        /// <param name="pStCodProg"></param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Passes the code string through unchanged; nothing is returned and no failure is
                // retried.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Busca el path del programa por medio de un arreglo
        /// </summary>
        /// <param name="pArrPrograma"></param>
        /// <param name="pStParams"></param>
        /// <param name="pStTipUsua"></param>
        /// <param name="pStCodUsua"></param>
        /// <param name="pDataOUT"></param>
        public void BuscarPathProgramaArreglo(object pArrPrograma,
        string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must arrive as an object array; any other value fails the cast and
                // comes back as a COMException.
                object[] _pArrPrograma = (object[])pArrPrograma;
                object[] data;
                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out data);
                // pDataOUT is assigned only when the call succeeds, because every failure path
                // throws.
                pDataOUT = data;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Genera el RMT
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <returns></returns>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a wrong input type is reported as a COMException.
                // The service's integer result is returned unchanged.
                object[] data = (object[])pDataIN;
                return com.GenerarRMT(data);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Asigna la empresa
        /// </summary>
        /// <param name="pDataIN"></param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, the input must be an object array, and there is no reply to
                // pass back.
                object[] data = (object[])pDataIN;
                com.AsignaEmpresa(data);

            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeSesionExpirada);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Ejecuta SQL en el servidor. Reintentando si la sesión se pierde
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // pDataIN is cast again in each retry block because variables declared in the try
                // are out of scope in the catch clauses.
                object[] data = (object[])pDataIN;
                object[] data2;
                int res = com.EjecutarSQL(data, out data2, out pStError);
                pDataOUT = data2;
                return res;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects with the saved login and resends the same SQL input once. A second
                // communication or timeout failure escapes this block unwrapped.
                InicializaServer();
                object[] data = (object[])pDataIN;
                object[] data2;
                int res = com.EjecutarSQL(data, out data2, out pStError);
                pDataOUT = data2;
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data = (object[])pDataIN;
                object[] data2;
                int res = com.EjecutarSQL(data, out data2, out pStError);
                pDataOUT = data2;
                return res;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Inicializa el Server cuando la sesión se pierde
        /// </summary>
        private void InicializaServer()
        {
            // Rebuilds the channel from the domain and port saved by the last Set_Appserver call,
            // then replays the input saved by the last ProgramLogin. Both must have run earlier
            // for the replay to have data.
            Set_Appserver(g_dominio, g_puerto);
            // A login result of 1 raises the returned error text. Any other result, including the
            // 0 that ProgramLogin returns on connection errors, lets the caller resend.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Genera la conexion sin parámetros
        /// </summary>
        public KGnPapai()
        {
        }

        /// <summary>
        /// Método para generar la conexión del WCF
        /// </summary>
        /// <param name="dominio"></param>
        /// <param name="puerto"></param>
        public void Set_Appserver(string dominio, string puerto)
        {
            // Saved so that InicializaServer can rebuild the channel with the same endpoint.
            g_dominio = dominio;
            g_puerto = puerto;
            // Each call aborts the previous channel and its connection before replacing it; the
            // latest channel is closed by Dispose.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Every later service call goes through this channel until the next Set_Appserver or
            // reconnect replaces it.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IPayrollServiceContract>(dominio, puerto).Channel;
        }

        /// <summary>
        /// Implementacion para cerrar la comuniación del WCF
        /// </summary>
        public void Dispose()
        {
            // Without braces, the else pairs with the inner if. A faulted channel is aborted,
            // because closing a faulted WCF channel throws, and any other channel is closed
            // normally. Nothing happens when com is null.
            if (com != null)
            if (((IClientChannel)com).State == CommunicationState.Faulted)
                ((IClientChannel)com).Abort();
            else
                ((IClientChannel)com).Close();
        }
    }
}

/*
 * Exposes a remote application service to COM clients: each public method forwards its arguments
 * to a WCF channel and turns most failures into a COMException carrying a message. Set_Appserver
 * must run first, because it stores the endpoint and builds the channel every other call uses.
 * ProgramLogin then caches its input so the login can be replayed. After a communication or
 * timeout failure, some methods call InicializaServer to rebuild the channel from the stored
 * endpoint and log in again with the cached input, and some then repeat the call once. COM
 * arguments arrive as object and are cast or wrapped into the object arrays the contract expects;
 * where a method checks for DBNull, it maps it to a one-element array holding an empty string.
 */
using Midas;
using System;
using KactusDiscovery;
using System.Runtime.InteropServices;

using System.ServiceModel;
using AppServerBridge.ServiceReference;

namespace AppServerBridge
{    
    /// <summary>
    /// These attributes give the class a fixed COM identity: the Guid is its class id, and the
    /// ProgId is the name COM clients create it by, so changing either breaks clients registered
    /// against the current values. AutoDual also publishes the class's own public members as a dual
    /// interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("16913016-E984-4267-A029-F229EE906961")]
    [ProgId("KNmRDeApBD.KNmRDeAp")]

    public class AppServerProxy : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// The service channel, which stays null until Set_Appserver runs. A call made before that
        /// fails on a null reference inside its try block and reaches the caller as a COMException.
        /// </summary>
        private IAppServerService com;

        /// <summary>
        /// The last login input, stored by ProgramLogin and replayed by InicializaServer after a
        /// reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These receive the output and error text of the replayed login; only the error text is
        /// read, to build the exception when the replay returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// The endpoint saved by Set_Appserver, so that InicializaServer can rebuild the channel
        /// without the caller supplying it again.
        /// </summary>
        string g_host, g_port;
        /// <summary>
        /// Fixed text appended after an exception's full type name when a call fails by timeout or
        /// lost connection.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";        
        
        /// <summary>
        /// The constructor does no work, and the object cannot serve calls until Set_Appserver
        /// supplies an endpoint.
        /// </summary>
        public AppServerProxy()
        {          
        }


        /// <summary>
        /// Rebuilds the channel from the saved endpoint, then logs in again with the cached input.
        /// Only a return of 1 counts as failure and is thrown with the login's error text; any
        /// other value passes, including the 0 that ProgramLogin returns when the login itself hits
        /// a communication or timeout failure. Because it runs inside catch blocks, anything it
        /// throws leaves the calling method directly.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }


        }

        /// <summary>
        /// Stores the endpoint before building the channel, so a later InicializaServer reuses
        /// these values. The contract requires sessions, so each replacement channel is a new
        /// session, and the reconnect paths log in again on it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;
            // Each call aborts the channel it replaces, which may be faulted, and builds a fresh one.
            if (com != null) ((IClientChannel)com).Abort();
            com = (new ServiceWrapper<IAppServerService>(host, port)).Channel;
        }
        #region Midas members
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch clause must stay
            // ahead of the CommunicationException one. A server fault is passed on with its
            // message alone and never triggers a reconnect, here or in the other methods.
            try {
              object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
              // A null result is returned as DBNull.Value, which COM interop marshals as a null
              // variant rather than an empty one.
              return (obj == null) ? DBNull.Value : obj;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {   
                // A dropped channel is rebuilt and the login replayed from the cached endpoint
                // values and login data. The update is sent again only when the channel was
                // already faulted, so the first one never left; else it may have been applied. Any
                // exception thrown by this retry leaves the method unwrapped.
                InicializaServer();
                if (!(comex is CommunicationObjectFaultedException)) throw new COMException(comex.GetType().FullName + Message);
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (obj == null) ? DBNull.Value : obj;
            }
            catch (TimeoutException tex)
            {                
                // The channel is rebuilt, but the update is not sent again: the server may already
                // have applied it.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                // Any other exception becomes a COMException whose text is the exception's full
                // type name followed directly by its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
      
    /// <summary>
    /// A null CommandText becomes an empty string, and a DBNull Params becomes an empty string
    /// before it is wrapped, so the contract receives a non-null text and an array. For example,
    /// DBNull ends up as { "" }, and a null Params as { null }.
    /// </summary>
    public object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut,  Int32 Options, string CommandText, ref object Params, ref object OwnerData)
    {
        if (CommandText == null) CommandText = "";
        if (Params is DBNull) Params = "";

        object[] pa;
            // The contract takes object[] for Params, so a scalar coming from COM is wrapped as a
            // one-element array, e.g. 5 becomes { 5 }.
            if (Params is object[])
                pa = (object[])Params;
            else
            {
                pa = new object[] { Params };
            }
            
      try {
            object o= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pa, ref OwnerData);
            // The by-ref array, with whatever the server wrote back into it, goes back to the
            // COM caller.
            Params = pa;
            return o;   
        }      
        catch(FaultException fex)
        {
            throw new COMException(fex.Message);
        }         
        catch (CommunicationException comex)
        {           
            // Unlike the update paths, a read is repeated after any communication failure, whether
            // or not the channel was already faulted, once the reconnect succeeds. An exception
            // thrown by the repeat is not wrapped.
            InicializaServer();
            object o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pa, ref OwnerData);
            Params = pa;
            return o;
        }
        catch (TimeoutException tex)
        {
            // A timeout also reconnects and repeats the read once, on the same terms.
            InicializaServer();
            object o = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pa, ref OwnerData);
            Params = pa;
            return o;
        }
        catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

    /// <summary>
    /// Data must be DBNull, null or an object array. The cast runs before the try, so any other
    /// type raises InvalidCastException unwrapped, while null passes the cast as a null array.
    /// DBNull is sent as { "" }.
    /// </summary>
    public object AS_DataRequest(string ProviderName, object Data)
    {
       
        object[] pa;
        if (!(Data is DBNull))
            pa = (object[])Data;
        else
        {
            pa = new object[] { "" };
        }

            try {
                return com.AS_DataRequest(ProviderName, pa);                   
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {                
                // A communication failure reconnects and repeats the request once, whether or not
                // the channel was already faulted.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pa);
            }
            catch (TimeoutException tex)
            {
                // A timeout is only reported; the channel is not rebuilt.
                throw new COMException(tex.GetType().FullName + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

    /// <summary>
    /// On a communication failure this reconnects and asks once more, while a timeout is only
    /// reported.
    /// </summary>
    public object AS_GetProviderNames()
    {
        try {
            return com.AS_GetProviderNames();            
        }

        catch (FaultException fex)
        {
            throw new COMException(fex.Message);
        }

        catch (CommunicationException comex)
        {
            InicializaServer();
            return com.AS_GetProviderNames();
        }
        catch (TimeoutException tex)
        {
            throw new COMException(tex.GetType().FullName + Message);            
        }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

    /// <summary>
    /// OwnerData passes by reference in both directions, and failures are handled the same way as
    /// in AS_GetProviderNames.
    /// </summary>
    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
        try {
            return com.AS_GetParams(ProviderName, ref OwnerData);            
        }
        catch (FaultException fex)
        {
            throw new COMException(fex.Message);
        }

        catch (CommunicationException comex)
        {
            InicializaServer();
            return com.AS_GetParams(ProviderName, ref OwnerData);
        }
        catch (TimeoutException tex)
        {
            throw new COMException(tex.GetType().FullName + Message);            
        }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


    /// <summary>
    /// RequestType is passed through unchanged; a communication failure reconnects and retries
    /// once, and a timeout is only reported.
    /// </summary>
    public object AS_RowRequest(string ProviderName, object Row, Int32 RequestType, ref object OwnerData)
    {
        try {
            return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);            
        }
        catch (FaultException fex)
        {
            throw new COMException(fex.Message);
        }

        catch (CommunicationException comex)
        {
            InicializaServer();
            return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
        }
        catch (TimeoutException tex)
        {
            throw new COMException(tex.GetType().FullName + Message);            
        }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

    /// <summary>
    /// No failure here reconnects or retries: a communication failure surfaces with its own
    /// message, and a timeout with the fixed text.
    /// </summary>
    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
        try {
            com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);            
        }
        catch (FaultException fex)
        {
            throw new COMException(fex.Message);
        }
        catch (CommunicationException comex)
        {
            throw new COMException(comex.Message);
        }
        catch (TimeoutException tex)
        {
            throw new COMException(tex.GetType().FullName + Message);            
        }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Returns the service's login code, and InicializaServer reads 1 as failure. The input is
        /// cached before the cast, so even a rejected or malformed input becomes what later
        /// reconnects replay.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {


            try
            {
                g_data_in = p_data_in;
                // A non-array input fails here and surfaces through the last clause as a
                // COMException carrying only the cast's message.
                object[] arrInDatos = (object[])p_data_in;
                object[] arrDatos;

                int iRetorno = com.ProgramLogin(arrInDatos, out arrDatos, out p_txtError);
                p_data_out = arrDatos;
                return iRetorno;

            }
            catch(FaultException  fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // Communication failures and timeouts do not throw: the method returns 0 with a
                // boxed integer 0 as output, so the failure shows only in p_txtError.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes { "" }. Any other non-array input fails the cast before the try and
        /// is not wrapped. Every failure, communication ones included, is reported without
        /// reconnecting.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pa;

            if (pDataIN is DBNull)
            {
                pa = new object[] { "" };
            }

            else
            {
                pa = (object[])pDataIN;

            }

            try
            {

                object[] arrDatos;

                int iRetorno = com.Generic(pa, out arrDatos);
                pDataOUT = arrDatos;
                return iRetorno;

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + Message);
            }

            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the ones after it up to AsignaEmpresa report failures without
        /// reconnecting and join the type name and text with two spaces, e.g. the timeout type
        /// name, two spaces, then the fixed message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// The call has no result, so success is simply the absence of an exception.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)        
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast sits inside the try, so a non-array pArrPrograma surfaces as a COMException,
        /// while null passes the cast as a null array. The service's array comes back as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrDatos;
                object[] pa = (object[])pArrPrograma;
                
                com.BuscarPathProgramaArreglo(pa, pStParams, pStTipUsua, pStCodUsua, out arrDatos);
                pDataOUT = arrDatos;

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the input to an object array and returns the service's integer result unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pa = (object[])pDataIN;
                return com.GenerarRMT(pa);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Has the same shape as GenerarRMT but returns no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pa = (object[])pDataIN;
                com.AsignaEmpresa(pa);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's code, with output rows and error text passed through the out
        /// parameters. A failed cast of pDataIN is caught by the last clause and wrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pa = (object[])pDataIN;
                object[] arrOut;
                int iRetorno = com.EjecutarSQL(pa, out arrOut, out pStError);
                pDataOUT = arrOut;
                return iRetorno;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // The retry repeats the cast and the call only when the channel was already
                // faulted; else the server may have run the SQL before the channel failed.
                InicializaServer();
                if (!(cex is CommunicationObjectFaultedException)) throw new COMException(cex.GetType().FullName + "  " + Message);
                object[] pa = (object[])pDataIN;
                object[] arrOut;
                int iRetorno = com.EjecutarSQL(pa, out arrOut, out pStError);
                pDataOUT = arrOut;
                return iRetorno;
            }

            catch (TimeoutException tex)
            {
                // A timeout rebuilds the channel but does not repeat the SQL, because the server
                // may already have run it.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A faulted channel is aborted instead of closed, because Close on a faulted channel
        /// throws. Nothing happens if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {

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

    /// <summary>
    /// The COM interface for the login and application calls. Its Guid is the interface id COM
    /// clients bind to, and its member order fixes the dual-interface slots, so changing either
    /// breaks existing clients.
    /// </summary>
    [GuidAttribute("C5555BBA-5189-423E-98E3-92EDEC1198D2"), ComVisible(true)]
    public interface IAppServerProxy
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}

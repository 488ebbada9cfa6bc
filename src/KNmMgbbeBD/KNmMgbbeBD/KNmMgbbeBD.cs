/*
 * Exposes a WCF session service to COM clients. Each COM-visible method casts the variant-style
 * arguments to the object[] shapes the service contract expects, forwards the call over the
 * channel in com, and turns service failures into COMException. Set_Appserver must run first
 * because it builds the channel. ProgramLogin should follow, because it records the login data
 * that InicializaServer replays. On a CommunicationException several methods rebuild the channel,
 * log in again with the stored values and repeat the call once, and Dispose closes or aborts the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KNmMgbbeBD.ServiceReference;
using KactusDiscovery;

namespace KNmMgbbeBD
{
    /// <summary>
    /// Default Base Class for Auto Dual based class KNmMgbbe
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("FC95CB4F-9F6D-4645-AA3C-FAA7BCF2749A")]
    [ProgId("KNmMgbbeBD.KNmMgbbe")]
    public class KNmMgbbe : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed user-facing text that the timeout and communication handlers append to the
        /// exception type name in the COMException message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Service channel created by Set_Appserver and replaced by InicializaServer. It is null
        /// until Set_Appserver runs, so a forwarding call made earlier raises
        /// NullReferenceException inside its try, and the general clause wraps that in a
        /// COMException.
        /// </summary>
        IKNmMgbbeWCF com;

        /// <summary>
        /// ProgramLogin stores the login input here and Set_Appserver stores the two connection
        /// values below it, so that InicializaServer can replay them; g_data_out and g_Txterror
        /// only receive the results of that replayed login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Reconnects and logs in again with the last stored values: Set_Appserver builds a fresh
        /// channel, then ProgramLogin is replayed with g_data_in. A return code of 1 raises a
        /// COMException carrying the server's error text. Any other code lets the caller repeat its
        /// request on the new channel, including the 0 that ProgramLogin returns after a
        /// communication failure or timeout.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            int retorno;            
            retorno = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            
            if (retorno == 1)
            {
                throw new COMException(g_Txterror);
            }            
        }

        /// <summary>
        /// Stores the two values so InicializaServer can reuse them, then replaces com with the
        /// Channel of a new ServiceWrapper built from them.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            this.com = new ServiceWrapper<IKNmMgbbeWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Forwards the update to the service and returns DBNull.Value instead of null, so the COM
        /// caller receives a variant it can test.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retVal == null)
                    return DBNull.Value;
                else
                    return retVal;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one; service faults are reported without reconnecting.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A dropped channel is rebuilt and the call repeated once. An exception from this
                // second attempt is not handled by the sibling catch clauses, so it reaches the
                // caller as thrown, not as a COMException.
                InicializaServer();
                object retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retVal == null)
                    return DBNull.Value;
                else
                    return retVal;
                            
            }
            catch (TimeoutException e)
            {
                // TimeoutException is not a CommunicationException, so a timeout here is reported,
                // not retried; the message is the type name followed directly by Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes CommandText and Params into the string and object[] the contract requires.
        /// DBNull becomes "" and then the one-element array {""}, an object[] such as {1, 2} passes
        /// as it stands, and a single value 5 becomes {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull)
            {
                Params = "";
            }
            Object[] pParams;
            if (Params is Object[] && !(Params is System.DBNull))
            {
                pParams = (Object[])Params;
            }
            else
            {
                pParams = new Object[1];
                pParams[0] = Params;
            }

            try
            {
                object RetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                                  CommandText, ref pParams, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so values the
                // service writes back into pParams are not returned through Params; OwnerData is
                // returned by ref.
                Params = "";
                return RetVal;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object RetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                                  CommandText, ref pParams, ref OwnerData);
                Params = "";
                return RetVal;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here is treated like a dropped connection:
                // the session is rebuilt and the request repeated once.
                InicializaServer();
                object RetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                                  CommandText, ref pParams, ref OwnerData);
                Params = "";
                return RetVal;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Any Data other than DBNull is cast to object[] before the try block, so a non-array
        /// value raises InvalidCastException directly to the caller rather than a COMException.
        /// DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _Data;
            if (!(Data is System.DBNull))
            {
                _Data = (Object[])Data;
            }
            else
            {
                _Data = new Object[1];
                _Data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _Data);
                
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

         /// <summary>
         /// Same reconnect-once pattern as AS_ApplyUpdates, with no arguments to prepare and the
         /// service result returned unchanged, null included.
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

         /// <summary>
         /// Row is passed through unconverted, while OwnerData travels both ways by ref and keeps
         /// whatever the retried call wrote.
         /// </summary>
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
             catch (Exception ex)
             {
                 throw new COMException(ex.GetType().FullName + ex.Message);
             }            

         }

         /// <summary>
         /// Unlike the other AS_ methods, a communication failure is not retried here; it is
         /// reported as a COMException carrying only the exception's message.
         /// </summary>
         public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
         {
             try
             {
                 com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                 return;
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
             catch (Exception ex)
             {
                 throw new COMException(ex.GetType().FullName + ex.Message);
             }
         }     

        /// <summary>
        /// Stores the raw input in g_data_in before the call, even if the call then fails, so that
        /// InicializaServer can replay it. The input must be an object[]; otherwise the cast fails
        /// and the general clause wraps it.
        /// </summary>
        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                Object[] p_in = (Object[])p_data_in;
                Object[] p_out;
                Int32 r_int = com.ProgramLogin(p_in, out p_out, out p_txtError);
                p_data_out = p_out;
                return r_int;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure or timeout is returned, not thrown: result 0, the boxed
                // integer 0 as output and the exception message as error text. Because
                // InicializaServer raises only on 1, a reconnect attempt then proceeds to retry
                // the original request.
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}, and anything else must be an object[]. The cast sits
        /// outside the try, so a wrong type escapes as InvalidCastException.
        /// </summary>
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] o;

            if (pDataIN is System.DBNull)
            {
                o = new Object[1];
                o[0] = "";
            }
            else
            {
                o = (Object[])pDataIN;
            }

            try
            {
                object[] p_out;
                Int32 r_int = com.Generic(o, out p_out);
                pDataOUT = p_out;
                return r_int;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failures are not retried here; the COM caller gets the type name
                // followed directly by Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime unchanged. From here on, the handlers separate the type
        /// name from the text with two spaces.
        /// </summary>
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
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the code without conversion; every failure is reported to the caller and none
        /// is retried.
        /// </summary>
        public void ActualizarSalidas( string pStCodProg)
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]; the three strings pass through unchanged, and the
        /// service's output array is handed back as the out object.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] p_out;
                Object[] p_in = (Object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(p_in, pStParams, pStTipUsua, pStCodUsua, out p_out);
                pDataOUT = p_out;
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. A non-array input fails the cast inside
        /// the try and is wrapped as a COMException.
        /// </summary>
        public int GenerarRMT(Object pDataIN)  
        {
            try
            {
                Object[] p_in = (Object[])pDataIN;
                return com.GenerarRMT(p_in);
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the cast array and returns nothing, so success is signalled only by the absence
        /// of an exception.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] p_in = (Object[])pDataIN;
                com.AsignaEmpresa(p_in);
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Among the application-specific calls, only this one rebuilds the session and repeats
        /// itself once after a CommunicationException. The input is cast again in the catch because
        /// the first p_in is scoped to the try block.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out object pDataOUT, out String pStError) 
        {
            try
            {
                Object[] p_in = (Object[])pDataIN;
                object[] p_out;
                Int32 r_Int = com.EjecutarSQL(p_in, out p_out, out pStError);
                pDataOUT = p_out;
                return r_Int;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object[] p_in = (Object[])pDataIN;
                object[] p_out;
                Int32 r_Int = com.EjecutarSQL(p_in, out p_out, out pStError);
                pDataOUT = p_out;
                return r_Int;

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same contract as EjecutarSQL but without the reconnect; pStError is filled by the
        /// service and reaches the caller only when the call returns normally.
        /// </summary>
        public int EnviaLista(Object pDataIn, out object pDataOut, out String pStError) 
        {
            try{
                Object[] p_in = (Object[])pDataIn;
                object[] p_out;
                Int32 r_Int = com.EnviaLista(p_in, out p_out, out pStError);
                pDataOut = p_out;
                return r_Int;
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, so it is aborted; otherwise Close
        /// shuts the channel down. Both branches cast com to IClientChannel, relying on the Channel
        /// object from ServiceWrapper implementing it.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else ((IClientChannel)com).Close();
            }         
        }

        
    }
}

/*
 * Exposes a COM class that forwards each call to a remote service channel held in com. Along the
 * way it turns COM values such as DBNull, scalars and object arrays into the object[] shapes the
 * service contract expects, and copies results back through out and ref. Set_Appserver has to run
 * first because it records the server and port and opens the channel; ProgramLogin then records
 * its input in g_data_in. When AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams or AS_RowRequest hit a CommunicationException,
 * InicializaServer reopens the channel from those stored values, replays the login and re-invokes
 * the call once. Errors caught around the service calls are rethrown as COMException, except a
 * login timeout, which ProgramLogin returns as -1.
 */
using System;
using Midas;
using KactusDiscovery;
using KSoIntebBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices;


namespace KSoIntebBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B2000727-BCC8-4042-817E-89CE57E05251")]
    [ProgId("KSoIntebBD.KSoInteb")]
    public class KSoInteb : IKSoInteb, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service, null until Set_Appserver runs; a forwarding method called
        /// before that fails with a NullReferenceException that its general catch turns into a
        /// COMException.
        /// </summary>
        IKSoIntebWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can log in again with the
        /// same data after reconnecting.
        /// </summary>
        object g_data_in = null;
        /// <summary>
        /// This field and g_Txterror receive the output and error text of the replayed login;
        /// g_Txterror becomes the COMException message when the replay does not return 0.
        /// </summary>
        object g_data_out = null;
        string g_Txterror = "";
        /// <summary>
        /// Reported in place of the exception's own message for timeouts, and for dropped
        /// connections in most methods that do not reconnect.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Server and port from the last Set_Appserver call; InicializaServer passes them back to
        /// it to rebuild the channel.
        /// </summary>
        string g_servidor;
        string g_puerto;


        #region IKSoIntebWCF Members

      
        /// <summary>
        /// Delta is sent unchanged; ErrorCount and OwnerData come back from the service through out
        /// and ref.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object dsResult = com.AS_ApplyUpdates(ProviderName,Delta, MaxErrors,out ErrorCount, ref OwnerData);

                // A null result is handed to COM as DBNull.Value rather than null, and the retry
                // path below does the same.
                if (dsResult == null)
                    return DBNull.Value;
                else
                    return dsResult;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so faults raised by the
                // service land here and are reported with their message instead of triggering the
                // reconnect below.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry gets exactly one attempt; an exception from InicializaServer or from
                // the second call is not handled by the sibling catch clauses, so it leaves this
                // method as thrown.
                InicializaServer();

                object dsResult = com.AS_ApplyUpdates(ProviderName,Delta, MaxErrors,out ErrorCount, ref OwnerData); // re-invoke the method
                if (dsResult == null)
                    return DBNull.Value;
                else
                    return dsResult;
            }
            catch (TimeoutException e)
            {
                // For example, a timeout yields the text "System.TimeoutException", two spaces,
                // then the inactivity text; the other AS_ methods join the two parts without the
                // spaces.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract types Params as object[], so the COM inputs are normalised first,
            // starting with a null CommandText becoming an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string, which the next step wraps, so the service receives
            // {""}.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] vectorParams;
            // Any non-array value is wrapped in a one-element array: Params = 5 is sent as {5},
            // and a null Params as {null}.
            if (Params is object[] && !(Params is DBNull))
            {
                vectorParams = (object[])Params;
            }
            else
            {
                vectorParams = new object[1];
                vectorParams[0] = Params;
            }

            try
            {
                object v_result =  com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vectorParams, ref OwnerData);
                // Params is replaced by the array as the service returned it, so a caller that
                // passed a scalar gets an object[] back.
                Params = vectorParams;
                return v_result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object v_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vectorParams, ref OwnerData); // re-invoke the method
                Params = vectorParams;
                return v_result;
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vectorDatos;
            // This cast runs before the try, so a non-array Data fails with an
            // InvalidCastException that is not turned into a COMException; a null Data is cast to
            // null and passed on.
            if (!(Data is DBNull))
            {
                vectorDatos = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                vectorDatos = new object[1];
                vectorDatos[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, vectorDatos);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect-and-retry as in AS_ApplyUpdates, replaying the stored
                // login before the request is repeated.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vectorDatos);// re-invoke the method
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Takes no input, so apart from the error mapping the reconnect path is the only added
        /// behaviour.
        /// </summary>
        public object  AS_GetProviderNames()
        {
            try
            {
               return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();// re-invoke the method
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return  com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);// re-invoke the method
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Row is forwarded as received, with none of the DBNull or array normalisation that
        /// AS_GetRecords and AS_DataRequest apply.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName,Row,RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName,Row,RequestType, ref OwnerData); // re-invoke the method
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref  Params, ref  OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // AS_Execute has no reconnect: a dropped connection is reported with the
                // exception's own message and the command is not re-run.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The input is stored before the call so InicializaServer can replay it. A non-array
        /// p_data_in throws InvalidCastException, which the last catch reports as a COMException.
        /// A timeout returns -1 with the timeout message as the error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even a failed login replaces the input
                // InicializaServer will replay later.
                g_data_in = p_data_in;
                var vectorDatos = (object[])p_data_in;
                object[] vectorDatosOUT;
                var result = com.ProgramLogin(vectorDatos, out vectorDatosOUT, out p_txtError);
                p_data_out = vectorDatosOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect is tried here; InicializaServer calls this method, so reconnecting
                // from it would re-enter InicializaServer.
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                else
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
            }
            catch (TimeoutException e)
            {
                // A timeout is the only failure reported through return values instead of an
                // exception: the output is 0, the error text is the timeout message and the result
                // is -1, which is not the success code.
                p_data_out = 0;
                p_txtError = e.Message;
                return -1;
            }
            catch (Exception e)
            {
                // Covers the InvalidCastException from a non-array input and a null com; only the
                // message is kept, without the exception type name the other methods prepend.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vectorDatos;
            // DBNull is sent as {""}; any other input is cast before the try, so a non-array value
            // throws an InvalidCastException that is not wrapped.
            if (pDataIN is DBNull)
            {
                vectorDatos = new object[1];
                vectorDatos[0] = "";
            }
            else
            {
                vectorDatos = (object[])pDataIN;
            }
            try
            {
                object[] vectorDatosOUT;
                int result = com.Generic(vectorDatos, out vectorDatosOUT);
                pDataOUT = vectorDatosOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here: a dropped connection and a timeout give the same text, the
                // exception type name followed directly by the inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time unchanged; non-fault errors are reported as the type
        /// name, two spaces and a message, the format shared by the methods below.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program code is forwarded as is; without a reconnect, a dropped connection surfaces
        /// as the inactivity message.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Cast inside the try here, so a non-array pArrPrograma ends in the general catch
                // as a COMException naming InvalidCastException, unlike in Generic.
                var vectorDatos = (object[])pArrPrograma;
                object[] vectorDatosOUT;
                com.BuscarPathProgramaArreglo(vectorDatos, pStParams, pStTipUsua, pStCodUsua, out vectorDatosOUT);
                pDataOUT = vectorDatosOUT;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The service's integer result is returned unchanged; this wrapper attaches no meaning to
        /// its value.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var vectorDatos = (object[])pDataIN;
                return com.GenerarRMT(vectorDatos);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // A non-array argument fails this cast inside the try and is reported as a
                // COMException naming InvalidCastException.
                var vectorDatos = (object[])pDataIN;
                com.AsignaEmpresa(vectorDatos);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var vectorDatos = (object[])pDataIN;
                object[] vectorDatosOUT;
                // pStError is filled by the service only when the call completes; a timeout is
                // thrown as a COMException rather than returned through it as ProgramLogin does.
                var result = com.EjecutarSQL(vectorDatos, out vectorDatosOUT, out pStError);
                pDataOUT = vectorDatosOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// The contract requires a session and a new channel starts a new one, so after rebuilding
        /// the channel from the stored endpoint the stored login is replayed on it. Any result
        /// other than 0 is thrown with the service's error text; a login timeout reaches this check
        /// as -1 with the timeout message.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        
        /// <summary>
        /// Creates a fresh channel on every call; the old channel in com is closed first, or
        /// aborted when Close fails, as it does after a dropped session.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            // Saved before the channel is built so InicializaServer can repeat this call with the
            // same endpoint.
            g_servidor = servidor;
            g_puerto = puerto;

            if (com != null)
            {
                try
                {
                    ((IClientChannel)com).Close();
                }
                catch (Exception)
                {
                    ((IClientChannel)com).Abort();
                }
            }
            // The new channel has no login on it yet; InicializaServer sends ProgramLogin right
            // after this call.
            com = new ServiceWrapper<IKSoIntebWCF>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close throws on a faulted WCF channel; a
                // channel in any other state is closed normally.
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

        #endregion
    }
}

/*
 * Exposes a COM object that forwards its calls to a session-based WCF service channel held in com.
 * It turns COM variants such as DBNull or a scalar into the object arrays the contract expects,
 * and rethrows failures as COMException. Set_Appserver must run first because it builds the
 * channel, and ProgramLogin then opens the server session. Both save their arguments in fields so
 * InicializaServer can rebuild the channel and log in again. Some methods call it and retry once
 * after a communication or timeout failure, some only after a communication failure, and the rest
 * just report the error.
 */
using System;
using System.Runtime.InteropServices;

using KactusDiscovery;

using System.ServiceModel;

namespace Kactus.Bridge
{
    /// <summary>
    /// The fixed Guid and ProgId identify this class to COM clients. AutoDual generates a class
    /// interface from the public members, so changing their signatures or order changes what
    /// early-bound clients see.
    /// </summary>
    [Guid("835AA4C0-EF50-4950-92B9-EAECE6680792")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisibleAttribute(true)]
    [ProgId("KNmRhocoBD.KNmRhoco")]
    public class AppServerBridge : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        #region propiedades
        /// <summary>
        /// Created by Set_Appserver and replaced on every reconnect. Until then it is null, so an
        /// earlier call fails with a NullReferenceException that the general handler turns into a
        /// COMException.
        /// </summary>
        ServiceReference.IKNmRhocoWCF com;

        /// <summary>
        /// Last login input and its results, kept so InicializaServer can repeat the login on a new
        /// channel. That repeat overwrites g_data_out and g_Txterror.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, passed again unchanged when the channel is
        /// rebuilt.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Fixed text appended after the exception type name for timeouts and, in some methods,
        /// communication failures. It replaces the exception's own message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion

        #region IAppServer Members
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object obj;

            try
            {
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, so COM receives a null variant rather than
                // an empty one.
                if (obj == null) return System.DBNull.Value;

                return obj;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it must be caught first.
                // Otherwise a fault reported by the server would trigger a reconnect and a second
                // attempt.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt, the login replayed and the call made once more. This
                // second call sits outside the try, so its exceptions reach the caller without
                // being converted here.
                InicializaServer();
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null) return System.DBNull.Value;

                return obj;
            }
            catch (TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so it needs its own handler.
                // It gets the same reconnect and single retry.
                InicializaServer();
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null) return System.DBNull.Value;

                return obj;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose text starts with the
                // exception's type name.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string, and a DBNull Params becomes "", so the
            // service never receives null for either.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] _Params;

            // An array is passed through as is. Any other value, including the "" set above, is
            // wrapped in a one-element array; for example, Params = 5 is sent as {5}.
            if (Params is object[] && !(Params is DBNull))
            {
                _Params = (object[])Params;
            }
            else
            {
                _Params = new object[1];
                _Params[0] = Params;
            }

            object obj;

            try
            {
                // _Params goes by reference so the server can change what it holds.
                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);

                // The caller's Params receives _Params after a successful call, so values the
                // server returns through it reach COM.
                Params = _Params;

                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-retry path as AS_ApplyUpdates; the array built before the
                // first attempt is sent again.
                InicializaServer();

                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);

                Params = _Params;

                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);

                Params = _Params;

                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so the retry in the CommunicationException handler can
            // reuse the converted array.
            object[] _Data = null;

            try
            {
                // A DBNull becomes {""}, and anything else is cast to object[]. A non-array value
                // throws InvalidCastException, which the general handler reports as a
                // COMException.
                if (!(Data is System.DBNull))
                {
                    _Data = (object[])Data;
                }
                else
                {
                    _Data = new object[1];
                    _Data[0] = "";
                }

                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException oTime)
            {
                // Unlike a communication failure, a timeout here is not retried; the caller gets
                // the fixed inactivity text.
                throw new COMException(oTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_DataRequest, this method and the two after it retry once after a communication
        /// failure but report a timeout without retrying.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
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
            catch (TimeoutException oTime)
            {
                throw new COMException(oTime.GetType().FullName + Message);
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
            catch (TimeoutException oTime)
            {
                throw new COMException(oTime.GetType().FullName + Message);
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
            catch (TimeoutException oTime)
            {
                throw new COMException(oTime.GetType().FullName + Message);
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
                // No reconnect here: communication failures are rethrown with their own message,
                // and timeouts with the inactivity text.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException oTime)
            {
                throw new COMException(oTime.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region IAppServerBridge Members
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call so InicializaServer can replay it, even when this call
                // fails.
                g_data_in = p_data_in;
                object[] pDataOUT;

                // p_data_in must be an object[]. Any other type makes the cast throw, and the
                // general handler rethrows only the message.
                int _ProgramLogin = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

                return _ProgramLogin;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication and timeout failures do not throw. The method returns 0 and passes
                // the exception message back through p_txtError.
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
        #endregion

        #region IAppServerBridge Members
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _parameters;

            // A DBNull input becomes {""}. This conversion runs before the try, so a non-array
            // input throws an InvalidCastException that the handlers below never convert.
            if (pDataIN is System.DBNull)
            {
                _parameters = new object[1];
                _parameters[0] = "";
            }
            else
            {
                _parameters = (object[])pDataIN;
            }
            try
            {
                object[] _pDataOUT;
                int _Generic = com.Generic(_parameters, out _pDataOUT);
                pDataOUT = _pDataOUT;
                return _Generic;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect: communication failures and timeouts both yield the type name
                // followed by the inactivity text.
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
        #endregion

        #region IAppServerBridge Members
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
                // From here through AsignaEmpresa, no method reconnects, and the type name and
                // message are joined with two spaces.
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
        #endregion

        #region IAppServerBridge Members
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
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
        #endregion

        #region IAppServerBridge Members
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _pDataOUT;
                // pArrPrograma must be an object[]. The cast is inside the try, so a wrong type
                // surfaces as a COMException from the general handler.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
                pDataOUT = _pDataOUT;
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
        #endregion

        #region IAppServerBridge Members
        public int GenerarRMT(object pDataIN)
        {
            try
            {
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
        #endregion

        #region IAppServerBridge Members
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // InicializaServer replays only the login, not this call, so a rebuilt channel
                // does not repeat it.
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
        #endregion

        #region IAppServerBridge Members
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] _pDataOUT;
            int _EjecutarSQL;

            try
            {
                _EjecutarSQL = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out  pStError);
                pDataOUT = _pDataOUT;
                return _EjecutarSQL;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Like AS_ApplyUpdates, both communication failures and timeouts cause a reconnect
                // and one retry with the same pDataIN.
                InicializaServer();
                _EjecutarSQL = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out  pStError);
                pDataOUT = _pDataOUT;

                return _EjecutarSQL;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                _EjecutarSQL = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out  pStError);
                pDataOUT = _pDataOUT;

                return _EjecutarSQL;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver arguments and replays the last login
        /// input. ProgramLogin returning 1, or its communication or timeout failure, is treated as
        /// failure and surfaces its error text as a COMException. If Set_Appserver or ProgramLogin
        /// was never called, the stored values are null.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            // ProgramLogin returns 0 on communication or timeout failures rather than throwing, with
            // p_data_out set to 0 instead of the server's array, so that failure is caught here too
            // and no retry runs on the dead channel.
            if (ProgramLogin(g_data_in, out g_data_out, out  g_Txterror) == 1 || g_data_out is int)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServerBridge Members

        public void Set_Appserver(string valueA, string valueB)
        {
            // The values are stored before the channel is built, so a later reconnect reuses them
            // even if the construction below throws.
            g_valueA = valueA;
            g_valueB = valueB;

            // The previous channel is aborted before it is replaced. The session-required contract
            // means server-side state, such as login or the selected company, belongs to the new
            // channel only after a fresh login.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<ServiceReference.IKNmRhocoWCF>(valueA, valueB).Channel;
        }
        #endregion

        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead; any
                // other state gets a normal Close.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((ICommunicationObject)com).Close();
                }

            }
        }

        #endregion
    }
}

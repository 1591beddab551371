/*
 * Exposes a WCF service channel to COM callers. Each public method normalizes or casts the
 * incoming variant values, forwards them to the channel built by Set_Appserver, and turns WCF
 * errors into COMException. Set_Appserver must run first, because every call goes through the
 * channel field it assigns. ProgramLogin saves its input so InicializaServer can later rebuild the
 * channel and replay the login. On a CommunicationException or TimeoutException, some methods
 * reconnect that way and retry once, while others report the inactivity message instead; Dispose
 * aborts a faulted channel and closes any other.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KBiModacBD.ServiceReference;
using Midas;

namespace KBiModacBD
{
	[ComVisible(true)]
	[Guid("B59BBAD0-D70E-4A6D-836F-FA6B360F0834")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("KBiModacBD.KBiModac")]
	public class KBiModac : IKBiModac, IAppServer, IDisposable
	{
        /// <summary>
        /// Proxy channel assigned by Set_Appserver and null until then. A call made before that
        /// throws NullReferenceException inside the try, and the general catch reports it as a
        /// COMException.
        /// </summary>
        private IAppServerContract com;
        /// <summary>
        /// User-facing text appended to the exception type name when a timeout or lost connection
        /// is reported rather than retried.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		/// <summary>
		/// Input of the last ProgramLogin call, replayed by InicializaServer to log in again on a
		/// fresh channel.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// Outputs of the replayed login. Only g_Txterror is read, to build the exception when that
		/// login returns 1.
		/// </summary>
		private object g_data_out;
		private string g_Txterror;
		/// <summary>
		/// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
		/// the channel.
		/// </summary>
		private string g_servidor;
		private string g_puerto;
		/// <summary>
		/// A null reply is turned into DBNull.Value so the COM caller receives a VARIANT null
		/// rather than an empty variant.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (obj == null)
				{
					return DBNull.Value;
				}
				return obj;
			}
			catch (FaultException ex)
			{
				// Service-side faults are passed on with their message only, without the type name
				// prefix.
				throw new COMException(ex.Message);
			}
            catch (CommunicationException)
			{
				// Lost communication: rebuild the channel, log in again and retry once. An
				// exception thrown by the retry leaves this method without further wrapping.
				this.InicializaServer();
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (obj == null)
				{
					return DBNull.Value;
				}
				return obj;
			}
            catch (TimeoutException)
			{
				this.InicializaServer();
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (obj == null)
				{
					return DBNull.Value;
				}
				return obj;
			}
			catch (Exception ex)
			{
				// Any other error is reported as the full type name immediately followed by the
				// message, with no separator.
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// Normalizes COM input before the call, because the contract takes object[]. Null text
			// becomes "" and DBNull becomes "". A non-array value is wrapped, so Params = 5 is
			// sent as {5} and DBNull is sent as {""}.
			if (CommandText == null)
			{
				CommandText = "";
			}
			if (Params is DBNull)
			{
				Params = "";
			}
			object[] paramValues;
			if (Params is object[])
			{
				paramValues = (object[])Params;
			}
			else
			{
				paramValues = new object[1];
				paramValues[0] = Params;
			}
			try
			{
				object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramValues, ref OwnerData);
				// Params is reset to "" after the call, so the array the service returns through
				// the ref argument is never handed back to the caller.
				Params = "";
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException)
			{
				this.InicializaServer();
				object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramValues, ref OwnerData);
				Params = "";
				return result;
			}
            catch (TimeoutException)
			{
				this.InicializaServer();
				object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramValues, ref OwnerData);
				Params = "";
				return result;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] dataValues;
			// Non-DBNull data must already be an object[]. DBNull is sent as a one-element array
			// holding "".
			if (!(Data is DBNull))
			{
				dataValues = (object[])Data;
			}
			else
			{
				dataValues = new object[1];
				dataValues[0] = "";
			}
			try
			{
				return this.com.AS_DataRequest(ProviderName, dataValues);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				return this.com.AS_DataRequest(ProviderName, dataValues);
			}
            catch (TimeoutException ex)
			{
				// Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried and is
				// reported with the inactivity message.
				throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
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
				return this.com.AS_GetProviderNames();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException)
			{
				// Only a communication failure triggers the reconnect-and-retry path; a timeout
				// falls to the next catch.
				this.InicializaServer();
				return this.com.AS_GetProviderNames();
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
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
				return this.com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException)
			{
				this.InicializaServer();
				return this.com.AS_GetParams(ProviderName, ref OwnerData);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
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
				return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException)
			{
				this.InicializaServer();
				return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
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
				// No failure is retried here. A communication error is reported with its own
				// message instead of the inactivity text.
				this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Saved before the call, even if the login then fails, so InicializaServer always
				// replays the most recent login input.
				this.g_data_in = p_data_in;
				object[] dataOut;
				// p_data_in must be an object[]; any other value makes the cast throw, and the
				// general catch reports that.
				int result = this.com.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
				p_data_out = dataOut;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// Communication and timeout failures are not thrown. The caller gets 0 as the
				// result, the integer 0 as data output and the exception message as error text.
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
			object[] dataIn;
			// A DBNull input is sent as {""}; any other value must be an object[].
			if (pDataIN is DBNull)
			{
				dataIn = new object[1];
				dataIn[0] = "";
			}
			else
			{
				dataIn = (object[])pDataIN;
			}
			try
			{
				object[] dataOut;
				int result = this.com.Generic(dataIn, out dataOut);
				pDataOUT = dataOut;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// Lost communication is not retried here and is reported as inactivity, the same
				// way as a timeout.
				throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + this.MensajeInactividad);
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
				return this.com.BuscarFechaServidor();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException ex)
			{
				// From here on, the type name and the text are separated by two spaces.
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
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
				this.com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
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
				object[] dataOut;
				// The service's array output is passed back to the COM caller as a single object.
				this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
				pDataOUT = dataOut;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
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
				// pDataIN must be an object[]; a failed cast is reported through the general
				// catch.
				return this.com.GenerarRMT((object[])pDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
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
				// Same object[] requirement as GenerarRMT; no failure is retried.
				this.com.AsignaEmpresa((object[])pDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
			}
            catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + this.MensajeInactividad);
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
				int result = this.com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
				pDataOUT = dataOut;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException)
			{
				// Retries once after reconnecting, as AS_GetRecords does. The retry writes the
				// outputs again, so the caller only sees the second attempt's values.
				this.InicializaServer();
				object[] retryOut;
				int result = this.com.EjecutarSQL((object[])pDataIN, out retryOut, out pStError);
				pDataOUT = retryOut;
				return result;
			}
            catch (TimeoutException)
			{
				this.InicializaServer();
				object[] retryOut;
				int result = this.com.EjecutarSQL((object[])pDataIN, out retryOut, out pStError);
				pDataOUT = retryOut;
				return result;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		/// <summary>
		/// Rebuilds the channel from the saved host and port, then replays the saved login. Only a
		/// result of 1 is treated as failure and thrown with the login's error text. Any other
		/// value lets the caller's retry proceed, including the 0 that ProgramLogin returns on lost
		/// communication.
		/// </summary>
		private void InicializaServer()
		{
			this.Set_Appserver(this.g_servidor, this.g_puerto);
			if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
			{
				throw new COMException(this.g_Txterror);
			}
		}

		/// <summary>
		/// Saves host and port for InicializaServer, then replaces the channel field with a new
		/// proxy from ServiceWrapper.
		/// </summary>
		public void Set_Appserver(string servidor, string puerto)
		{
			this.g_servidor = servidor;
			this.g_puerto = puerto;
			this.com = new ServiceWrapper<IAppServerContract>(servidor, puerto).Channel;
		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}

		public void Dispose()
		{
			if (this.com != null)
			{
                // A faulted WCF channel is aborted, because Close on it would throw. A channel in
                // any other state is closed gracefully.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
				{
                    ((IClientChannel)this.com).Abort();
				}
				else
				{
                    ((IClientChannel)this.com).Close();
				}
			}
		}
	}
}

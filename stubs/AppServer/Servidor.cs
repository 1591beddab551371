// Stand-in for the Kactus application server, a host program not rebuilt here: serves IAppServerContract over net.tcp from one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiModacBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class Servidor : IAppServerContract
	{
		private static SqliteConnection db = Servidor.CrearBase();
		private string usuario;
		private string empresa;

		public static void Main(string[] args)
		{
			ServiceHost host = Servidor.Iniciar(args.Length > 0 ? args[0] : "8523");
			Console.WriteLine(host.Description.Endpoints[0].Address);
			Thread.Sleep(Timeout.Infinite);
		}

		public static ServiceHost Iniciar(string puerto)
		{
			ServiceHost host = new ServiceHost(typeof(Servidor));
			host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + puerto + "/KBiModacWCF");
			host.Open();
			return host;
		}

		private static SqliteConnection CrearBase()
		{
			SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
			conexion.Open();
			new SqliteCommand("create table PROGRAMAS (CODIGO, PATH); create table SALIDAS (PROGRAMA, USUARIO, FECHA); create table RMT (DATOS)", conexion).ExecuteNonQuery();
			return conexion;
		}

		private static SqliteCommand Comando(string sql, object[] valores)
		{
			SqliteCommand comando = new SqliteCommand(sql, Servidor.db);
			for (int i = 0; i < valores.Length; i++)
			{
				comando.Parameters.AddWithValue("@p" + i, valores[i]);
			}
			return comando;
		}

		private static int Ejecutar(string sql, params object[] valores)
		{
			lock (Servidor.db)
			{
				return Servidor.Comando(sql, valores).ExecuteNonQuery();
			}
		}

		private static DataTable Consultar(string tabla, string sql, params object[] valores)
		{
			DataTable resultado = new DataTable(tabla);
			lock (Servidor.db)
			{
				using (SqliteDataReader lector = Servidor.Comando(sql, valores).ExecuteReader())
				{
					resultado.Load(lector);
				}
			}
			return resultado;
		}

		private static string Paquete(DataTable tabla)
		{
			StringWriter texto = new StringWriter();
			tabla.WriteXml(texto);
			return texto.ToString();
		}

		private static string Columnas(DataTable tabla)
		{
			return string.Join(",", tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			DataSet delta = new DataSet();
			delta.ReadXml(new StringReader((string)Delta));
			List<string> errores = new List<string>();
			foreach (DataTable tabla in delta.Tables)
			{
				string sql = "insert into " + ProviderName + " (" + Servidor.Columnas(tabla) + ") values (@p" + string.Join(",@p", Enumerable.Range(0, tabla.Columns.Count)) + ")";
				foreach (DataRow fila in tabla.Rows)
				{
					try
					{
						Servidor.Ejecutar(sql, fila.ItemArray);
					}
					catch (SqliteException ex)
					{
						errores.Add(ex.Message);
					}
				}
			}
			ErrorCount = errores.Count;
			return errores.Count == 0 ? null : string.Join("\n", errores);
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			DataTable tabla = Servidor.Consultar(ProviderName, string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params);
			while (Count >= 0 && tabla.Rows.Count > Count)
			{
				tabla.Rows.RemoveAt(Count);
			}
			RecsOut = tabla.Rows.Count;
			return Servidor.Paquete(tabla);
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			string condicion = Convert.ToString(Data[0]);
			return Convert.ToInt32(Servidor.Consultar(ProviderName, "select count(*) from " + ProviderName + (condicion == "" ? "" : " where " + condicion)).Rows[0][0]);
		}

		public object AS_GetProviderNames()
		{
			DataTable tablas = Servidor.Consultar("", "select name from sqlite_master where type = 'table' order by name");
			return string.Join(",", tablas.Rows.Cast<DataRow>().Select(f => f[0]));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return Servidor.Columnas(Servidor.Consultar(ProviderName, "select * from " + ProviderName + " where 0"));
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			string columna = Servidor.Consultar(ProviderName, "select * from " + ProviderName + " where 0").Columns[0].ColumnName;
			return Servidor.Paquete(Servidor.Consultar(ProviderName, "select * from " + ProviderName + " where " + columna + " = @p0", Row));
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Servidor.Ejecutar(CommandText, Params as object[] ?? new object[] { Params });
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pDataOUT = null;
			pStError = "";
			if (pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
			{
				pStError = "Usuario o clave vacíos";
				return 1;
			}
			this.usuario = Convert.ToString(pDataIN[0]);
			pDataOUT = new object[] { this.usuario, OperationContext.Current.SessionId };
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			pDataOUT = new object[] { this.usuario, this.empresa }.Concat(pDataIN).ToArray();
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Servidor.Ejecutar("insert into SALIDAS values (@p0, @p1, @p2)", pStCodProg, this.usuario, DateTime.Now);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			pDataOUT = new object[pArrPrograma.Length];
			for (int i = 0; i < pArrPrograma.Length; i++)
			{
				DataTable tabla = Servidor.Consultar("PROGRAMAS", "select PATH from PROGRAMAS where CODIGO = @p0", pArrPrograma[i]);
				pDataOUT[i] = tabla.Rows.Count == 0 ? "" : tabla.Rows[0][0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
			}
		}

		public int GenerarRMT(object[] pDataIN)
		{
			lock (Servidor.db)
			{
				Servidor.Ejecutar("insert into RMT values (@p0)", string.Join("\t", pDataIN));
				return Convert.ToInt32(Servidor.Consultar("RMT", "select count(*) from RMT").Rows[0][0]);
			}
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			this.empresa = Convert.ToString(pDataIN[0]);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pDataOUT = null;
			pStError = "";
			try
			{
				lock (Servidor.db)
				{
					using (SqliteDataReader lector = Servidor.Comando((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ExecuteReader())
					{
						List<object> filas = new List<object>();
						while (lector.Read())
						{
							object[] valores = new object[lector.FieldCount];
							lector.GetValues(valores);
							filas.Add(string.Join("\t", valores));
						}
						pDataOUT = lector.FieldCount > 0 ? filas.ToArray() : new object[] { lector.RecordsAffected };
					}
				}
				return 0;
			}
			catch (SqliteException ex)
			{
				pStError = ex.Message;
				return 1;
			}
		}
	}
}

/*
 * Starts the in-process Servidor on a free local port and checks the KBiModac behaviour it expects
 * through both IKBiModac and IAppServer. xUnit builds a new instance per test, so each test gets
 * its own host, port and login as "ana". Servidor keeps one static in-memory database for the
 * whole process, so tables from one test stay visible to the others, which is why each test uses
 * its own table name. Reiniciar replaces the host to drop the server-side session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Midas;
using Xunit;

namespace KBiModacBD.Tests
{
	public class KBiModacTests : IDisposable
	{
		private KBiModac objeto = new KBiModac();
		private IKBiModac modac;
		private IAppServer midas;
		private ServiceHost host;
		private string puerto;
		private object owner;

		public KBiModacTests()
		{
			// Port 0 lets the OS pick a free port; the listener is stopped only to free that
			// number for the service host.
			TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			this.puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
			libre.Stop();
			this.host = Servidor.Iniciar(this.puerto);
			this.modac = this.objeto;
			this.midas = this.objeto;
			this.Conectar("clave");
		}

		public void Dispose()
		{
			// Abort ends the host at once, without waiting for open sessions to close.
			this.host.Abort();
		}

		private void Conectar(string clave)
		{
			object salida;
			string error;
			this.modac.Set_Appserver("localhost", this.puerto);
			this.modac.ProgramLogin(new object[] { "ana", clave }, out salida, out error);
		}

		private void Reiniciar()
		{
			// Reopening on the same port drops the session, since the Servidor keeps one instance
			// per session, while the static database and its tables survive.
			this.host.Close();
			this.host = Servidor.Iniciar(this.puerto);
		}

		private object[] Sql(params object[] entrada)
		{
			object salida;
			string error;
			// Every helper call requires result 0, so a failed statement fails the test here. Rows
			// return as tab-joined strings, e.g. "2\tLuis".
			Assert.Equal(0, this.modac.EjecutarSQL(entrada, out salida, out error));
			return (object[])salida;
		}

		private void Tabla(string nombre)
		{
			this.Sql("create table " + nombre + " (ID integer, NOMBRE text)");
			this.Sql("insert into " + nombre + " values (1, 'Ana'), (2, 'Luis')");
		}

		[Fact]
		public void ProgramLoginDevuelveLaSesionOElError()
		{
			object salida;
			string error;
			Assert.Equal(0, this.modac.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
			Assert.Equal("ana", ((object[])salida)[0]);
			Assert.NotEmpty((string)((object[])salida)[1]);
			Assert.Equal(1, this.modac.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
			Assert.Equal("Usuario o clave vacíos", error);
			// With the host gone, the test expects the failure in the out values, not as an
			// exception: result 0, salida 0, a non-empty error.
			this.host.Abort();
			Assert.Equal(0, this.modac.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
			Assert.Equal(0, salida);
			Assert.NotEmpty(error);
		}

		[Fact]
		public void BuscarFechaServidorDaLaHoraDelServidor()
		{
			Assert.InRange(this.modac.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void GenericEnviaDBNullComoTextoVacio()
		{
			object salida;
			// DBNull is expected to reach the server as one empty string, giving a count of 1;
			// empresa is null because this session never called AsignaEmpresa.
			Assert.Equal(1, this.modac.Generic(DBNull.Value, out salida));
			Assert.Equal(new object[] { "ana", null, "" }, (object[])salida);
		}

		[Fact]
		public void AsignaEmpresaQuedaEnLaSesion()
		{
			object salida;
			this.modac.AsignaEmpresa(new object[] { "EMP01" });
			Assert.Equal(2, this.modac.Generic(new object[] { "x", 7 }, out salida));
			Assert.Equal(new object[] { "ana", "EMP01", "x", 7 }, (object[])salida);
		}

		[Fact]
		public void EjecutarSQLDevuelveFilasOElError()
		{
			object salida;
			string error;
			this.Tabla("T_SQL");
			// A statement with no result columns yields its affected-row count, { 1 }.
			Assert.Equal(new object[] { 1 }, this.Sql("insert into T_SQL values (@p0, @p1)", 3, "Eva"));
			Assert.Equal(new object[] { "2\tLuis", "3\tEva" }, this.Sql("select * from T_SQL where ID > @p0", 1));
			Assert.Equal(1, this.modac.EjecutarSQL(new object[] { "select * from T_NINGUNA" }, out salida, out error));
			Assert.Contains("no such table", error);
		}

		[Fact]
		public void AS_GetProviderNamesListaLasTablas()
		{
			this.Tabla("T_NOMBRES");
			Assert.Contains("T_NOMBRES", ((string)this.midas.AS_GetProviderNames()).Split(','));
		}

		[Fact]
		public void AS_GetRecordsDevuelveLasFilasPedidas()
		{
			int cuenta;
			object parametros = DBNull.Value;
			this.Tabla("T_REGISTROS");
			// Count 1 keeps only the first row, and the DBNull parameter is expected back as "".
			string paquete = (string)this.midas.AS_GetRecords("T_REGISTROS", 1, out cuenta, 0, null, ref parametros, ref this.owner);
			Assert.Equal(1, cuenta);
			Assert.Contains("Ana", paquete);
			Assert.DoesNotContain("Luis", paquete);
			Assert.Equal("", parametros);
			parametros = new object[] { 1 };
			paquete = (string)this.midas.AS_GetRecords("T_REGISTROS", -1, out cuenta, 0, "select * from T_REGISTROS where ID > @p0", ref parametros, ref this.owner);
			Assert.Equal(1, cuenta);
			Assert.Contains("Luis", paquete);
		}

		[Fact]
		public void AS_ApplyUpdatesInsertaElDeltaOCuentaLosErrores()
		{
			int errores;
			this.Tabla("T_DELTA");
			// The server returns null on success, and the test expects it to arrive as
			// DBNull.Value.
			Assert.Equal(DBNull.Value, this.midas.AS_ApplyUpdates("T_DELTA", "<D><T_DELTA><ID>3</ID><NOMBRE>Eva</NOMBRE></T_DELTA></D>", 0, out errores, ref this.owner));
			Assert.Equal(0, errores);
			Assert.Equal(new object[] { "3\tEva" }, this.Sql("select * from T_DELTA where ID = 3"));
			// OTRA is not a column of T_DELTA, so the insert fails, the SQLite message names it
			// and one error is counted.
			Assert.Contains("OTRA", (string)this.midas.AS_ApplyUpdates("T_DELTA", "<D><T_DELTA><OTRA>1</OTRA></T_DELTA></D>", 0, out errores, ref this.owner));
			Assert.Equal(1, errores);
		}

		[Fact]
		public void AS_GetParamsDaLasColumnas()
		{
			this.Tabla("T_PARAMS");
			Assert.Equal("ID,NOMBRE", this.midas.AS_GetParams("T_PARAMS", ref this.owner));
		}

		[Fact]
		public void AS_RowRequestDaLaFilaPedida()
		{
			this.Tabla("T_FILA");
			// The server matches Row against the first column, ID, so 2 selects Luis.
			string paquete = (string)this.midas.AS_RowRequest("T_FILA", 2, 0, ref this.owner);
			Assert.Contains("Luis", paquete);
			Assert.DoesNotContain("Ana", paquete);
		}

		[Fact]
		public void AS_DataRequestCuentaLasFilasDeLaCondicion()
		{
			this.Tabla("T_CONDICION");
			Assert.Equal(1, this.midas.AS_DataRequest("T_CONDICION", new object[] { "ID > 1" }));
			// DBNull as Data is expected to become an empty condition, so all 2 rows are counted.
			Assert.Equal(2, this.midas.AS_DataRequest("T_CONDICION", DBNull.Value));
		}

		[Fact]
		public void AS_ExecuteEjecutaElComando()
		{
			object parametros = 1;
			this.Tabla("T_EJECUTAR");
			this.midas.AS_Execute("T_EJECUTAR", "delete from T_EJECUTAR where ID = @p0", ref parametros, ref this.owner);
			Assert.Equal(new object[] { "2\tLuis" }, this.Sql("select * from T_EJECUTAR"));
		}

		[Fact]
		public void BuscarPathProgramaArregloDaLasRutas()
		{
			object salida;
			this.Sql("insert into PROGRAMAS values (@p0, @p1)", "P_PATH", "/kactus/p");
			this.modac.BuscarPathProgramaArreglo(new object[] { "P_PATH", "P_NINGUNO" }, "-x", "U", "ana", out salida);
			Assert.Equal(new object[] { "/kactus/p -x", "" }, (object[])salida);
		}

		[Fact]
		public void ActualizarSalidasRegistraLaSalida()
		{
			this.modac.ActualizarSalidas("P_SALIDA");
			Assert.Equal(new object[] { "ana" }, this.Sql("select USUARIO from SALIDAS where PROGRAMA = 'P_SALIDA'"));
		}

		[Fact]
		public void GenerarRMTAgregaUnaFila()
		{
			// RMT is shared by every test in the process, so the returned total is checked against
			// the live count, not a fixed number. The values are stored tab-joined as "RMT\t5".
			int filas = this.modac.GenerarRMT(new object[] { "RMT", 5 });
			Assert.Equal(new object[] { filas.ToString() }, this.Sql("select count(*) from RMT"));
			Assert.Equal(new object[] { "1" }, this.Sql("select count(*) from RMT where DATOS = @p0", "RMT\t5"));
		}

		[Fact]
		public void LaSesionPerdidaSeReconstruyeConElLoginGuardado()
		{
			object salida;
			string error;
			this.Tabla("T_SESION");
			this.Reiniciar();
			// The table survives because the database is static; the call is expected to succeed
			// on a rebuilt session that still carries the user "ana".
			Assert.Equal(new object[] { "2" }, this.Sql("select count(*) from T_SESION"));
			this.modac.Generic(DBNull.Value, out salida);
			Assert.Equal("ana", ((object[])salida)[0]);
			this.Reiniciar();
			Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => this.modac.BuscarFechaServidor()).Message);
			// A login with an empty password is refused, and after the restart the test expects
			// that server message raised as a COMException.
			this.Conectar("");
			this.Reiniciar();
			Assert.Equal("Usuario o clave vacíos", Assert.Throws<COMException>(() => this.modac.EjecutarSQL(new object[] { "select 1" }, out salida, out error)).Message);
		}

		[Fact]
		public void LosErroresLleganComoCOMException()
		{
			object salida;
			string error;
			Assert.EndsWith("no such table: T_NINGUNA", Assert.Throws<COMException>(() => this.midas.AS_GetParams("T_NINGUNA", ref this.owner)).Message);
			// A string where an array is expected should fail with the exception's type name
			// leading the message.
			Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => this.modac.EjecutarSQL("select 1", out salida, out error)).Message);
		}

		[Fact]
		public void DisposeCierraElCanal()
		{
			this.objeto.Dispose();
			// After Dispose, calls are expected to fail with a COMException naming
			// ObjectDisposedException.
			Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => this.modac.BuscarFechaServidor()).Message);
		}
	}
}

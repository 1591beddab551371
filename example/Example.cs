/*
 * Console walk-through that drives one KBiModac object through both IKBiModac and the Midas
 * IAppServer interface: connect, log in, pick a company, then run SQL, provider and program-path
 * calls, printing each result. Arguments are read by position: server, port, user, password. Login
 * and AsignaEmpresa come first so later calls run in that session, and the rows inserted early are
 * what later calls read back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using KBiModacBD;
using Midas;

namespace Example
{
	public class Example
	{
		public static void Main(string[] args)
		{
			object objeto = new KBiModac();
			// Both casts target the same instance, so modac and midas share one connection and
			// login.
			IKBiModac modac = (IKBiModac)objeto;
			IAppServer midas = (IAppServer)objeto;
			object salida;
			string error;
			object owner = null;
			int cuenta;
			try
			{
				modac.Set_Appserver(args[0], args[1]);
				Console.WriteLine("Set_Appserver: " + args[0] + ":" + args[1]);
				int resultado = modac.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
				Console.WriteLine("ProgramLogin: " + resultado + " " + Example.Texto(salida) + " " + error);
				// A result of 1 marks a refused login, with the reason in error.
				if (resultado == 1)
				{
					return;
				}
				modac.AsignaEmpresa(new object[] { "EMP01" });
				Console.WriteLine("AsignaEmpresa: EMP01");
				Example.Sql(modac, "create table if not exists EMPLEADOS (ID integer, NOMBRE text)");
				Example.Sql(modac, "insert into EMPLEADOS values (@p0, @p1), (@p2, @p3)", 1, "Ana", 2, "Luis");
				// Seeds the path that BuscarPathProgramaArreglo looks up below; against the
				// Servidor shown, NOMINA yields "/kactus/nomina -e EMP01" and OTRO an empty
				// string.
				Example.Sql(modac, "insert into PROGRAMAS values (@p0, @p1)", "NOMINA", "/kactus/nomina");
				Console.WriteLine("AS_GetProviderNames: " + midas.AS_GetProviderNames());
				object parametros = DBNull.Value;
				// The Servidor shown trims rows only when Count >= 0, so -1 returns every row.
				object paquete = midas.AS_GetRecords("EMPLEADOS", -1, out cuenta, 0, "", ref parametros, ref owner);
				Console.WriteLine("AS_GetRecords: " + cuenta + " " + Example.Texto(paquete) + " " + Example.Texto(parametros));
				object errores = midas.AS_ApplyUpdates("EMPLEADOS", "<DocumentElement><EMPLEADOS><ID>3</ID><NOMBRE>Eva</NOMBRE></EMPLEADOS></DocumentElement>", 0, out cuenta, ref owner);
				Console.WriteLine("AS_ApplyUpdates: " + cuenta + " " + (errores is DBNull ? "DBNull" : errores));
				Console.WriteLine("AS_GetParams: " + midas.AS_GetParams("EMPLEADOS", ref owner));
				Console.WriteLine("AS_RowRequest: " + Example.Texto(midas.AS_RowRequest("EMPLEADOS", 3, 0, ref owner)));
				Console.WriteLine("AS_DataRequest: " + midas.AS_DataRequest("EMPLEADOS", new object[] { "ID > 1" }));
				// A single value, not an array; the Servidor shown binds it as @p0, so row ID 1 is
				// deleted.
				parametros = 1;
				midas.AS_Execute("EMPLEADOS", "delete from EMPLEADOS where ID = @p0", ref parametros, ref owner);
				Console.WriteLine("AS_Execute: " + parametros);
				resultado = modac.Generic(new object[] { "consulta", 7 }, out salida);
				Console.WriteLine("Generic: " + resultado + " " + Example.Texto(salida));
				Console.WriteLine("BuscarFechaServidor: " + modac.BuscarFechaServidor());
				modac.BuscarPathProgramaArreglo(new object[] { "NOMINA", "OTRO" }, "-e EMP01", "U", args[2], out salida);
				Console.WriteLine("BuscarPathProgramaArreglo: " + Example.Texto(salida));
				modac.ActualizarSalidas("NOMINA");
				Console.WriteLine("ActualizarSalidas: NOMINA");
				Console.WriteLine("GenerarRMT: " + modac.GenerarRMT(new object[] { "NOMINA", args[2] }));
				((IDisposable)objeto).Dispose();
				Console.WriteLine("Dispose");
			}
			catch (COMException ex)
			{
				Console.WriteLine("COMException: " + ex.Message);
			}
		}

		private static void Sql(IKBiModac modac, string sql, params object[] valores)
		{
			object salida;
			string error;
			object[] entrada = new object[valores.Length + 1];
			entrada[0] = sql;
			valores.CopyTo(entrada, 1);
			int resultado = modac.EjecutarSQL(entrada, out salida, out error);
			Console.WriteLine("EjecutarSQL: " + resultado + " " + Example.Texto(salida) + " " + error);
		}

		private static string Texto(object valores)
		{
			// Arrays print as [a, b]; other values lose each newline and its surrounding
			// whitespace, so a multi-line XML packet prints on one line.
			return valores is object[] ? "[" + string.Join(", ", (object[])valores) + "]" : Regex.Replace(Convert.ToString(valores), "\\s*\n\\s*", "");
		}
	}
}

/*
 * Declares the COM-visible contract, under a fixed interface GUID, for login, generic calls,
 * server date lookup, program path lookup, RMT generation, company assignment and SQL execution.
 * Parameters are loosely typed objects so COM callers can pass variant arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KBiModacBD
{
    [ComVisible(true)]
    [Guid("02A78FAE-092A-41DD-83DA-7C06F0810861")]
    public interface IKBiModac
    {
        void Set_Appserver(string servidor, string puerto);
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

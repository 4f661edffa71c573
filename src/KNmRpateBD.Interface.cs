/*
 * Declares the COM-visible interface, with its own Guid, that KNmRpate implements. It covers
 * Set_Appserver, ProgramLogin and the other service calls but none of the AS_ methods. Data
 * parameters are typed as object, which COM marshals as VARIANT.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRpateBD
{
    [Guid("4629FCF7-3B58-4D34-AD35-505AF5AC9C68")]
    [ComVisible(true)]
    public interface IKNmRpate
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int GenerarReporte(object pDataIn, out object pDataOut, out string pStError);
    }
}

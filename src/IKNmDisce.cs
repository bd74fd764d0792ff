/*
 * Declares the COM-visible contract that KNmDisce implements for COM callers: endpoint setup,
 * login, and server operations. Array inputs and outputs are typed as object so callers can pass
 * variants, which the implementation casts to object[].
 */
using System;
using System.Runtime.InteropServices;

namespace KNmDisceBD
{
    [ComVisible(true)]
    [Guid("A2C79CC6-BAC8-4EA0-ACEC-F9BA10501464")]
    public interface IKNmDisce
    {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}

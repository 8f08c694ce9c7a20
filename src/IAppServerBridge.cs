/*
 * Declares the COM-visible operations the bridge implements. Set_Appserver creates the service
 * channel and must precede the others. Object parameters are expected to carry object arrays, with
 * DBNull accepted where the implementation converts it.
 */
using System;
using System.Runtime.InteropServices;

namespace Kactus.Bridge
{
    [GuidAttribute("AD7FC88B-4386-4061-9B45-B3372D68ACD6")]
    [ComVisible(true)]
    public interface IAppServerBridge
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
    }
}

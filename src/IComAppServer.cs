/*
 * Declares the COM interface, with a fixed Guid, for the calls beyond the provider methods:
 * setting the endpoint, logging in, and the generic, SQL, report and progress calls. It has no
 * InterfaceType attribute, so COM sees it as dual. Object parameters arrive as variants that the
 * implementation casts to arrays.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace ComBridge
{
    [ComVisible(true)]
    [Guid("ADB291C1-BBEC-4EEF-A47D-718C28ABC2BA")]
    public interface IComAppServer
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int GenerarReporte(object pDataIn, out object pDataOut, out string pStError);

        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}

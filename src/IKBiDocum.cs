/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KBiDocum implements.
 * Set_Appserver chooses the service endpoint, ProgramLogin logs in, and the remaining methods pass
 * object arrays and strings through to the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KBiDocumBD
{
    [ComVisible(true), Guid("81E3AC90-6252-4B94-B229-7996F381409A")]
    public interface IKBiDocum 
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
    }

    
}

/*
 * Declares the COM-visible contract that KNmNivel implements: login, generic data exchange, server
 * date, program path lookup and SQL execution. Arrays travel as object so they marshal as
 * variants, and Set_Appserver selects the service endpoint.
 */
using System;
using System.Runtime.InteropServices;


namespace KNmNivelBD
{
    [ComVisible(true)]
    [Guid("C83FC418-6741-4539-85A5-F8077AE6797B")]
    public interface IKNmNivel
    {
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        void Set_Appserver(string pStServidor, string pStPuerto);


    }
}

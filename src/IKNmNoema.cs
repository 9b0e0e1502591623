/*
 * Declares the COM-visible interface, under a fixed GUID, through which COM clients reach the
 * service calls that KNmNoema implements. Payloads are typed as object, so arrays arrive as
 * variants, and Set_Appserver must run before any other member.
 */
using System.Runtime.InteropServices;

namespace KNmNoemaBD
{
    [ComVisible(true), Guid("62BA23E9-A3CD-445F-A3CB-37FAC4A4946F")]
    public interface IKNmNoema 
    {
        void Set_Appserver(string valueA, string valueB);

        //Metodos IKNmNoema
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

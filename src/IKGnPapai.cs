using System;
using System.Runtime.InteropServices;

namespace KGnPapaiBD
{
    /// <summary>
    ///Interface IKGnPapai
    /// </summary>
    [ComVisible(true), Guid("F8033101-BFB9-4F0D-9C59-4C23EAB319EF")]
    public interface IKGnPapai
    {
        /// <summary>
        /// Set_Appserver
        /// </summary>
        /// <param name="dominio"></param>
        /// <param name="puerto"></param>
        void Set_Appserver(string dominio, string puerto);
        /// <summary>
        /// ProgramLogin
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// Generic
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        int Generic(object pDataIN, out object pDataOUT);
        /// <summary>
        /// BuscarFechaServidor
        /// </summary>
        /// <returns></returns>
        DateTime BuscarFechaServidor();
        /// <summary>
        /// ActualizarSalidas
        /// </summary>
        /// <param name="pStCodProg"></param>
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// BuscarPathProgramaArreglo
        /// </summary>
        /// <param name="pArrPrograma"></param>
        /// <param name="pStParams"></param>
        /// <param name="pStTipUsua"></param>
        /// <param name="pStCodUsua"></param>
        /// <param name="pDataOUT"></param>
        void BuscarPathProgramaArreglo(object pArrPrograma,
            string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        /// <summary>
        /// GenerarRMT
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <returns></returns>
        int GenerarRMT(object pDataIN);
        /// <summary>
        /// AsignaEmpresa
        /// </summary>
        /// <param name="pDataIN"></param>
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// EjecutarSQL
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}

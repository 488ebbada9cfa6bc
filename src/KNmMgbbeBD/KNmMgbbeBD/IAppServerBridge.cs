/*
 * Declares the COM-visible contract for the bridge's own calls: connection setup, login and the
 * application-specific operations. The parameters are loosely typed Object values that the
 * implementing class casts before forwarding.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmMgbbeBD
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable interface identity; changing it breaks callers
    /// registered against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("D8E77373-3620-49DA-B939-17AF1654B0DA")]
    public interface IAppServerBridge
    {
        /// <summary>
        /// Builds the connection that every other member uses, so it has to be called first.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        Int32 Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out object pDataOUT, out String pStError);
        int EnviaLista(Object pDataIn, out object pDataOut, out String pStError);
    }
}

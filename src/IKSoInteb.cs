/*
 * Declares the COM-visible interface, with a fixed GUID, that COM clients use to pick a server and
 * port, log in and call remote operations through untyped object values, out parameters and
 * integer results.
 */
using System;
using System.Runtime.InteropServices;


namespace KSoIntebBD
{
    [ComVisible(true)]
    [Guid("C3EA23C4-D162-4843-B2B8-62EFBD422CD5")]
    public interface IKSoInteb
    {
        /// <summary>
        /// The implementing class needs this call before any other, since it is what builds the
        /// channel.
        /// </summary>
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

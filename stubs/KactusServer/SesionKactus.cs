// Stand-in for the Kactus app server: one client session of IKNmMgbbeWCF, answering
// in memory from what each call brings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmMgbbeBD.ServiceReference;

namespace KactusServer
{
    /// <summary>
    /// The data that all sessions share, guarded by locking this object.
    /// </summary>
    public class DatosKactus
    {
        public Dictionary<string, string> Usuarios;
        public Dictionary<(string Empresa, string Proveedor), List<object>> Filas = new Dictionary<(string, string), List<object>>();
        public Dictionary<(string Empresa, string Proveedor), object> Parametros = new Dictionary<(string, string), object>();
    }

    public class SesionKactus : IKNmMgbbeWCF
    {
        private readonly DatosKactus datos;
        private string usuario;
        private string empresa = "";

        public SesionKactus(DatosKactus datos)
        {
            this.datos = datos;
        }

        private void Verificar()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private List<object> Filas(string ProviderName)
        {
            List<object> filas;
            if (!datos.Filas.TryGetValue((empresa, ProviderName), out filas))
            {
                filas = new List<object>();
                datos.Filas[(empresa, ProviderName)] = filas;
            }
            return filas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (datos.Usuarios.TryGetValue((string)pDataIN[0], out clave) && clave == (string)pDataIN[1])
            {
                usuario = (string)pDataIN[0];
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            empresa = (string)pDataIN[0];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verificar();
            lock (datos)
            {
                Filas(ProviderName).Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verificar();
            object[] filas;
            lock (datos)
            {
                List<object> todas = Filas(ProviderName);
                filas = todas.Take(Count == -1 ? todas.Count : Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            // the contract gives this operation no known types, so the names travel as one string
            lock (datos)
            {
                return string.Join(",", datos.Filas.Where(f => f.Key.Empresa == empresa && f.Value.Count > 0).Select(f => f.Key.Proveedor));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            lock (datos)
            {
                datos.Parametros[(empresa, ProviderName)] = Params;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar();
            object parametros;
            lock (datos)
            {
                datos.Parametros.TryGetValue((empresa, ProviderName), out parametros);
            }
            return parametros;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar();
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pDataIN;
            return 0;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            return pDataIN.Length;
        }

        public int EnviaLista(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Verificar();
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            if (string.IsNullOrWhiteSpace(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            Console.WriteLine(usuario + " " + pStCodProg);
        }
    }
}

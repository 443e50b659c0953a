// Stand-in for the application server: the operations of IKSoIntebWCF on a SQLite store, where a
// provider is a table. Each session has its own instance, which remembers the user that logged in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KSoIntebBD.ServiceReference;

namespace KSoIntebServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KSoIntebServicio : IKSoIntebWCF
    {
        static string cadena;
        string usuario;

        /// <summary>
        /// Runs kactus.sql, shipped beside the exe, on the database file.
        /// </summary>
        public static void Iniciar(string baseDatos)
        {
            cadena = "Data Source=" + baseDatos;
            using (var conexion = new SqliteConnection(cadena))
            using (var comando = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kactus.sql")), conexion))
            {
                conexion.Open();
                comando.ExecuteNonQuery();
            }
        }

        void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha iniciado sesión en el servidor");
            }
        }

        /// <summary>
        /// Runs sql with valores bound in order; returns the number of rows read, or of rows changed
        /// when the statement reads none.
        /// </summary>
        int Correr(string sql, IEnumerable<object> valores, out object[] filas, bool enSesion = true)
        {
            if (enSesion)
            {
                Sesion();
            }
            using (var conexion = new SqliteConnection(cadena))
            using (var comando = new SqliteCommand(sql, conexion))
            {
                conexion.Open();
                foreach (var valor in valores)
                {
                    comando.Parameters.Add(new SqliteParameter { Value = valor ?? DBNull.Value });
                }
                using (var lector = comando.ExecuteReader())
                {
                    var lista = new List<object>();
                    while (lector.Read())
                    {
                        var fila = new object[lector.FieldCount];
                        for (int i = 0; i < fila.Length; i++)
                        {
                            fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                        }
                        lista.Add(fila);
                    }
                    filas = lista.ToArray();
                    return lector.FieldCount > 0 ? filas.Length : lector.RecordsAffected;
                }
            }
        }

        object[] Filas(string sql, params object[] valores)
        {
            object[] filas;
            Correr(sql, valores, out filas);
            return filas;
        }

        static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Filas("INSERT OR REPLACE INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(", ", fila.Select(v => "?")) + ")", fila);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var filas = string.IsNullOrEmpty(CommandText) ? Filas("SELECT * FROM " + Tabla(ProviderName)) : Filas(CommandText, Params);
            if (Count >= 0)
            {
                filas = filas.Take(Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            var columna = Tabla((string)Columnas(ProviderName)[0]);
            return Filas("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + columna + " IN (" + string.Join(", ", Data.Select(v => "?")) + ")", Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Filas("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(f => ((object[])f)[0]));
        }

        object[] Columnas(string ProviderName)
        {
            return Filas("PRAGMA table_info(" + Tabla(ProviderName) + ")").Select(f => ((object[])f)[1]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var columna = Tabla((string)Columnas(ProviderName)[0]);
            return Filas("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + columna + " = ?", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] filas;
            OwnerData = Correr(CommandText, Params as object[] ?? new[] { Params }, out filas);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] filas;
            Correr("SELECT USUARIO, EMPRESA FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN.Take(2), out filas, false);
            if (filas.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = (object[])filas[0];
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Correr((string)pDataIN[0], pDataIN.Skip(1), out pDataOUT);
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Filas("INSERT INTO SALIDAS (PROGRAMA, USUARIO, FECHA) VALUES (?, ?, ?)", pStCodProg, usuario, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                var filas = Filas("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", pArrPrograma[i]);
                if (filas.Length > 0)
                {
                    var ruta = ((object[])filas[0])[0];
                    pDataOUT[i] = string.IsNullOrEmpty(pStParams) ? ruta : ruta + " " + pStParams;
                }
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            var filas = Filas("INSERT INTO RMT (DATOS) VALUES (?); SELECT last_insert_rowid()", string.Join("|", pDataIN));
            return Convert.ToInt32(((object[])filas[0])[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Filas("UPDATE USUARIOS SET EMPRESA = ? WHERE USUARIO = ?", pDataIN[0], usuario);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pStError = "";
                return Correr((string)pDataIN[0], pDataIN.Skip(1), out pDataOUT);
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return -1;
            }
        }
    }
}

// Sustituto (stand-in) del servidor de aplicaciones, no el servidor: hospeda el contrato
// IKGnPapaiWCF en loopback sobre una base SQLite en memoria. Los paquetes de datos son texto
// UTF-8 (una línea por fila, valores separados por tabuladores), no el formato de MIDAS.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KGnPapaiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KGnPapaiWCF
{
    /// <summary>
    /// Servicio sustituto; una instancia por sesión. Mono solo envía el mensaje de una
    /// FaultException al cliente con IncludeExceptionDetailInFaults
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKGnPapai : IPayrollServiceContract
    {
        /// <summary>
        /// Base en memoria, una para todo el proceso
        /// </summary>
        private static readonly SqliteConnection baseDatos = AbrirBase();
        /// <summary>
        /// Canales de las sesiones abiertas, para poder cortarlas
        /// </summary>
        private static readonly List<IContextChannel> sesiones = new List<IContextChannel>();

        /// <summary>
        /// Usuario que inició sesión
        /// </summary>
        private string usuario;
        /// <summary>
        /// Empresa asignada a la sesión
        /// </summary>
        private object empresa;

        /// <summary>
        /// Abre el servicio en el puerto dado y lo devuelve
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(ServidorKGnPapai));
            host.AddServiceEndpoint(typeof(IPayrollServiceContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KGnPapaiWCF");
            host.Open();
            return host;
        }

        public ServidorKGnPapai()
        {
            lock (sesiones)
                sesiones.Add(OperationContext.Current.Channel);
        }

        /// <summary>
        /// Corta todas las sesiones abiertas, como cuando el servidor las da por vencidas
        /// </summary>
        public static void CortarSesiones()
        {
            lock (sesiones)
            {
                foreach (var canal in sesiones)
                    canal.Abort();
                sesiones.Clear();
            }
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8733;
            Abrir(puerto);
            Console.WriteLine("Sustituto del servidor en net.tcp://localhost:" + puerto + "/KGnPapaiWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private static SqliteConnection AbrirBase()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (var cmd = new SqliteCommand("create table salidas(usuario, programa, fecha)", conexion))
                cmd.ExecuteNonQuery();
            return conexion;
        }

        /// <summary>
        /// Falla cuando la sesión no ha iniciado
        /// </summary>
        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        /// <summary>
        /// Ejecuta la sentencia con los valores ligados en orden a sus '?'; devuelve a lo más max filas
        /// </summary>
        private static List<object[]> Filas(string sql, IEnumerable<object> valores, int max = -1)
        {
            var filas = new List<object[]>();
            lock (baseDatos)
                using (var cmd = new SqliteCommand(sql, baseDatos))
                {
                    foreach (object valor in valores)
                        cmd.Parameters.Add(new SqliteParameter { Value = valor });
                    using (var lector = cmd.ExecuteReader())
                        while ((max < 0 || filas.Count < max) && lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila);
                        }
                }
            return filas;
        }

        /// <summary>
        /// Como Filas, pero un error de SQLite vuelve como FaultException
        /// </summary>
        private static List<object[]> FilasAS(string sql, IEnumerable<object> valores, int max = -1)
        {
            try
            {
                return Filas(sql, valores, max);
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Nombres de las columnas de la tabla
        /// </summary>
        private static string[] Columnas(string tabla)
        {
            return FilasAS("pragma table_info(\"" + tabla + "\")", new object[0]).Select(f => f[1].ToString()).ToArray();
        }

        /// <summary>
        /// Un parámetro nulo, vacío o DBNull no se liga
        /// </summary>
        private static bool Vacio(object valor)
        {
            return valor == null || "".Equals(valor) || valor is DBNull;
        }

        private static string Linea(IEnumerable<object> valores)
        {
            return string.Join("\t", valores.Select(v => Convert.ToString(v)));
        }

        private static byte[] Paquete(IEnumerable<IEnumerable<object>> filas)
        {
            return Encoding.UTF8.GetBytes(string.Concat(filas.Select(f => Linea(f) + "\n")));
        }

        private static IEnumerable<string[]> LeerPaquete(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Split('\t'));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usu = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string clave = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (usu == "" || clave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = usu;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Filas("insert into salidas(usuario, programa, fecha) values (?, ?, ?)", new object[] { usuario, pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                pDataOUT = Filas(Convert.ToString(pDataIN[0]), pDataIN.Skip(1)).Select(f => (object)Linea(f)).ToArray();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return Paquete(FilasAS("select name from sqlite_master where type = 'table' order by name", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Paquete(new[] { Columnas(ProviderName) });
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            string sql = string.IsNullOrEmpty(CommandText) ? "select * from \"" + ProviderName + "\"" : CommandText;
            var filas = FilasAS(sql, Params.Where(p => !Vacio(p)), Count);
            RecsOut = filas.Count;
            return Paquete(filas);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Paquete(FilasAS("select * from \"" + ProviderName + "\" where \"" + Columnas(ProviderName)[0] + "\" = ?", new[] { Row }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Paquete(new[] { Data });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            FilasAS(CommandText, Vacio(Params) ? new object[0] : new[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            var fallidas = new List<string[]>();
            // MaxErrors is ignored here: every row is tried and each failure counted, whereas a
            // DataSnap provider stops after MaxErrors errors (-1 meaning no limit); every delta
            // row is also inserted, while a DataSnap delta carries inserts, modifications and
            // deletions.
            foreach (string[] fila in LeerPaquete(Delta))
                try
                {
                    Filas("insert into \"" + ProviderName + "\" values (" + string.Join(", ", fila.Select(v => "?")) + ")", fila);
                }
                catch (SqliteException)
                {
                    fallidas.Add(fila);
                }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : Paquete(fallidas);
        }
    }
}

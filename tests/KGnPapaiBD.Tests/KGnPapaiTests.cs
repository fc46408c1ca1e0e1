/*
 * xUnit tests that drive the KGnPapai client against the ServidorKGnPapai service hosted in the
 * same process, shared by all tests of the class through ServidorFixture. Each test creates its
 * own clients through Nuevo or Conectar, and Dispose closes them after the test. Tables made
 * through EjecutarSQL live in the server's single in-memory base, so they outlast cut sessions and
 * are visible to every client; each test creates a table under its own name. The tests check the
 * values the client returns, how it maps DBNull and server nulls, that FaultException messages
 * arrive as COMException, and which calls reconnect after CortarSesiones.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KGnPapaiWCF;
using Xunit;

namespace KGnPapaiBD.Tests
{
    /// <summary>
    /// El sustituto del servidor abierto en un puerto libre, compartido por las pruebas
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly int Puerto = PuertoLibre();
        public readonly ServiceHost Host;

        public ServidorFixture()
        {
            Host = ServidorKGnPapai.Abrir(Puerto);
        }

        private static int PuertoLibre()
        {
            // Port 0 lets the OS pick a free loopback port; the listener is stopped before Abrir
            // so the host can bind that port.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        /// <summary>
        /// Corta las sesiones y cierra el host; en Mono, abortarlo compite con su hilo de escucha y puede tumbar el proceso
        /// </summary>
        public void Dispose()
        {
            ServidorKGnPapai.CortarSesiones();
            Host.Close();
        }
    }

    /// <summary>
    /// xUnit builds a new instance per test, so clientes holds only that test's clients, while
    /// puerto comes from the shared fixture.
    /// </summary>
    public class KGnPapaiTests : IClassFixture<ServidorFixture>, IDisposable
    {
        /// <summary>
        /// Message expected when a call that does not reconnect reaches a cut session.
        /// </summary>
        private const string Expirado = "El tiempo de inactividad ha sido superado";
        private readonly int puerto;
        private readonly List<KGnPapai> clientes = new List<KGnPapai>();

        public KGnPapaiTests(ServidorFixture servidor)
        {
            puerto = servidor.Puerto;
        }

        /// <summary>
        /// Cierra los clientes de la prueba, cuya sesión pudo haber sido cortada. En Mono, si el
        /// recolector cierra sus sockets, el servidor del mismo proceso puede perder una conexión
        /// entrante y su cliente espera para siempre
        /// </summary>
        public void Dispose()
        {
            // Errors from Dispose are swallowed so that one failing close neither stops the others
            // nor fails the test.
            foreach (var papai in clientes)
                try { papai.Dispose(); } catch (Exception) { }
        }

        private KGnPapai Nuevo()
        {
            var papai = new KGnPapai();
            // Only sets the server address; without a login the client has no session, as sinLogin
            // uses.
            papai.Set_Appserver("localhost", puerto.ToString());
            clientes.Add(papai);
            return papai;
        }

        private KGnPapai Conectar(string clave = "x")
        {
            var papai = Nuevo();
            object datos;
            string error;
            // The login result is ignored: with clave "" the server answers 1 and leaves usuario
            // unset, which SesionCaida relies on.
            papai.ProgramLogin(new object[] { "marta", clave }, out datos, out error);
            return papai;
        }

        private static object[] Sql(KGnPapai papai, params object[] datos)
        {
            object filas;
            string error;
            // Any non-zero result fails the test at once; rows come back as tab-separated strings,
            // one per row.
            Assert.Equal(0, papai.EjecutarSQL(datos, out filas, out error));
            return (object[])filas;
        }

        private static string Texto(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete);
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioYRechazaLaClaveVacia()
        {
            var papai = Nuevo();
            object datos;
            string error;
            Assert.Equal(0, papai.ProgramLogin(new object[] { "marta", "x" }, out datos, out error));
            Assert.Equal(new object[] { "marta" }, datos);
            Assert.Equal(1, papai.ProgramLogin(new object[] { "marta", "" }, out datos, out error));
            Assert.Equal("Usuario o clave vacíos", error);
        }

        [Fact]
        public void AsignaEmpresaYGeneric()
        {
            var papai = Conectar();
            papai.AsignaEmpresa(new object[] { "E01" });
            object datos;
            // Generic returns the argument count and puts the session's user and company in front:
            // two items give marta, E01, 5, a.
            Assert.Equal(2, papai.Generic(new object[] { 5, "a" }, out datos));
            Assert.Equal(new object[] { "marta", "E01", 5, "a" }, datos);
            // The client is expected to send DBNull as a one-element array holding "", so the
            // count is 1 and the item after user and company is the empty string.
            Assert.Equal(1, papai.Generic(DBNull.Value, out datos));
            Assert.Equal("", ((object[])datos)[2]);
        }

        [Fact]
        public void BuscarFechaServidor_EsAhora()
        {
            var papai = Conectar();
            Assert.InRange(papai.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYBuscarPathProgramaArreglo()
        {
            var papai = Conectar();
            papai.ActualizarSalidas("NOM01");
            // The server joins columns with a tab, so the row reads marta\tNOM01; Contains allows
            // rows from other tests, since salidas is shared by the process.
            Assert.Contains("marta\tNOM01", Sql(papai, "select usuario, programa from salidas"));
            object rutas;
            papai.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "", "", "marta", out rutas);
            Assert.Equal(new object[] { "A.exe", "B.exe" }, rutas);
        }

        [Fact]
        public void GenerarRMT_CuentaLosDatos()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ConParametrosYConError()
        {
            var papai = Conectar();
            Sql(papai, "create table sql1(a, b)");
            Sql(papai, "insert into sql1 values (?, ?)", 7, "siete");
            // 7*6 gives 42; the columns come back in select order, b then a*6, joined by a tab.
            Assert.Equal(new object[] { "siete\t42" }, Sql(papai, "select b, a*6 from sql1"));
            object filas;
            string error;
            // A SQLite syntax error comes back as result 1 with the message in error, not as an
            // exception.
            Assert.Equal(1, papai.EjecutarSQL(new object[] { "selec mal" }, out filas, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Proveedores_Lectura()
        {
            var papai = Conectar();
            Sql(papai, "create table prov(id, nombre)");
            Sql(papai, "insert into prov values (1, 'uno'), (2, 'dos'), (3, 'tres')");
            // Table names are listed one per line, so prov\n finds this table among those of other
            // tests.
            Assert.Contains("prov\n", Texto(papai.AS_GetProviderNames()));
            object dueno = null;
            Assert.Equal("id\tnombre\n", Texto(papai.AS_GetParams("prov", ref dueno)));
            int recs;
            object parametros = DBNull.Value;
            // Count 2 keeps the first two of three rows, and a null CommandText selects the whole
            // table; parametros starts as DBNull and the client is expected to write it back as
            // "".
            Assert.Equal("1\tuno\n2\tdos\n", Texto(papai.AS_GetRecords("prov", 2, out recs, 0, null, ref parametros, ref dueno)));
            Assert.Equal(2, recs);
            Assert.Equal("", parametros);
            // The row is matched on the first column, id, so only id 2 comes back.
            Assert.Equal("2\tdos\n", Texto(papai.AS_RowRequest("prov", 2, 0, ref dueno)));
            // DBNull is expected to reach the server as an empty array, which packs to one empty
            // line, "\n".
            Assert.Equal("\n", Texto(papai.AS_DataRequest("prov", DBNull.Value)));
        }

        [Fact]
        public void Proveedores_Escritura()
        {
            var papai = Conectar();
            Sql(papai, "create table upd(a, b)");
            int errores;
            object dueno = null;
            // Both rows insert cleanly, so the server returns null, which the client is expected
            // to give back as DBNull with no errors counted.
            Assert.Equal(DBNull.Value, papai.AS_ApplyUpdates("upd", Encoding.UTF8.GetBytes("1\tuno\n2\tdos\n"), -1, out errores, ref dueno));
            Assert.Equal(0, errores);
            object parametros = "1";
            // Delta values arrive as strings, so the parameter "1" matches the stored text and
            // only the first row is deleted.
            papai.AS_Execute("upd", "delete from upd where a = ?", ref parametros, ref dueno);
            int recs;
            parametros = DBNull.Value;
            // Count -1 reads all rows, and an empty CommandText falls back to select * from upd,
            // leaving only 2\tdos.
            Assert.Equal("2\tdos\n", Texto(papai.AS_GetRecords("upd", -1, out recs, 0, "", ref parametros, ref dueno)));
        }

        [Fact]
        public void SesionCaida_ReconectaYRepiteElLogin()
        {
            var papai = Conectar();
            // The table lives in the process-wide base, so it survives the cuts below.
            Sql(papai, "create table reco(a)");
            object dueno = null, parametros = DBNull.Value, filas;
            string error;
            int n;
            // After each cut, the next EjecutarSQL, AS_ApplyUpdates or AS_GetRecords is expected
            // to reconnect, log in again and succeed.
            ServidorKGnPapai.CortarSesiones();
            Assert.Equal(0, papai.EjecutarSQL(new object[] { "select 'nueva'" }, out filas, out error));
            Assert.Equal(new object[] { "nueva" }, filas);
            ServidorKGnPapai.CortarSesiones();
            Assert.Equal(DBNull.Value, papai.AS_ApplyUpdates("reco", Encoding.UTF8.GetBytes("9\n"), -1, out n, ref dueno));
            ServidorKGnPapai.CortarSesiones();
            Assert.Equal("9\n", Texto(papai.AS_GetRecords("reco", -1, out n, 0, "", ref parametros, ref dueno)));

            // This client's login failed, so after the cut its repeated login fails too, and the
            // test expects that login error as the COMException message.
            var sinClave = Conectar("");
            ServidorKGnPapai.CortarSesiones();
            var ex = Assert.Throws<COMException>(() => sinClave.EjecutarSQL(new object[] { "select 1" }, out filas, out error));
            Assert.Equal("Usuario o clave vacíos", ex.Message);
        }

        [Fact]
        public void Fallas_SonCOMException()
        {
            var papai = Conectar();
            object dueno = null, parametros = DBNull.Value, datos;
            int recs;
            // The SQLite error that FilasAS turns into a FaultException is expected to arrive as a
            // COMException carrying the same message.
            Assert.Contains("syntax error", Assert.Throws<COMException>(() => papai.AS_GetRecords("x", -1, out recs, 0, "selec mal", ref parametros, ref dueno)).Message);
            var sinLogin = Nuevo();
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => sinLogin.GenerarRMT(new object[0])).Message);
            // Passing a non-array where the server takes object[] is expected to fail with a
            // message naming InvalidCastException.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => papai.GenerarRMT(5)).Message);
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => papai.AsignaEmpresa("E01")).Message);
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => papai.AS_DataRequest("x", "a")).Message);

            var caido = Conectar();
            ServidorKGnPapai.CortarSesiones();
            // Unlike the calls in SesionCaida, Generic on a cut session is expected to fail with
            // the inactivity message instead of reconnecting.
            Assert.Contains(Expirado, Assert.Throws<COMException>(() => caido.Generic(DBNull.Value, out datos)).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // Disposing a client that was never given a server address is expected not to throw.
            new KGnPapai().Dispose();
            var papai = Conectar();
            papai.Dispose();
            object datos;
            // After Dispose the channel is closed, so any further call is expected to fail as
            // COMException.
            Assert.Throws<COMException>(() => papai.Generic(DBNull.Value, out datos));
        }
    }
}

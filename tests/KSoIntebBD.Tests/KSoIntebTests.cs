/*
 * xUnit tests of KSoInteb against one KSoIntebServer process that every test shares through the
 * Servidor class fixture, so all of them see the same database and most create tables under names
 * of their own. Most tests get a logged-in KSoInteb from Servidor.Conectar and prepare data with
 * the Sql helper. The rest build one by hand to test Set_Appserver, login and timeouts, reading
 * the private field com by reflection to reach the WCF channel. Server faults and failed
 * connections are expected as COMException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KSoIntebBD.Tests
{
    public class KSoIntebTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public KSoIntebTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Passes the SQL and its ? values on to EjecutarSQL and returns the rows, failing the test
        /// with the server's error text whenever the count is negative, so a broken setup statement
        /// stops the test at once.
        /// </summary>
        static object[] Sql(KSoInteb k, params object[] sqlYValores)
        {
            Assert.True(k.EjecutarSQL(sqlYValores, out var filas, out var error) >= 0, error);
            return (object[])filas;
        }

        /// <summary>
        /// Turns its arguments into one expected row, so Fila(1L, "uno") equals the object[] a
        /// query returns for that row.
        /// </summary>
        static object[] Fila(params object[] valores)
        {
            return valores;
        }

        [Fact]
        public void SetAppserver_AbreElCanalAlServidorDado()
        {
            using var k = new KSoInteb();
            // PuertoLibre gives a port nothing listens on, so the login cannot connect and is
            // expected to throw COMException rather than return an error code.
            k.Set_Appserver("localhost", Servidor.PuertoLibre());
            Assert.Throws<COMException>(() => k.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out _, out _));

            // The same object must then reach the running server, so Set_Appserver replaces the
            // channel instead of keeping the failed one.
            k.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, k.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out _, out _));

            // Reads the private field com to check that another Set_Appserver closes the channel
            // it replaces, and that login then works on the new one.
            var anterior = (IClientChannel)typeof(KSoInteb).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(k);
            k.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(CommunicationState.Closed, anterior.State);
            Assert.Equal(0, k.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out _, out _));
        }

        [Fact]
        public void ProgramLogin_DevuelveCeroYElUsuario_OElCodigoYElError()
        {
            using var k = new KSoInteb();
            k.Set_Appserver("localhost", servidor.Puerto);
            // A wrong password gives a nonzero code, an empty output array and some error text,
            // while success returns the user as the first output value.
            Assert.NotEqual(0, k.ProgramLogin(new object[] { "ADMIN", "MAL" }, out var salida, out var error));
            Assert.Empty((object[])salida);
            Assert.False(string.IsNullOrEmpty(error));

            Assert.Equal(0, k.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out salida, out error));
            Assert.Equal("ADMIN", ((object[])salida)[0]);
        }

        [Fact]
        public void ProgramLogin_QueVenceElTiempo_NoEsExito()
        {
            // Port 0 lets the system choose. The listener never accepts, so the connection waits
            // in its backlog and no reply comes; the one-second OperationTimeout set on the
            // channel read from com keeps the wait short.
            var mudo = new TcpListener(IPAddress.Loopback, 0);
            mudo.Start();
            using var k = new KSoInteb();
            k.Set_Appserver("localhost", ((IPEndPoint)mudo.LocalEndpoint).Port.ToString());
            var canal = (IContextChannel)typeof(KSoInteb).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(k);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);

            // A timeout is expected as -1 with error text, unlike the refused connection in the
            // first test, which throws.
            Assert.Equal(-1, k.ProgramLogin(new object[] { "ADMIN", "ADMIN" }, out _, out var error));
            Assert.False(string.IsNullOrEmpty(error));
            mudo.Stop();
        }

        [Fact]
        public void AS_GetProviderNames_NombraLasTablas()
        {
            using var k = servidor.Conectar();
            // Providers are tables: a new one must be listed at once, along with USUARIOS, which
            // login reads.
            Sql(k, "CREATE TABLE PROVEEDOR_NUEVO (A)");
            var nombres = ((string)k.AS_GetProviderNames()).Split(',');
            Assert.Contains("PROVEEDOR_NUEVO", nombres);
            Assert.Contains("USUARIOS", nombres);
        }

        [Fact]
        public void AS_GetParams_DaLasColumnas()
        {
            using var k = servidor.Conectar();
            Sql(k, "CREATE TABLE PARAMETROS (CODIGO, NOMBRE, VALOR)");
            object duenio = null;
            // Column names come back in declaration order.
            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "VALOR" }, (object[])k.AS_GetParams("PARAMETROS", ref duenio));
        }

        [Fact]
        public void AS_GetRecords_DaLasFilas()
        {
            using var k = servidor.Conectar();
            Sql(k, "CREATE TABLE REGISTROS (ID, NOMBRE)");
            Sql(k, "INSERT INTO REGISTROS VALUES (1, 'uno'), (2, 'dos')");
            object parametros = DBNull.Value, duenio = null;
            // DBNull.Value parameters with no CommandText ask for the whole table; cuantos gives
            // how many rows came back.
            var filas = (object[])k.AS_GetRecords("REGISTROS", -1, out var cuantos, 0, null, ref parametros, ref duenio);
            Assert.Equal(2, cuantos);
            // SQLite returns integers as Int64, so expected numbers are written as longs.
            Assert.Equal(Fila(2L, "dos"), filas[1]);
        }

        [Fact]
        public void AS_GetRecords_EnvuelveElParametroYDevuelveLosDelServicio()
        {
            using var k = servidor.Conectar();
            Sql(k, "CREATE TABLE FILTRADOS (ID, NOMBRE)");
            Sql(k, "INSERT INTO FILTRADOS VALUES (1, 'uno'), (5, 'cinco')");
            object parametros = 5, duenio = null;
            // KSoInteb wraps a single value in a one-element array before sending it, and ref
            // parametros is expected to hold that array as the service returns it.
            var filas = (object[])k.AS_GetRecords("FILTRADOS", -1, out _, 0, "SELECT NOMBRE FROM FILTRADOS WHERE ID = ?", ref parametros, ref duenio);
            Assert.Equal(new object[] { Fila("cinco") }, filas);
            Assert.Equal(new object[] { 5 }, parametros);

            // DBNull.Value is expected to become a one-element array holding an empty string,
            // which matches no ID here.
            parametros = DBNull.Value;
            k.AS_GetRecords("FILTRADOS", -1, out _, 0, "SELECT NOMBRE FROM FILTRADOS WHERE ID = ?", ref parametros, ref duenio);
            Assert.Equal(new object[] { "" }, parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaLasFilasYSinErroresDaDBNull()
        {
            using var k = servidor.Conectar();
            // PRIMARY KEY and NOT NULL let the second batch hold one replacing row and one failing
            // row.
            Sql(k, "CREATE TABLE CAMBIOS (ID PRIMARY KEY, NOMBRE NOT NULL)");
            object duenio = null;
            var resultado = k.AS_ApplyUpdates("CAMBIOS", new object[] { Fila(1, "uno"), Fila(2, "dos") }, 0, out var errores, ref duenio);
            // With no errors the result is DBNull.Value, not null.
            Assert.Equal(DBNull.Value, resultado);
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { Fila(1L, "uno"), Fila(2L, "dos") }, Sql(k, "SELECT * FROM CAMBIOS ORDER BY ID"));

            // Row 1 replaces the stored row while row 3 breaks NOT NULL: the error count is 1, the
            // result holds one entry, and the replacement is still kept, so one bad row does not
            // undo the rest of the batch.
            resultado = k.AS_ApplyUpdates("CAMBIOS", new object[] { Fila(1, "otro"), Fila(3, null) }, 0, out errores, ref duenio);
            Assert.Equal(1, errores);
            Assert.Single((object[])resultado);
            Assert.Equal(Fila("otro"), Sql(k, "SELECT NOMBRE FROM CAMBIOS WHERE ID = 1")[0]);
        }

        [Fact]
        public void AS_RowRequest_DaLaFilaDeLaClaveONull()
        {
            using var k = servidor.Conectar();
            Sql(k, "CREATE TABLE PEDIDOS (ID, NOMBRE)");
            Sql(k, "INSERT INTO PEDIDOS VALUES (7, 'siete')");
            object duenio = null;
            // The key is matched against the first column, ID; a key with no row gives null.
            Assert.Equal(Fila(7L, "siete"), k.AS_RowRequest("PEDIDOS", 7, 0, ref duenio));
            Assert.Null(k.AS_RowRequest("PEDIDOS", 8, 0, ref duenio));
        }

        [Fact]
        public void AS_DataRequest_DaLasFilasDeLasClaves()
        {
            using var k = servidor.Conectar();
            Sql(k, "CREATE TABLE DATOS (ID, NOMBRE)");
            Sql(k, "INSERT INTO DATOS VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
            // Data lists keys of the first column, so 1 and 3 give those two rows; DBNull.Value in
            // place of an array gives no rows.
            var filas = (object[])k.AS_DataRequest("DATOS", new object[] { 1, 3 });
            Assert.Equal(new object[] { Fila(1L, "uno"), Fila(3L, "tres") }, filas);
            Assert.Empty((object[])k.AS_DataRequest("DATOS", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_EjecutaConLosParametros()
        {
            using var k = servidor.Conectar();
            Sql(k, "CREATE TABLE EJECUCION (ID, NOMBRE)");
            Sql(k, "INSERT INTO EJECUCION VALUES (1, 'a'), (2, 'a'), (3, 'b')");
            object parametros = new object[] { "z", "a" }, duenio = null;
            // The array in parametros fills the ? marks in order, setting NOMBRE to z where it was
            // a; duenio then holds the number of rows changed, 2 of the 3.
            k.AS_Execute("EJECUCION", "UPDATE EJECUCION SET NOMBRE = ? WHERE NOMBRE = ?", ref parametros, ref duenio);
            Assert.Equal(2, duenio);
            Assert.Equal(new object[] { Fila(1L), Fila(2L) }, Sql(k, "SELECT ID FROM EJECUCION WHERE NOMBRE = 'z' ORDER BY ID"));
        }

        [Fact]
        public void Generic_DaLasFilasDeLaConsulta()
        {
            using var k = servidor.Conectar();
            // The first element is the SQL and the rest its values in order: 'ab' || 'cd' gives
            // "abcd" and 21 * 2 gives 42, read back as a long; success returns 0.
            Assert.Equal(0, k.Generic(new object[] { "SELECT ? || ?, ? * 2", "ab", "cd", 21 }, out var filas));
            Assert.Equal(new object[] { Fila("abcd", 42L) }, (object[])filas);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaHoraDelServidor()
        {
            using var k = servidor.Conectar();
            // Server and test run on the same machine, so the server's clock must be within a
            // minute of the local one.
            Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_AnotaElProgramaYElUsuario()
        {
            using var k = servidor.Conectar();
            // The call names only the program; the user stored with it is the one logged in,
            // ADMIN.
            k.ActualizarSalidas("NOM001");
            Assert.Equal(new object[] { Fila("ADMIN") }, Sql(k, "SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "NOM001"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLaRutaDeCadaPrograma()
        {
            using var k = servidor.Conectar();
            Sql(k, "INSERT INTO PROGRAMAS VALUES (?, ?), (?, ?)", "P1", "bin/uno", "P2", "bin/dos");
            // Paths come back in request order, each with " -x" appended after a space; P9 has no
            // row, so its slot stays null. The user type and code passed are not checked.
            k.BuscarPathProgramaArreglo(new object[] { "P2", "P9", "P1" }, "-x", "A", "ADMIN", out var rutas);
            Assert.Equal(new object[] { "bin/dos -x", null, "bin/uno -x" }, (object[])rutas);
        }

        [Fact]
        public void GenerarRMT_GuardaLosValoresYDaSuId()
        {
            using var k = servidor.Conectar();
            // Each call stores its values joined by "|", so { "b", 2 } becomes "b|2", and returns
            // an id larger than the one before.
            var primero = k.GenerarRMT(new object[] { "a", 1 });
            var segundo = k.GenerarRMT(new object[] { "b", 2 });
            Assert.True(segundo > primero);
            Assert.Equal(new object[] { Fila("b|2") }, Sql(k, "SELECT DATOS FROM RMT WHERE ID = ?", segundo));
        }

        [Fact]
        public void AsignaEmpresa_CambiaLaEmpresaDelUsuario()
        {
            using var k = servidor.Conectar();
            // Only the first element is used, and it is set on the logged-in user's row.
            k.AsignaEmpresa(new object[] { "EMPRESA 9" });
            Assert.Equal(new object[] { Fila("EMPRESA 9") }, Sql(k, "SELECT EMPRESA FROM USUARIOS WHERE USUARIO = 'ADMIN'"));
        }

        [Fact]
        public void EjecutarSQL_CuentaLasFilasOFallaConMenosUno()
        {
            using var k = servidor.Conectar();
            // The result is a row count: 0 for CREATE, 2 for the two inserted rows, 2 for the two
            // rows read; a failing statement gives -1, no rows and the server's message, which
            // names the table.
            Assert.Equal(0, k.EjecutarSQL(new object[] { "CREATE TABLE SENTENCIAS (ID)" }, out _, out _));
            Assert.Equal(2, k.EjecutarSQL(new object[] { "INSERT INTO SENTENCIAS VALUES (?), (?)", 4, 5 }, out _, out _));
            Assert.Equal(2, k.EjecutarSQL(new object[] { "SELECT ID FROM SENTENCIAS ORDER BY ID" }, out var filas, out _));
            Assert.Equal(new object[] { Fila(4L), Fila(5L) }, (object[])filas);

            Assert.Equal(-1, k.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out filas, out var error));
            Assert.Empty((object[])filas);
            Assert.Contains("NO_EXISTE", error);
        }

        [Fact]
        public void LasFallasDelServidorLleganComoCOMException()
        {
            // A session that never logged in is refused by the server, and the fault's message
            // reaches the caller inside a COMException.
            using var sinLogin = new KSoInteb();
            sinLogin.Set_Appserver("localhost", servidor.Puerto);
            Assert.Contains("no ha iniciado", Assert.Throws<COMException>(() => sinLogin.BuscarFechaServidor()).Message);

            using var k = servidor.Conectar();
            object parametros = DBNull.Value, duenio = null;
            // An SQL error on the server arrives the same way, carrying the missing table's name.
            var e = Assert.Throws<COMException>(() => k.AS_GetRecords("", -1, out _, 0, "SELECT * FROM NO_EXISTE", ref parametros, ref duenio));
            Assert.Contains("NO_EXISTE", e.Message);
        }

        [Fact]
        public void SesionCaida_LasLecturasReconectanYLasDemasInforman()
        {
            using var k = servidor.Conectar();
            Sql(k, "CREATE TABLE RECONEXION (ID)");
            Sql(k, "INSERT INTO RECONEXION VALUES (1)");
            // Restarting keeps port and database but drops every session, so the new server has no
            // logged-in user. AS_Execute and Generic are then expected to throw, while
            // AS_GetRecords is expected to recover on its own and return the row written before
            // the restart; "" as CommandText asks for the whole table.
            servidor.Detener();
            servidor.Iniciar();

            object parametros = DBNull.Value, duenio = null;
            Assert.Throws<COMException>(() => k.AS_Execute("RECONEXION", "DELETE FROM RECONEXION", ref parametros, ref duenio));
            Assert.Throws<COMException>(() => k.Generic(new object[] { "SELECT 1" }, out _));
            var filas = (object[])k.AS_GetRecords("RECONEXION", -1, out _, 0, "", ref parametros, ref duenio);
            Assert.Equal(new object[] { Fila(1L) }, filas);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var k = servidor.Conectar();
            // Once disposed, the object's calls are expected to throw COMException, as its channel
            // is closed.
            k.Dispose();
            Assert.Throws<COMException>(() => k.BuscarFechaServidor());
        }
    }
}

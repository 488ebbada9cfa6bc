/*
 * Each test starts its own in-process ServidorKactus on a free loopback port, points a KNmMgbbe at
 * it and drives its calls the way the client program does. The tests then check the returned
 * values, the out parameters and the COMException expected when the server rejects a call or
 * misses its deadline. SinSesion builds the server and client without logging in, and Conectar
 * adds a successful login. ConectarConPlazo also makes the server answer later than the client's
 * operation timeout. Each server has its own user table and row store, so no test sees another's
 * data. Filas and Escribir wrap the by-ref and out arguments of AS_GetRecords and AS_ApplyUpdates.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KactusServer;
using KNmMgbbeBD;
using Xunit;

namespace KNmMgbbeBD.Tests
{
    /// <summary>
    /// Each call of KNmMgbbe, driven as the Delphi client does, against the stand-in Kactus app server.
    /// </summary>
    public class KNmMgbbeTests
    {
        private static KNmMgbbe SinSesion(int inactividad = 60, int demora = 0)
        {
            // Port 0 lets the listener pick a free port. Each ServidorKactus holds its own
            // DatosKactus, so every test starts with an empty row store and only the user ana with
            // password clave.
            var servidor = new ServidorKactus(0, inactividad, new Dictionary<string, string> { { "ana", "clave" } });
            servidor.Demora = demora;
            // Iniciar must run before Puerto is read, because the bound port of a listener created
            // with port 0 is known only after it has started.
            servidor.Iniciar();
            var kactus = new KNmMgbbe();
            kactus.Set_Appserver("localhost", servidor.Puerto.ToString());
            return kactus;
        }

        private static KNmMgbbe Conectar(int inactividad = 60, int demora = 0)
        {
            KNmMgbbe kactus = SinSesion(inactividad, demora);
            object datos;
            string error;
            // The session rejects every later call with a fault until a login has succeeded, so a
            // refused login fails the calling test here.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return kactus;
        }

        // a server slower than this answers after the client has given up on the call
        private static KNmMgbbe ConectarConPlazo(int milisegundos)
        {
            // For example, a limit of 500 ms gives a server delay of 1000 ms. The server runs the
            // request before sleeping, so its effect is stored even though the reply is late. The
            // login is delayed too, but it runs before the timeout below is lowered, so it
            // completes under the channel's default timeout.
            KNmMgbbe kactus = Conectar(demora: 2 * milisegundos);
            // Reads the non-public instance field com of KNmMgbbe by reflection and casts it to
            // IContextChannel. Renaming that field or changing its type makes this helper throw.
            var canal = (IContextChannel)typeof(KNmMgbbe).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(milisegundos);
            return kactus;
        }

        private static object[] Filas(KNmMgbbe kactus, string proveedor, int cantidad, out int registros)
        {
            // DBNull.Value as Params matches what the client program passes when there are no
            // parameters.
            object parametros = DBNull.Value;
            object propietario = null;
            return (object[])kactus.AS_GetRecords(proveedor, cantidad, out registros, 0, null, ref parametros, ref propietario);
        }

        private static object Escribir(KNmMgbbe kactus, string proveedor, object fila)
        {
            int errores;
            object propietario = null;
            object resultado = kactus.AS_ApplyUpdates(proveedor, fila, 0, out errores, ref propietario);
            // Every call of this helper asserts that the server reported zero errors through the
            // out parameter.
            Assert.Equal(0, errores);
            return resultado;
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosDelUsuario_OElErrorDelServidor()
        {
            KNmMgbbe kactus = SinSesion();
            object datos;
            string error;
            // First a wrong password, which gives result 1 and the server's message. Then the
            // right password on the same client gives 0, the user name back in datos and an empty
            // error.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void LecturaDelProveedor_HonraCount_YAceptaDBNull()
        {
            KNmMgbbe kactus = Conectar();
            Escribir(kactus, "Empleados", new object[] { 1, "Ana" });
            Escribir(kactus, "Empleados", new object[] { 2, "Luis" });
            int registros;
            // With two rows stored, Count 1 returns only the first row, Ana, with RecsOut 1. Count
            // -1 then returns both rows with RecsOut 2.
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, Filas(kactus, "Empleados", 1, out registros));
            Assert.Equal(1, registros);
            Assert.Equal(2, Filas(kactus, "Empleados", -1, out registros).Length);
            Assert.Equal(2, registros);
            Escribir(kactus, "Cargos", new object[] { "C1" });
            // The provider names come back as one comma-separated string of the providers that
            // hold rows for the current company.
            Assert.Equal("Empleados,Cargos", kactus.AS_GetProviderNames());
            object propietario = null;
            // No AS_Execute has stored parameters for Empleados, so null is expected.
            Assert.Null(kactus.AS_GetParams("Empleados", ref propietario));
            Assert.Equal(new object[] { 7, "x" }, (object[])kactus.AS_RowRequest("Empleados", new object[] { 7, "x" }, 1, ref propietario));
            // DBNull.Value sent as Data is expected back as a one-element array holding an empty
            // string, while a real array comes back unchanged.
            Assert.Equal(new object[] { "" }, (object[])kactus.AS_DataRequest("Empleados", DBNull.Value));
            Assert.Equal(new object[] { "a", 3 }, (object[])kactus.AS_DataRequest("Empleados", new object[] { "a", 3 }));
        }

        [Fact]
        public void EscrituraDelProveedor_GuardaFilasYParametros()
        {
            KNmMgbbe kactus = Conectar();
            // The session returns null from AS_ApplyUpdates, and the test expects the client to
            // hand that back as DBNull.Value.
            Assert.Equal(DBNull.Value, Escribir(kactus, "Cargos", new object[] { "C1", 100 }));
            int registros;
            Assert.Equal(new object[] { new object[] { "C1", 100 } }, Filas(kactus, "Cargos", -1, out registros));
            object parametros = new object[] { "fecha", "2026-01-01" };
            object propietario = null;
            // AS_Execute stores Params under the current company and provider, so AS_GetParams for
            // Cargos then returns the same array.
            kactus.AS_Execute("Cargos", "UPDATE", ref parametros, ref propietario);
            Assert.Equal(new object[] { "fecha", "2026-01-01" }, (object[])kactus.AS_GetParams("Cargos", ref propietario));

            // the server kept the rows but answered too late: they are not sent again
            KNmMgbbe lento = ConectarConPlazo(500);
            Assert.Throws<COMException>(() => Escribir(lento, "Cargos", new object[] { "C2" }));
            Assert.Single(Filas(lento, "Cargos", -1, out registros));
        }

        [Fact]
        public void Generic_DevuelveLaRespuestaDelServidor_YAceptaDBNull()
        {
            KNmMgbbe kactus = Conectar();
            object salida;
            Assert.Equal(0, kactus.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, (object[])salida);
            // The server echoes its input, and DBNull.Value as input is expected to reach the
            // caller as an array holding one empty string.
            Assert.Equal(0, kactus.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            KNmMgbbe kactus = Conectar();
            // The server reads the same machine's clock, so a window of one minute either side is
            // enough.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_LasLecturasVenLosDatosDeEsaEmpresa()
        {
            KNmMgbbe kactus = Conectar();
            // Rows are keyed by company and provider. The row written under E1 is therefore
            // invisible under E2, where the provider list is an empty string, and visible again
            // after switching back.
            kactus.AsignaEmpresa(new object[] { "E1" });
            Escribir(kactus, "Empleados", new object[] { 1 });
            kactus.AsignaEmpresa(new object[] { "E2" });
            int registros;
            Assert.Empty(Filas(kactus, "Empleados", -1, out registros));
            Assert.Equal("", kactus.AS_GetProviderNames());
            kactus.AsignaEmpresa(new object[] { "E1" });
            Assert.Single(Filas(kactus, "Empleados", -1, out registros));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            KNmMgbbe kactus = Conectar();
            object rutas;
            // The server appends .exe to each program name, giving one path per entry in the same
            // order.
            kactus.BuscarPathProgramaArreglo(new object[] { "NOM", "PER" }, "", "U", "ana", out rutas);
            Assert.Equal(new object[] { "NOM.exe", "PER.exe" }, (object[])rutas);
        }

        [Fact]
        public void ActualizarSalidas_ElServidorLaRecibe()
        {
            KNmMgbbe kactus = Conectar();
            // Checks only that the call completes without an exception; the server writes the user
            // and program code to its console.
            kactus.ActualizarSalidas("NOM");
        }

        [Fact]
        public void GenerarRMT_DevuelveLaCuentaDelServidor()
        {
            KNmMgbbe kactus = Conectar();
            // The server answers with the array's length, so three entries give 3.
            Assert.Equal(3, kactus.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveElResultado_OElCodigoYTextoDeError()
        {
            KNmMgbbe kactus = Conectar();
            object salida;
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
            // A statement of only white space is refused with result 1 and the server's error
            // text.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { " " }, out salida, out error));
            Assert.Equal("Sentencia vacía", error);

            // the server ran the statement but answered too late: the client reports it and does not run it again
            KNmMgbbe lento = ConectarConPlazo(500);
            // The server runs and echoes the statement but answers after the 500 ms limit, so a
            // COMException is expected instead of a result.
            Assert.Throws<COMException>(() => lento.EjecutarSQL(new object[] { "UPDATE Cargos SET Sueldo = Sueldo * 2" }, out salida, out error));
        }

        [Fact]
        public void EnviaLista_DevuelveLaRespuestaDelServidor()
        {
            KNmMgbbe kactus = Conectar();
            object salida;
            string error;
            // The server echoes the list back and returns its length, 2 here.
            Assert.Equal(2, kactus.EnviaLista(new object[] { "x", "y" }, out salida, out error));
            Assert.Equal(new object[] { "x", "y" }, (object[])salida);
        }

        [Fact]
        public void LlamadaRechazadaPorElServidor_LanzaCOMExceptionConSuMensaje()
        {
            KNmMgbbe kactus = SinSesion();
            int registros;
            // Without a login the session answers with a fault, and the test expects that fault's
            // message unchanged in the COMException.
            var e = Assert.Throws<COMException>(() => Filas(kactus, "Empleados", -1, out registros));
            Assert.Equal("Sesión no iniciada", e.Message);
        }

        [Fact]
        public void SesionCaidaPorInactividad_SeReconectaYReintenta()
        {
            // An inactividad of 1 makes the server drop a connection after one second without a
            // request. Each Thread.Sleep(1500) below outlasts that limit.
            KNmMgbbe kactus = Conectar(1);
            Escribir(kactus, "Empleados", new object[] { 1 });
            Thread.Sleep(1500);
            object salida;
            // The first call after the drop is expected to fail. The read right after it is
            // expected to succeed and still see row 1, which is kept in the server's shared data
            // rather than in the dropped session.
            Assert.Throws<COMException>(() => kactus.Generic(new object[] { "a" }, out salida));
            int registros;
            Assert.Single(Filas(kactus, "Empleados", -1, out registros));

            object propietario = null;
            string error;
            // Each operation here runs after its own idle gap, longer than the server limit, so
            // each one meets a dropped connection and is still expected to return its normal
            // result.
            var reintentos = new Func<object>[]
            {
                () => Escribir(kactus, "Empleados", new object[] { 2 }),
                () => Filas(kactus, "Empleados", -1, out registros),
                () => kactus.AS_DataRequest("Empleados", new object[] { "d" }),
                () => kactus.AS_GetProviderNames(),
                () => kactus.AS_GetParams("Empleados", ref propietario),
                () => kactus.AS_RowRequest("Empleados", "r", 1, ref propietario),
                () => { kactus.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error); return salida; },
            };
            // Expected values, in the same order as the calls: DBNull.Value for the write, both
            // rows after it, the echoed data, the only provider name, no stored parameters, the
            // echoed row and the echoed statement.
            var esperados = new object[] { DBNull.Value, new object[] { new object[] { 1 }, new object[] { 2 } },
                                           new object[] { "d" }, "Empleados", null, "r", new object[] { "SELECT 1" } };
            for (int i = 0; i < reintentos.Length; i++)
            {
                Thread.Sleep(1500);
                Assert.Equal(esperados[i], reintentos[i]());
            }
        }

        [Fact]
        public void Dispose_CierraElCanal_YLaLlamadaSiguienteFalla()
        {
            KNmMgbbe kactus = Conectar();
            kactus.Dispose();
            // After Dispose, the next call is expected to fail with a COMException rather than
            // open a new channel.
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}

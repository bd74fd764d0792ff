/*
 * Runs KNmDisce end to end against KNmDisceWCF, which is hosted over net.tcp on a free loopback
 * port. xUnit builds a new instance for each test, so each test gets its own host, port and
 * client. The constructor routes Console output into a Salida, so every line the server logs for a
 * call becomes text the tests can search: the call name, the quoted arguments and the logged-in
 * user. Most tests log in first, because the server rejects any call on a session that has not run
 * ProgramLogin. A lost connection is produced in two ways: ReiniciarServidor replaces the host,
 * and Cortar aborts the channel right after the server has logged a chosen call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using AppServerStandIn;
using KNmDisceBD;
using Xunit;

namespace KNmDisceBD.Tests
{
    /// <summary>
    /// KNmDisce contra la clase del stand-in alojada aqui en un puerto de loopback; lo que el servidor
    /// imprime de cada llamada queda en 'servidor'. Una sola clase, asi las pruebas no corren a la vez.
    /// </summary>
    public class KNmDisceTests : IDisposable
    {
        /// <summary>Con Cortar puesto, corta la conexion una vez que el servidor recibio esa llamada.</summary>
        private class Salida : StringWriter
        {
            /// <summary>
            /// Holds a prefix that is matched against the start of each logged line. It is cleared
            /// once it fires, so it cuts a single call.
            /// </summary>
            public string Cortar;

            /// <summary>
            /// The server's Log writes through Console.WriteLine(string) before it does any work,
            /// so when a line matches, the call has already reached the server. That is the moment
            /// this method aborts the channel.
            /// </summary>
            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (Cortar != null && value.StartsWith(Cortar))
                {
                    Cortar = null;
                    // OperationContext.Current is the server-side context of the call being
                    // logged, so aborting its channel drops that session while the client waits
                    // for the reply.
                    OperationContext.Current.Channel.Abort();
                }
            }
        }

        private readonly Salida servidor = new Salida();
        /// <summary>
        /// Chosen once per instance and kept, so that ReiniciarServidor can reopen the host on the
        /// address the client already points to.
        /// </summary>
        private readonly int puerto = PuertoLibre();
        private ServiceHost host;
        private readonly KNmDisce kn = new KNmDisce();

        public KNmDisceTests()
        {
            // Console.SetOut is process-wide, and the server writes from WCF threads, hence the
            // synchronized wrapper around the shared Salida.
            Console.SetOut(TextWriter.Synchronized(servidor));
            host = Program.Host(puerto);
            kn.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // Abort tears the host down without waiting for sessions that are still open.
            host.Abort();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port, which is read back and released. The
        /// port is also used on its own as an address with nothing listening on it.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int libre = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return libre;
        }

        /// <summary>
        /// Every login uses the fixed password "clave" and asserts a 0 return with an empty error.
        /// The server answers with { user }, which is returned as object[].
        /// </summary>
        private object[] Login(string usuario)
        {
            object dataOut;
            string error;
            Assert.Equal(0, kn.ProgramLogin(new object[] { usuario, "clave" }, out dataOut, out error));
            Assert.Equal("", error);
            return (object[])dataOut;
        }

        /// <summary>
        /// The new ServiceHost starts with no sessions, so the session the client held is gone, and
        /// its next call runs into a lost connection.
        /// </summary>
        private void ReiniciarServidor()
        {
            host.Close();
            host = Program.Host(puerto);
        }

        [Fact]
        public void ProgramLogin_aceptado_devuelve_0_y_los_datos_del_servidor()
        {
            Assert.Equal(new object[] { "ana" }, Login("ana"));
        }

        [Fact]
        public void ProgramLogin_rechazado_devuelve_1_y_el_error()
        {
            object dataOut;
            string error;
            Assert.Equal(1, kn.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Contains("Usuario vacio", error);
        }

        [Fact]
        public void ProgramLogin_sin_servidor_devuelve_0_con_el_texto_del_error()
        {
            // Nothing listens on a freshly released port. ProgramLogin still returns 0, reporting
            // the failure only through the non-empty error, and sets dataOut to 0.
            kn.Set_Appserver("localhost", PuertoLibre().ToString());
            object dataOut;
            string error;
            Assert.Equal(0, kn.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.NotEmpty(error);
            Assert.Equal(0, dataOut);
        }

        [Fact]
        public void Generic_devuelve_lo_del_servidor()
        {
            Login("ana");
            object dataOut;
            // The server echoes the input array and returns its length, which is 2 here.
            Assert.Equal(2, kn.Generic(new object[] { "consulta", 7 }, out dataOut));
            Assert.Equal(new object[] { "consulta", 7 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            Login("ana");
            // Client and server share a machine, so the server's DateTime.Now must fall within a
            // minute of the local clock.
            Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_llega_al_servidor()
        {
            Login("ana");
            kn.ActualizarSalidas("NOM001");
            // Strings are quoted in the log, and the trailing [ana] proves the call ran on the
            // logged-in session.
            Assert.Contains("ActualizarSalidas(\"NOM001\") [ana]", servidor.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_una_ruta_por_programa()
        {
            Login("ana");
            object dataOut;
            kn.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "A", "ana", out dataOut);
            // The server builds each path as type/user/program followed by the parameter string;
            // here that string is empty.
            Assert.Equal(new object[] { "A/ana/NOM001", "A/ana/NOM002" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_devuelve_la_respuesta_del_servidor()
        {
            Login("ana");
            // The server returns the length of the array it received: 3 elements give 3.
            Assert.Equal(3, kn.GenerarRMT(new object[] { "RMT", 2026, 12 }));
        }

        [Fact]
        public void AsignaEmpresa_llega_al_servidor()
        {
            Login("ana");
            kn.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Contains("AsignaEmpresa([\"EMP01\"]) [ana]", servidor.ToString());
        }

        [Fact]
        public void EjecutarSQL_devuelve_datos_y_error()
        {
            Login("ana");
            object dataOut;
            string error;
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Llamadas_MIDAS_guardan_y_devuelven_paquetes()
        {
            Login("ana");
            Midas.IAppServer midas = kn;
            object owner = "dueno", parametros = new object[] { "P1" };
            int errores, recs;
            // The server stores Delta under "dsp" and returns null, yet the client receives
            // DBNull.Value.
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("dsp", new byte[] { 1, 2 }, -1, out errores, ref owner));
            Assert.Equal(0, errores);
            // The provider names are the stored keys joined with commas; only "dsp" exists on this
            // session.
            Assert.Equal("dsp", midas.AS_GetProviderNames());
            Assert.Equal("dueno", midas.AS_GetParams("dsp", ref owner));
            // The bytes stored by AS_ApplyUpdates come back as the records. parametros, which held
            // { "P1" }, returns as "" even though the server never assigns Params.
            Assert.Equal(new byte[] { 1, 2 }, midas.AS_GetRecords("dsp", -1, out recs, 0, "SELECT 1", ref parametros, ref owner));
            Assert.Equal("", parametros);
            // The server answers with Data[0], so a one-element array gives back its only element.
            Assert.Equal("x", midas.AS_DataRequest("dsp", new object[] { "x" }));
            Assert.Equal(new byte[] { 3 }, midas.AS_RowRequest("dsp", new byte[] { 3 }, 1, ref owner));
            parametros = "P1";
            // AS_Execute returns nothing, so its arrival is checked through the server's log line.
            midas.AS_Execute("dsp", "DELETE FROM T", ref parametros, ref owner);
            Assert.Contains("AS_Execute(\"dsp\", \"DELETE FROM T\", \"P1\", \"dueno\") [ana]", servidor.ToString());
        }

        [Fact]
        public void Conversiones_de_DBNull_null_y_escalares()
        {
            Login("ana");
            object dataOut, owner = null, parametros = DBNull.Value;
            int recs;
            // With DBNull.Value as input, the server receives { "" }: it echoes that array and
            // returns its length, 1.
            Assert.Equal(1, kn.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal("", kn.AS_DataRequest("dsp", DBNull.Value));
            // Nothing has been stored on this fresh session, so the server returns null. The log
            // shows that a null CommandText arrives as "", DBNull params as [""], and a null owner
            // as null.
            Assert.Null(kn.AS_GetRecords("dsp", -1, out recs, 0, null, ref parametros, ref owner));
            Assert.Contains("AS_GetRecords(\"dsp\", -1, 0, \"\", [\"\"], null)", servidor.ToString());
            Assert.Equal("", parametros);
            parametros = "P1";
            kn.AS_GetRecords("dsp", -1, out recs, 0, "SELECT 1", ref parametros, ref owner);
            // The scalar "P1" reaches the server wrapped as the one-element array ["P1"].
            Assert.Contains("AS_GetRecords(\"dsp\", -1, 0, \"SELECT 1\", [\"P1\"], null)", servidor.ToString());
        }

        [Fact]
        public void Falla_del_servidor_llega_como_COMException_con_su_mensaje()
        {
            object dataOut;
            // Without a login, the server's Log throws a FaultException, and its text arrives
            // unchanged as the COMException message.
            COMException ex = Assert.Throws<COMException>(() => kn.Generic(new object[] { "x" }, out dataOut));
            Assert.Equal("Sesion sin login: ejecute ProgramLogin primero", ex.Message);
        }

        [Fact]
        public void Conexion_perdida_reconecta_con_el_ultimo_login_y_solo_repite_las_lecturas()
        {
            Login("ana");
            ReiniciarServidor();
            object dataOut, owner = null, parametros = "P1";
            string error;
            int recs, errores;
            kn.AS_GetRecords("dsp", -1, out recs, 0, "SELECT 1", ref parametros, ref owner);
            // The restarted host forces a reconnect: the last credentials are replayed through
            // ProgramLogin on the line directly before the read. Removing "\r" makes the match
            // independent of the platform's line endings.
            Assert.Contains("ProgramLogin([\"ana\", \"clave\"])\nAS_GetRecords(", servidor.ToString().Replace("\r", ""));

            // Si la conexion cae despues de que el servidor recibio la sentencia o el Delta, no se reenvian.
            servidor.Cortar = "EjecutarSQL(";
            // The call is cut after the server logged it, and it fails with the session-expired
            // text instead of being sent again.
            COMException ex = Assert.Throws<COMException>(() => kn.EjecutarSQL(new object[] { "INSERT 1" }, out dataOut, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            servidor.Cortar = "AS_ApplyUpdates(";
            Assert.Throws<COMException>(() => kn.AS_ApplyUpdates("dsp", new byte[] { 1 }, -1, out errores, ref owner));
            // Each pattern matches once, proving that neither write reached the server twice.
            // "INSERT 1" appears only in the call that was cut.
            Assert.Single(Regex.Matches(servidor.ToString(), "EjecutarSQL\\(\\[\"INSERT 1"));
            Assert.Single(Regex.Matches(servidor.ToString(), "AS_ApplyUpdates\\("));
            // Ya reconectado y con login, la siguiente llamada funciona.
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));

            // Si la conexion cae durante el login de la reconexion, la llamada no se repite sin login.
            ReiniciarServidor();
            // The host is restarted first, so the next call has to reconnect, and the cut lands on
            // the ProgramLogin of that reconnect.
            servidor.Cortar = "ProgramLogin(";
            // The read fails instead of being sent on a session with no login.
            Assert.Throws<COMException>(() => kn.AS_GetRecords("dsp", -1, out recs, 0, "SELECT 1", ref parametros, ref owner));
        }

        [Fact]
        public void Conexion_perdida_sin_reconexion_da_el_mensaje_de_sesion_vencida()
        {
            Login("ana");
            ReiniciarServidor();
            object dataOut;
            // After a restart, Generic is not retried the way AS_GetRecords is, and it fails with
            // the session-expired text.
            COMException ex = Assert.Throws<COMException>(() => kn.Generic(new object[] { "x" }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal_y_no_falla_sin_servidor()
        {
            Login("ana");
            kn.Dispose();
            object dataOut;
            // Once the client is disposed, every call fails with COMException.
            Assert.Throws<COMException>(() => kn.Generic(new object[] { "x" }, out dataOut));

            KNmDisce otro = new KNmDisce();
            otro.Set_Appserver("localhost", puerto.ToString());
            otro.ProgramLogin(new object[] { "ana" }, out dataOut, out string error);
            // With the host gone under a logged-in client, calls fail, and the Dispose that
            // follows must not throw.
            host.Abort();
            Assert.Throws<COMException>(() => otro.Generic(new object[] { "x" }, out dataOut));
            otro.Dispose();
        }
    }
}

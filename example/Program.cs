// Hace el papel del cliente COM: crea KNmDisceBD.KNmDisce, se conecta, da login y hace cada llamada una vez.
// Uso: mono Example.exe HOST PUERTO USUARIO CLAVE
using System;
using KNmDisceBD;

namespace Example
{
    /// <summary>
    /// Reads host, port, user and password from args[0] to args[3]; with fewer than four arguments
    /// the run ends in IndexOutOfRangeException. Returns 1 when login fails and 0 once every call
    /// has run.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmDisce kn = new KNmDisce();
            kn.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // User and password travel as a two-element object[]. The server's answer comes back
            // in dataOut as a plain object, so Texto formats it for printing.
            int login = kn.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Texto(dataOut));
            // Both checks are needed because, as the tests show, ProgramLogin with no server
            // reachable still returns 0, and only the error text reports the failure.
            if (login != 0 || !string.IsNullOrEmpty(error))
            {
                Console.WriteLine("Error: " + error);
                return 1;
            }

            Console.WriteLine("Generic: " + kn.Generic(new object[] { "consulta", 1 }, out dataOut) + " " + Texto(dataOut));
            Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
            kn.ActualizarSalidas("NOM001");
            Console.WriteLine("ActualizarSalidas: hecho");
            // Passes an empty parameter string, user type "A" and the login user as the user code.
            // The tests show the result as one path per program name, such as "A/ana/NOM001".
            kn.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "A", args[2], out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(dataOut));
            Console.WriteLine("GenerarRMT: " + kn.GenerarRMT(new object[] { "RMT", 2026 }));
            kn.AsignaEmpresa(new object[] { "EMP01" });
            Console.WriteLine("AsignaEmpresa: hecho");
            Console.WriteLine("EjecutarSQL: " + kn.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error) + " " + Texto(dataOut) + " " + error);

            // KNmDisce also implements Midas.IAppServer. The remaining calls go through that
            // interface and pass the same owner object by ref to each one.
            Midas.IAppServer midas = kn;
            object owner = "dueno";
            int errores, recs;
            Console.WriteLine("AS_ApplyUpdates: " + Texto(midas.AS_ApplyUpdates("dspEmpleados", new byte[] { 1, 2, 3 }, -1, out errores, ref owner)) + " errores " + errores);
            Console.WriteLine("AS_GetProviderNames: " + Texto(midas.AS_GetProviderNames()));
            Console.WriteLine("AS_GetParams: " + Texto(midas.AS_GetParams("dspEmpleados", ref owner)));
            // The tests show that DBNull.Value sent as Params reaches the server as a one-element
            // array holding an empty string, and comes back through the ref as "".
            object parametros = DBNull.Value;
            Console.WriteLine("AS_GetRecords: " + Texto(midas.AS_GetRecords("dspEmpleados", -1, out recs, 0, null, ref parametros, ref owner)) + " recs " + recs);
            Console.WriteLine("AS_DataRequest: " + Texto(midas.AS_DataRequest("dspEmpleados", DBNull.Value)));
            Console.WriteLine("AS_RowRequest: " + Texto(midas.AS_RowRequest("dspEmpleados", new byte[] { 4, 5 }, 1, ref owner)));
            // Reset because AS_GetRecords takes parametros by ref and may have replaced it.
            parametros = "P1";
            midas.AS_Execute("dspEmpleados", "DELETE FROM EMPLEADOS WHERE 1 = 0", ref parametros, ref owner);
            Console.WriteLine("AS_Execute: hecho");

            kn.Dispose();
            return 0;
        }

        /// <summary>
        /// Formats results for the console. An object[] is formatted recursively inside brackets,
        /// and a byte[] becomes hex pairs joined by dashes, so new byte[] { 1, 2, 3 } gives
        /// 01-02-03. DBNull and null are printed by name.
        /// </summary>
        private static string Texto(object valor)
        {
            if (valor is object[]) return "[" + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + "]";
            if (valor is byte[]) return BitConverter.ToString((byte[])valor);
            if (valor is DBNull) return "DBNull";
            return valor == null ? "null" : valor.ToString();
        }
    }
}

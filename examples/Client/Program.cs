// Does the COM client's part: creates the bridge, points it at the application server, signs in
// and makes a few calls. Usage: Client.exe HOST PORT USER
using System;

using Kactus.Bridge;

namespace Client
{
    public class Program
    {
        /// <summary>
        /// Expects HOST, PORT and USER as args[0..2] and returns 1 when the sign-in result is
        /// nonzero, otherwise 0.
        /// </summary>
        public static int Main(string[] args)
        {
            AppServerBridge bridge = new AppServerBridge();
            bridge.Set_Appserver(args[0], args[1]);

            object data;
            string error;
            // The user name goes in as a one-element object array, and a nonzero result counts as
            // failure.
            int login = bridge.ProgramLogin(new object[] { args[2] }, out data, out error);
            Console.WriteLine("ProgramLogin: {0} '{1}'", login, error);
            if (login != 0) return 1;

            int recsOut;
            object parameters = "";
            object ownerData = null;
            // Reads the result as an object[] whose third element is itself an object[], so its
            // Length is printed.
            object[] records = (object[])bridge.AS_GetRecords("Empleados", -1, out recsOut, 0, "select * from empleados", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: {0} {1} {2} ({3} registros)", records[0], records[1], ((object[])records[2]).Length, recsOut);

            object sqlOut;
            // The SQL text is wrapped in a one-element object array, and sqlOut is read back as an
            // object[] whose first element is shown.
            int sql = bridge.EjecutarSQL(new object[] { "update empleados set activo = 1" }, out sqlOut, out error);
            Console.WriteLine("EjecutarSQL: {0} {1} '{2}'", sql, ((object[])sqlOut)[0], error);

            Console.WriteLine("BuscarFechaServidor: {0}", bridge.BuscarFechaServidor());

            bridge.Dispose();
            return 0;
        }
    }
}

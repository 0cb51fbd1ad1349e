// Does the COM client's part: connects, logs in, reads the server date and the providers, applies
// one row to the first provider and reads its records back.
// Usage: mono Example.exe HOST PORT USER PASSWORD
using System;
using ComBridge;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new ComAppServer())
            {
                IComAppServer bridge = server;
                Midas.IAppServer midas = server;
                bridge.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                var result = bridge.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                if (result != 0) return;

                Console.WriteLine("Fecha del servidor: " + bridge.BuscarFechaServidor());
                var providers = ((string)midas.AS_GetProviderNames()).Split(',');
                Console.WriteLine("Proveedores: " + string.Join(", ", providers));

                int errorCount, recsOut;
                object ownerData = null, prms = DBNull.Value;
                midas.AS_ApplyUpdates(providers[0], new object[] { new object[] { 1, "a" } }, 0, out errorCount, ref ownerData);
                var records = (object[])midas.AS_GetRecords(providers[0], -1, out recsOut, 0, null, ref prms, ref ownerData);
                foreach (object[] row in records)
                    Console.WriteLine("Registro: " + string.Join(", ", row));
            }
        }
    }
}

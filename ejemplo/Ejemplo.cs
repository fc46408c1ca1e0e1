/*
 * Command-line client that connects to the application server at args[0] and port args[1] and logs
 * in with args[2] and args[3]. On success it prints the server date and runs each further argument
 * as SQL, printing the result code, the error and every row. It needs at least four arguments.
 */
using System;
using System.Linq;
using KGnPapaiBD;

namespace Ejemplo
{
    /// <summary>
    /// Hace de cliente COM: Ejemplo.exe servidor puerto usuario clave [sql …]
    /// </summary>
    public static class Programa
    {
        public static void Main(string[] args)
        {
            var papai = new KGnPapai();
            papai.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            int res = papai.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + res + " " + string.Join(" ", (object[])datos) + " " + error);
            // Only login code 0 goes on to the date and SQL; any other code goes straight to
            // Dispose.
            if (res == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + papai.BuscarFechaServidor());
                foreach (string sql in args.Skip(4))
                {
                    res = papai.EjecutarSQL(new object[] { sql }, out datos, out error);
                    Console.WriteLine("EjecutarSQL: " + res + " " + error);
                    foreach (object fila in (object[])datos)
                        Console.WriteLine(fila);
                }
            }
            papai.Dispose();
        }
    }
}

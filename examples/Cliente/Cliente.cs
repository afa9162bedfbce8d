// Example: does the Delphi client's part. Loads KNmNivel, points it at the application server,
// logs in and asks for the server's date. Arguments: servidor puerto usuario clave
using System;
using KNmNivelBD;

namespace Cliente
{
    class Cliente
    {
        static void Main(string[] args)
        {
            KNmNivel objNivel = new KNmNivel();
            // Needs four arguments in order servidor puerto usuario clave; fewer throw
            // IndexOutOfRangeException here or at login.
            objNivel.Set_Appserver(args[0], args[1]);
            object objDatos;
            string pStError;
            int vlrRetorno = objNivel.ProgramLogin(new object[] { args[2], args[3] }, out objDatos, out pStError);
            Console.WriteLine("ProgramLogin: " + vlrRetorno);
            // An array is joined with commas so its elements print instead of its type name.
            Console.WriteLine("Datos: " + (objDatos is object[] ? string.Join(",", (object[])objDatos) : objDatos));
            Console.WriteLine("Error: " + pStError);
            // The server date is asked for only when login returns 0.
            if (vlrRetorno == 0)
            {
                Console.WriteLine("Fecha del servidor: " + objNivel.BuscarFechaServidor());
            }
            objNivel.Dispose();
        }
    }
}

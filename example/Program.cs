/*
 * Runs one session against the application service given on the command line: it logs in, creates
 * and fills the clientes table with bound SQL, reads the table back through AS_GetRecords, prints
 * the server date and disposes the client. Login must come first, because the service refuses the
 * other calls on a session that has not logged in.
 */
using System;
using KNmCendoBD;
//----------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------
namespace Example
{
    /// <summary>
    /// Plays the calling client: Example.exe BASE_ADDRESS SERVICE USER PASSWORD
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            KNmCendo server = new KNmCendo();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
            {
                Console.WriteLine("Login refused: " + error);
                return 1;
            }
            // On success the returned array holds the user name that was sent, as its first
            // element.
            Console.WriteLine("Logged in as " + ((object[])dataOut)[0]);

            int res = server.EjecutarSQL(new object[] { "CREATE TABLE clientes (codigo INTEGER, nombre TEXT)" }, out dataOut, out error);
            Console.WriteLine("CREATE TABLE: " + res + " " + error);
            // Values after the SQL text bind in order to @p1 through @p4, so this inserts the rows
            // (1, Ana) and (2, Luis).
            res = server.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, "Luis" }, out dataOut, out error);
            Console.WriteLine("INSERT: " + res + " " + error);

            int recsOut;
            object param = DBNull.Value, ownerData = null;
            // A count of -1 asks for every row, and the empty command text reads the whole
            // clientes table; recsOut receives the number of rows, here 2.
            object packet = server.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref param, ref ownerData);
            Console.WriteLine(recsOut + " rows in clientes:");
            Console.WriteLine(packet);

            Console.WriteLine("Server date: " + server.BuscarFechaServidor());
            server.Dispose();
            return 0;
        }
    }
}

/*
 * Logs in through KNmNoema to the server named by the first two arguments with the user and
 * password from the next two, prints the server's date, runs each later argument as SQL, then
 * records an output for program code EXAMPLE and disposes the component.
 */
using System;
using KNmNoemaBD;

/// <summary>
/// Does the desktop application's part, as there is no COM here:
/// Example.exe HOST PORT USER PASSWORD [SQL ...]
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        KNmNoema noema = new KNmNoema();
        noema.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int result = noema.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + result + " [" + Text(dataOut) + "] " + error);
        Console.WriteLine("BuscarFechaServidor: " + noema.BuscarFechaServidor());
        // Statements start at index 4. With exactly four arguments, no SQL runs.
        for (int i = 4; i < args.Length; i++)
        {
            result = noema.EjecutarSQL(new object[] { args[i] }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL " + args[i] + ": " + result + " " + (result == 0 ? "[" + Text(dataOut) + "]" : error));
        }
        noema.ActualizarSalidas("EXAMPLE");
        noema.Dispose();
    }

    static string Text(object values)
    {
        // Arrays print as their items joined by commas. Anything else goes through
        // Convert.ToString, which turns null into an empty string.
        return values is object[] ? string.Join(", ", (object[])values) : Convert.ToString(values);
    }
}

// Does a COM client's part: Example.exe HOST PORT USER ROW...
using System;
using AppServerBridge;

class Program
{
    static void Main(string[] args)
    {
        AppServerProxy proxy = new AppServerProxy();
        // Set_Appserver comes before any other call; host and port are the first two arguments.
        proxy.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int login = proxy.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        // A return of 1 means the login was refused and error holds the reason; any other value
        // goes on.
        if (login == 1) return;

        int errorCount, recsOut;
        object ownerData = null, parameters = "";
        // Each argument from the fourth on is sent as one row of the provider Example.
        for (int i = 3; i < args.Length; i++)
            proxy.AS_ApplyUpdates("Example", args[i], 0, out errorCount, ref ownerData);
        object rows = proxy.AS_GetRecords("Example", -1, out recsOut, 0, "", ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords, " + recsOut + " rows:\n" + rows);
        Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
        proxy.Dispose();
    }
}

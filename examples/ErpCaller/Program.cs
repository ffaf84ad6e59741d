// Example: the calls an ERP program makes into EllaTro.Core, one per verb.
// mono ErpCaller.exe "<connection string>" print|direct|select|service <belgeTipi> [--id X] [--code X] [--design X] [--printer X]
using System;
using System.Data.SqlClient;
using EllaTro.Core;
using EllaTro.Core.Classes;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // Exit code 2 marks a usage error, here and for an unknown verb; a run that reaches the
        // end returns 0.
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: ErpCaller.exe \"<connection string>\" print|direct|select|service <belgeTipi> [--id X] [--code X] [--design X] [--printer X]");
            return 2;
        }
        string Option(string name)
        {
            var index = Array.IndexOf(args, name);
            // An option counts only after the three positional arguments, so none of them is read
            // as a flag. A flag given last, with no value, yields null.
            return index > 2 && index + 1 < args.Length ? args[index + 1] : null;
        }

        using (var connection = new SqlConnection(args[0]))
        {
            connection.Open();
            // The connection is opened first, and the same one is set for both fields.
            EllaTroMain.Conn = connection;
            EllaTroMain.ErpConn = connection;
            var belgeTipi = args[2];
            switch (args[1])
            {
                case "print":
                    EllaTroMain.Print(belgeTipi, id: Option("--id"), code: Option("--code"));
                    break;
                case "direct":
                    EllaTroMain.PrintDirect(belgeTipi, id: Option("--id"), code: Option("--code"), designName: Option("--design"), printerName: Option("--printer"));
                    break;
                case "select":
                    EllaTroMain.PrintSelectPrinter(belgeTipi, id: Option("--id"), code: Option("--code"));
                    break;
                case "service":
                    new PrintService(connection).Print(belgeTipi, new PrintParameters { Id = Option("--id"), Code = Option("--code") });
                    break;
                default:
                    Console.Error.WriteLine("unknown verb: " + args[1]);
                    return 2;
            }
        }
        return 0;
    }
}

// Stand-in for the ERP's SQL Server: listens on 127.0.0.1 and hands the SQL to a SQLite file.
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: mono SqlServerStandIn.exe <database.sqlite> [port, default 1433]");
                return 2;
            }
            var server = new TdsServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 1433);
            server.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:{0}, SQLite file {1}", server.Port, server.DatabasePath);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

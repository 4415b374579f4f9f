// Stands in for SQL Server: starts the TDS endpoint on 127.0.0.1 that runs T-SQL on SQLite files.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    internal static class Program
    {
        /// <summary>
        /// SqlServer.exe [port] [data folder]; or the environment variables SQLSERVER_PORT and SQLSERVER_DATA.
        /// Each database is one SQLite file &lt;data folder&gt;/&lt;name&gt;.sqlite. Port 0 takes a free port.
        /// </summary>
        private static int Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433";
            string data = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSERVER_DATA") ?? "SqlServerData";
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
            listener.Start();
            Console.WriteLine("SqlServer listening on 127.0.0.1:{0}, data folder {1}", ((IPEndPoint)listener.LocalEndpoint).Port, data);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => new TdsConnection(client, data).Run());
                t.IsBackground = true;
                t.Start();
            }
        }
    }
}

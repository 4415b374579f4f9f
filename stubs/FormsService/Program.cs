// Stands in for the product's forms web service (exchangePAMWS), which 006 FormsPublisher downloads its forms from:
// GET /exchangePAMWS/GetForm.aspx?FORM=<name> answers the file <forms folder>/<name>.oft, 404 when there is none.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace FormsService
{
	internal static class Program
	{
		/// <summary>
		/// FormsService.exe [port] [forms folder]: listens on 127.0.0.1 (port 0 takes a free port, printed on the
		/// first line) until Ctrl+C; the forms folder defaults to the eight forms shipped beside the exe (forms/).
		/// Each request is printed as its status and URL.
		/// </summary>
		private static int Main(string[] args)
		{
			int port = int.Parse(args.Length > 0 ? args[0] : "80");
			string forms = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "forms"));
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("FormsService listening on 127.0.0.1:{0}, forms folder {1}", port, forms);
			Console.Out.Flush();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string form = context.Request.QueryString["FORM"];
				string file = form == null ? null : Path.Combine(forms, form + ".oft");
				if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/exchangePAMWS/GetForm.aspx" && File.Exists(file))
				{
					byte[] oft = File.ReadAllBytes(file);
					context.Response.ContentLength64 = oft.Length;
					context.Response.OutputStream.Write(oft, 0, oft.Length);
				}
				else
				{
					context.Response.StatusCode = 404;
				}
				Console.WriteLine("{0} {1}", context.Response.StatusCode, context.Request.RawUrl);
				Console.Out.Flush();
				context.Response.Close();
			}
		}
	}
}

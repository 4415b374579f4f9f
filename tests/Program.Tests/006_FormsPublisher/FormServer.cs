using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OpenMcdf;

namespace Program.Tests.FormsPublisher
{
    /// <summary>
    /// The forms web service on 127.0.0.1: GET /exchangePAMWS/GetForm.aspx?FORM=&lt;name&gt; answers a tiny
    /// .oft (a compound file holding only PR_MESSAGE_CLASS) for the names it serves, 404 otherwise.
    /// </summary>
    internal sealed class FormServer : IDisposable
    {
        public static readonly string[] Forms =
        {
            "PamMessage", "PamMessage.Replied", "PamMessage.Forwarded", "PamMessage.Document", "PamMessage.Post",
            "IPM.Appointment", "IPM.Contact", "IPM.Task",
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> served;
        public readonly List<string> Requested = new List<string>();
        public readonly string Host;

        public FormServer(params string[] served)
        {
            this.served = new HashSet<string>(served.Length > 0 ? served : Forms);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.Host = "127.0.0.1:" + port;
            this.listener.Prefixes.Add("http://" + this.Host + "/");
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public string Url { get { return "http://" + this.Host + "/exchangePAMWS/GetForm.aspx"; } }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try { context = this.listener.GetContext(); }
                catch (Exception) { return; }
                string form = context.Request.QueryString["FORM"];
                lock (this.Requested) this.Requested.Add(form);
                if (context.Request.Url.AbsolutePath == "/exchangePAMWS/GetForm.aspx" && form != null && this.served.Contains(form))
                {
                    byte[] oft = Template(form.StartsWith("IPM.") ? form + ".Test" : "IPM.Note." + form);
                    context.Response.ContentLength64 = oft.Length;
                    context.Response.OutputStream.Write(oft, 0, oft.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public static byte[] Template(string messageClass)
        {
            using (var memory = new MemoryStream())
            {
                using (var root = RootStorage.Create(memory, OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen))
                using (var stream = root.CreateStream("__substg1.0_001A001F"))
                {
                    byte[] value = Encoding.Unicode.GetBytes(messageClass);
                    stream.Write(value, 0, value.Length);
                }
                return memory.ToArray();
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}

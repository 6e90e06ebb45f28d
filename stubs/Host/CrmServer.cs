// Stand-in of the CRM that takes the contact posts: a plain HTTP listener on 127.0.0.1 that
// takes the form-encoded POST of /_prog/contacts/add.php, records the form and answers "OK" when
// it holds an email with an "@", a form code and submitted=1, else "ERROR".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Host
{
    public class CrmServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<NameValueCollection> received = new List<NameValueCollection>();
        public readonly string Url;

        /// <summary>
        /// Listens on the port, or on a free one when port is 0.
        /// </summary>
        public CrmServer(int port)
        {
            if (port == 0)
                port = FreePort();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The forms received so far, oldest first.
        /// </summary>
        public NameValueCollection[] Received
        {
            get { lock (received) return received.ToArray(); }
        }

        public event Action<NameValueCollection, string> Posted;

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string answer = "ERROR";
                int status = 404;
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/_prog/contacts/add.php")
                {
                    NameValueCollection form;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                    lock (received)
                        received.Add(form);
                    status = 200;
                    if ((form["email"] ?? "").Contains("@") && !string.IsNullOrEmpty(form["code"]) && form["submitted"] == "1")
                        answer = "OK";
                    Posted?.Invoke(form, answer);
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}

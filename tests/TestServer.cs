/*
 * Gives tests a real HTTP endpoint on a free loopback port. A background thread answers each
 * request with the public reply fields as they are when that request arrives, so tests steer the
 * next answer by changing IpReply, UpdateReply, UpdateStatus or Password between calls, and they
 * read Updates to see what was sent. Disposing closes the listener, which ends the serving loop.
 * The assembly attribute stops test classes from running in parallel, so the tests that swap the
 * logger of the shared Log singleton don't interfere with each other.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwoDnsClient.Tests
{
    /// <summary>
    /// Stands in for the IP lookup server (any path) and the update server (/update, Basic
    /// authentication) on 127.0.0.1, answering with the replies that the test sets.
    /// </summary>
    class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public string IpReply = "{\"IP\": \"203.0.113.5\"}";
        public string UpdateReply = "good 203.0.113.5";
        public int UpdateStatus = 200;
        public string Password = "secret";
        public readonly List<string> Updates = new List<string>();     // "user query" of each update

        public TestServer()
        {
            // Binding to port 0 lets the operating system pick a free port; the probe is stopped
            // again so the HttpListener can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            listener.Prefixes.Add(Url);
            // Only /update demands Basic authentication, so context.User is set there, while the
            // IP lookup path stays anonymous.
            listener.AuthenticationSchemeSelectorDelegate = request =>
                request.Url.AbsolutePath == "/update" ? AuthenticationSchemes.Basic : AuthenticationSchemes.Anonymous;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, and that ends the
                    // thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Any path other than /update gets the IP reply.
                string reply = IpReply;
                if (context.Request.Url.AbsolutePath == "/update")
                {
                    HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)context.User.Identity;
                    // Locked because this thread fills the list while the test thread reads it.
                    lock (Updates)
                        Updates.Add(identity.Name + " " + context.Request.Url.Query);
                    // A wrong password gives 401 whatever UpdateStatus says; in both cases
                    // UpdateReply is the body.
                    context.Response.StatusCode = identity.Password == Password ? UpdateStatus : 401;
                    reply = UpdateReply;
                }
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public DnsUpdater CreateUpdater()
        {
            // The lookup goes to /ip, which the server answers like any path other than /update.
            return new DnsUpdater(Url + "ip", Url + "update");
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}

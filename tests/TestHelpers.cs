using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CMS.Tests
{
    /// <summary>
    /// Tests that read the site's settings: xunit gives the test domain a base directory without
    /// the trailing separator that a hosted site's has, and the code appends "bin\\" to it.
    /// </summary>
    public abstract class SiteTest
    {
        static SiteTest()
        {
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            if (!setup.ApplicationBase.EndsWith("/")) setup.ApplicationBase += "/";
        }

        /// <summary>
        /// A T in a hosted ASP.NET domain whose root is tests/ (its Web.config) and whose bin/ is the test build,
        /// laid out as the site is; System.Web takes over the configuration of a domain that has had an HttpContext.
        /// </summary>
        public static T Hosted<T>() where T : MarshalByRefObject
        {
            string root = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')) + "/";
            return (T)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(T), "/", root);
        }
    }

    /// <summary>
    /// Serves the test's pages on 127.0.0.1 by path and query, also when it is asked as a proxy
    /// (an absolute address in the request line), so that the code's own host names reach it.
    /// </summary>
    public sealed class LocalWebServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();

        public LocalWebServer()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        string target = reader.ReadLine().Split(' ')[1];
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        if (target.StartsWith("http")) target = new Uri(target).PathAndQuery;
                        string page;
                        byte[] body = Encoding.UTF8.GetBytes(Pages.TryGetValue(target, out page) ? page : "not found");
                        byte[] head = Encoding.ASCII.GetBytes((page != null ? "HTTP/1.0 200 OK" : "HTTP/1.0 404 Not Found") +
                            "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                // Stopped by Dispose (or a broken request): a fault left to this thread would end the whole test run.
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// The mail that the debugging SMTP server started by test.sh printed (its file is SMTP_LOG).
    /// </summary>
    public static class SmtpLog
    {
        public static string WaitFor(string text)
        {
            string path = Environment.GetEnvironmentVariable("SMTP_LOG");
            for (int i = 0; i < 50; i++)
            {
                string log = File.Exists(path) ? File.ReadAllText(path) : "";
                if (log.Contains(text)) return log.Substring(log.LastIndexOf("---------- MESSAGE FOLLOWS ----------", log.IndexOf(text)));
                Thread.Sleep(100);
            }
            throw new TimeoutException("no mail with " + text + " in " + path);
        }
    }
}

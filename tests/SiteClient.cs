/*
 * Drives the test site over HTTP as one visitor. Get and Post both go through Send, which points
 * an HttpWebRequest at BaseUrl plus the path, attaches this instance's cookie container and turns
 * off redirects. Send then hands the request to the static Exchange, which writes any body and
 * reads the reply. Cookies set by earlier replies go out on later requests of the same instance,
 * so a new SiteClient starts with no session. Restart runs start.sh two directories above the test
 * binaries and blocks until the script exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace CMS.Tests
{
    /// <summary>
    /// A visitor of the site that test.sh started (CMS_SITE_URL): GET and POST with its cookies, no redirects followed.
    /// </summary>
    public class SiteClient
    {
        /// <summary>
        /// Falls back to a local port when CMS_SITE_URL is unset. Paths are appended as they are,
        /// so callers pass them with a leading slash.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("CMS_SITE_URL") ?? "http://127.0.0.1:18080";
        /// <summary>
        /// Owned by this instance and reused for every request it sends, which is how a sign-in
        /// carries over to later calls.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();

        public class Response
        {
            public int Status;
            /// <summary>
            /// Read from the Location header so tests can check where a 302 points, since redirects
            /// are not followed; null when the header is absent.
            /// </summary>
            public string Location;
            public string Body;
        }

        public Response Get(string path)
        {
            return Send("GET", path, null);
        }

        /// <summary>Posts a form: name, value, name, value...</summary>
        public Response Post(string path, params string[] form)
        {
            StringBuilder body = new StringBuilder();
            // Walks the arguments as name/value pairs, and a trailing name without a value is
            // dropped. For example ("a", "x y", "b", "1") gives "a=x%20y&b=1". An empty form gives
            // an empty body, which is still sent as a POST.
            for (int i = 0; i + 1 < form.Length; i += 2)
                body.Append(i == 0 ? "" : "&").Append(Uri.EscapeDataString(form[i])).Append('=').Append(Uri.EscapeDataString(form[i + 1]));
            return Send("POST", path, body.ToString());
        }

        private Response Send(string method, string path, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            request.Method = method;
            // With no proxy, requests go straight to the site.
            request.Proxy = null;
            // Keeps a 302 as the reply itself, so tests can check the status and Location.
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            return Exchange(request, "application/x-www-form-urlencoded", form);
        }

        /// <summary>Sends the request with the body, if any, and reads its answer, whatever its status.</summary>
        public static Response Exchange(HttpWebRequest request, string contentType, string body)
        {
            // A two-minute limit, in milliseconds, for each request.
            request.Timeout = 120000;
            if (body != null)
            {
                request.ContentType = contentType;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                // The body has to be written before GetResponse is called.
                using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return new Response { Status = (int)response.StatusCode, Location = response.Headers["Location"], Body = reader.ReadToEnd() };
        }

        /// <summary>Starts the site again as the README says after the install wizard: bash start.sh.</summary>
        public static void Restart()
        {
            // The script runs in the directory two levels above the test assembly's base
            // directory.
            ProcessStartInfo start = new ProcessStartInfo("bash", "start.sh") { UseShellExecute = false, WorkingDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../..")) };
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                // A nonzero exit fails the calling test instead of letting it run against a site
                // that is down.
                if (process.ExitCode != 0) throw new InvalidOperationException("start.sh ended with " + process.ExitCode);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;

namespace CMS.Tests
{
    /// <summary>
    /// Debian's headless Chromium, driven through chromedriver's WebDriver protocol, on the site that test.sh started:
    /// it fills a page's form and clicks its submit button, so the form's own markup and script decide what is sent.
    /// </summary>
    public sealed class Browser : IDisposable
    {
        private const string ElementKey = "element-6066-11e4-a52e-4f735466cecf";
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private readonly Process driver;
        private readonly string driverUrl, profile = Path.Combine(Path.GetTempPath(), "cms-browser-" + Guid.NewGuid().ToString("N"));
        private readonly string session;

        public Browser()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            driver = Process.Start(new ProcessStartInfo("chromedriver", "--silent --port=" + port) { UseShellExecute = false });
            driverUrl = "http://127.0.0.1:" + port;
            for (int i = 0; i < 100; i++)
            {
                try { Send("GET", "/status", null); break; }
                catch (WebException) { Thread.Sleep(100); }
            }
            string[] args = { "--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking",
                "--disable-component-update", "--disable-sync", "--user-data-dir=" + profile };
            object options = new Dictionary<string, object> { { "goog:chromeOptions", new { binary = "/usr/bin/chromium", args } } };
            session = (string)((Dictionary<string, object>)Send("POST", "/session", new { capabilities = new { alwaysMatch = options } })["value"])["sessionId"];
        }

        /// <summary>A browser signed in as the root user through the sign-in form.</summary>
        public static Browser SignedIn()
        {
            Browser browser = new Browser();
            browser.Open("/Account/Login");
            browser.Submit("/Account/Login", "UserName", InstalledSite.Root, "Password", InstalledSite.RootPassword);
            return browser;
        }

        public void Open(string path)
        {
            Command("url", new { url = SiteClient.BaseUrl + path });
        }

        /// <summary>The address of the page the browser shows.</summary>
        public string Url
        {
            get { return new Uri((string)Send("GET", "/session/" + session + "/url", null)["value"]).PathAndQuery; }
        }

        /// <summary>The text of the page the browser shows.</summary>
        public string Text
        {
            get { return (string)Command("execute/sync", new { script = "return document.body.innerText", args = new object[0] }); }
        }

        /// <summary>
        /// Types the values into the fields of the shown page's form with that action (name, value...; a name given again is its
        /// next field), clicks the form's submit button and returns the text of the page that the click leads to, once it has
        /// loaded; after a minute with no new page, the text of the page the browser shows.
        /// </summary>
        public string Submit(string action, params string[] fields)
        {
            return Submit(TimeSpan.FromMinutes(1), action, fields);
        }

        /// <summary>As Submit, waiting at most that long for the new page (a form the browser does not send leads to none).</summary>
        public string Submit(TimeSpan wait, string action, params string[] fields)
        {
            // The shown page is marked, so that the new page is told from it.
            const string fill = "window.cmsFormPage = true; var form = document.querySelector('form[action=\"' + arguments[0] + '\"]'), seen = {};" +
                "for (var i = 0; i + 1 < arguments[1].length; i += 2) { var name = arguments[1][i], n = seen[name] = (seen[name] || 0) + 1;" +
                "  form.querySelectorAll('[name=\"' + name + '\"], [id=\"' + name + '\"]')[n - 1].value = arguments[1][i + 1]; }" +
                "return form.querySelector('[type=submit]');";
            Dictionary<string, object> button = (Dictionary<string, object>)Command("execute/sync", new { script = fill, args = new object[] { action, fields } });
            Command("element/" + button[ElementKey] + "/click", new { });
            const string loaded = "return window.cmsFormPage || document.readyState != 'complete' ? null : document.body.innerText";
            for (Stopwatch waited = Stopwatch.StartNew(); waited.Elapsed < wait; Thread.Sleep(100))
            {
                try
                {
                    string text = (string)Command("execute/sync", new { script = loaded, args = new object[0] });
                    if (text != null) return text;
                }
                catch (InvalidOperationException) { } // the page went while the script ran
            }
            return Text;
        }

        private object Command(string command, object body)
        {
            return Send("POST", "/session/" + session + "/" + command, body)["value"];
        }

        private Dictionary<string, object> Send(string method, string path, object body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(driverUrl + path);
            request.Method = method;
            request.Proxy = null;
            SiteClient.Response response = SiteClient.Exchange(request, "application/json", body == null ? null : Json.Serialize(body));
            Dictionary<string, object> answer = Json.Deserialize<Dictionary<string, object>>(response.Body);
            if (response.Status != 200) throw new InvalidOperationException("WebDriver " + path + ": " + Json.Serialize(answer["value"]));
            return answer;
        }

        public void Dispose()
        {
            try { if (session != null) Send("DELETE", "/session/" + session, null); }
            finally
            {
                driver.Kill();
                driver.Dispose();
                try { Directory.Delete(profile, true); } catch (IOException) { }
            }
        }
    }
}

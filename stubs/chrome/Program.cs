// Stands in for Google Chrome, the default browser the add-in launches (ChromeBrowser.cs):
// takes the url from `--app="…"`, `--new-window "…"` or `--single-argument …` (other switches
// are ignored), fetches it, follows redirects with its own cookies, and exits. It runs no
// script and shows no window. When the environment variable CHROME_STANDIN_LOG names a file,
// one line per response is appended to it: "<status> <url>".
using System;
using System.IO;
using System.Net;

namespace ChromeStandIn
{
    /// <summary>
    /// Fetches the url found in the arguments, following redirects with its own cookies. It exits
    /// with 1 on a network error, too many redirects or a final status of 400 or more, else 0.
    /// Unlike Chrome, it runs no script, shows nothing and does not stay open.
    /// </summary>
    public static class Program
    {
        private const int MaxRedirects = 20;

        public static int Main(string[] args)
        {
            var url = FindUrl(args);
            if (url == null)
            {
                Console.Error.WriteLine("chrome: no url in the arguments");
                return 2;
            }

            var cookies = new CookieContainer();
            var uri = new Uri(url);
            for (var hop = 0; hop <= MaxRedirects; hop++)
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowAutoRedirect = false;
                request.CookieContainer = cookies;
                request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0.0.0 Safari/537.36 (stand-in)";

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                catch (WebException ex)
                {
                    Console.Error.WriteLine("chrome: " + uri + ": " + ex.Message);
                    Log("ERR " + uri);
                    return 1;
                }

                using (response)
                {
                    var status = (int)response.StatusCode;
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        reader.ReadToEnd();
                    }
                    Log(status + " " + uri);
                    Console.WriteLine(status + " " + uri);

                    var location = response.Headers["Location"];
                    if (status >= 300 && status < 400 && !string.IsNullOrEmpty(location))
                    {
                        uri = new Uri(uri, location);
                        continue;
                    }
                    return status < 400 ? 0 : 1;
                }
            }

            Console.Error.WriteLine("chrome: too many redirects");
            return 1;
        }

        private static string FindUrl(string[] args)
        {
            string url = null;
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg.StartsWith("--app=", StringComparison.Ordinal))
                {
                    url = arg.Substring("--app=".Length);
                }
                else if ((arg == "--new-window" || arg == "--single-argument") && i + 1 < args.Length)
                {
                    url = args[++i];
                }
                else if (!arg.StartsWith("-", StringComparison.Ordinal))
                {
                    // Where several urls are given the last one wins, whereas Chrome opens each in
                    // its own tab.
                    url = arg;
                }
            }
            return url == null ? null : url.Trim().Trim('"');
        }

        private static void Log(string line)
        {
            var path = Environment.GetEnvironmentVariable("CHROME_STANDIN_LOG");
            if (!string.IsNullOrEmpty(path))
            {
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }
    }
}

// Stands in for SHDocVw (Internet Explorer driven over COM, ieframe.dll), which is not on these
// machines: an InternetExplorer that really fetches pages over HTTP(S) with its own cookies, raises
// BeforeNavigate2, DocumentComplete, NavigateError and OnQuit as Internet Explorer does, and quits
// when a loaded page's script calls window.close(). Only the members the add-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags,
        ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public delegate void DWebBrowserEvents2_NavigateErrorEventHandler(object pDisp, ref object URL, ref object Frame,
        ref object StatusCode, ref bool Cancel);

    public delegate void DWebBrowserEvents2_OnQuitEventHandler();

    /// <summary>
    /// One Internet Explorer window. Navigate2 queues the navigation and returns at once; a
    /// background thread fetches the queued pages one at a time, in order, and raises the events on
    /// the thread that created the window when it has a synchronization context (the Windows Forms
    /// UI thread, as COM events arrive), otherwise on that background thread.
    /// </summary>
    public class InternetExplorer
    {
        /// <summary>INET_E_RESOURCE_NOT_FOUND: the status Internet Explorer reports when no server answers.</summary>
        private const int InetResourceNotFound = unchecked((int)0x800C0005);
        private const int MaxRedirects = 20;
        private static int _lastHwnd;

        private readonly object _lock = new object();
        private readonly Queue<Request> _queue = new Queue<Request>();
        /// <summary>
        /// Each window keeps its own cookies here, while Internet Explorer windows share one cookie
        /// store.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly SynchronizationContext _context;
        private bool _working;
        private bool _quit;

        public InternetExplorer()
        {
            _context = SynchronizationContext.Current;
            // This is only a counter. No window is created, so the number is not a handle the
            // system knows.
            HWND = Interlocked.Increment(ref _lastHwnd);
            LocationURL = string.Empty;
            Document = new mshtml.HtmlPage(string.Empty, Quit);
            ShellWindows.Add(this);
        }

        public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public event DWebBrowserEvents2_NavigateErrorEventHandler NavigateError;
        public event DWebBrowserEvents2_OnQuitEventHandler OnQuit;

        /// <summary>
        /// These settings are only stored. No window is shown, sized or changed, unlike Internet
        /// Explorer.
        /// </summary>
        public bool Visible { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool MenuBar { get; set; }
        public int ToolBar { get; set; }
        public bool StatusBar { get; set; }
        public bool AddressBar { get; set; }

        /// <summary>The address of the page last loaded (after redirects); empty before the first.</summary>
        public string LocationURL { get; private set; }

        /// <summary>The page last loaded, as an mshtml.IHTMLDocument2.</summary>
        public object Document { get; private set; }

        /// <summary>True while a navigation is queued or being fetched.</summary>
        public bool Busy
        {
            get { lock (_lock) { return _working; } }
        }

        public string FullName
        {
            // This is a path under the application's base directory, not the place where Internet
            // Explorer is installed.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iexplore.exe"); }
        }

        public int HWND { get; private set; }

        /// <summary>
        /// Queues a navigation: a POST of PostData (byte[]) with the content type named in Headers
        /// ("name: value" lines) when PostData holds bytes, a GET otherwise.
        /// </summary>
        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            // Flags and TargetFrameName are ignored here. In Internet Explorer they can, for
            // example, send the page to a new window or to a named frame.
            var request = new Request
            {
                Url = Convert.ToString(URL),
                Body = PostData as byte[],
                Headers = Headers as string
            };

            lock (_lock)
            {
                if (_quit)
                {
                    // What a COM call on a closed Internet Explorer gives: RPC_E_DISCONNECTED.
                    throw new COMException("The object invoked has disconnected from its clients.", unchecked((int)0x80010108));
                }

                _queue.Enqueue(request);
                if (!_working)
                {
                    _working = true;
                    new Thread(Work) { IsBackground = true, Name = "InternetExplorer stand-in" }.Start();
                }
            }
        }

        /// <summary>Drops the navigations not yet started.</summary>
        public void Stop()
        {
            lock (_lock)
            {
                // A navigation that is already being fetched goes on and still raises its events,
                // whereas Internet Explorer's Stop also cancels the one in progress.
                _queue.Clear();
            }
        }

        /// <summary>Loads the current address again (GET).</summary>
        public void Refresh()
        {
            if (!string.IsNullOrEmpty(LocationURL))
            {
                object url = LocationURL;
                object nothing = Type.Missing;
                Navigate2(ref url, ref nothing, ref nothing, ref nothing, ref nothing);
            }
        }

        /// <summary>Closes the window: pending navigations are dropped and OnQuit is raised, once.</summary>
        public void Quit()
        {
            lock (_lock)
            {
                if (_quit)
                {
                    return;
                }

                _quit = true;
                _queue.Clear();
            }

            ShellWindows.Remove(this);
            var handler = OnQuit;
            if (handler != null)
            {
                handler();
            }
        }

        private bool HasQuit
        {
            get { lock (_lock) { return _quit; } }
        }

        private void Work()
        {
            while (true)
            {
                Request next;
                lock (_lock)
                {
                    if (_quit || _queue.Count == 0)
                    {
                        _queue.Clear();
                        _working = false;
                        return;
                    }

                    next = _queue.Dequeue();
                }

                try
                {
                    Load(next);
                }
                catch (Exception ex)
                {
                    // An event handler's exception must not end the window's thread.
                    Console.Error.WriteLine("InternetExplorer stand-in: " + ex);
                }
            }
        }

        private void Load(Request request)
        {
            var url = request.Url;
            var body = request.Body;
            var headers = request.Headers;

            for (var hop = 0; hop <= MaxRedirects; hop++)
            {
                if (!RaiseBeforeNavigate2(url, body, headers))
                {
                    return;
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)CreateRequest(url, body, headers).GetResponse();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is NotSupportedException)
                {
                    Console.Error.WriteLine("InternetExplorer stand-in: " + url + ": " + ex.Message);
                    RaiseNavigateError(url, InetResourceNotFound);
                    return;
                }

                int status;
                string text;
                using (response)
                {
                    status = (int)response.StatusCode;
                    var location = response.Headers["Location"];
                    if (status >= 300 && status < 400 && !string.IsNullOrEmpty(location))
                    {
                        url = new Uri(response.ResponseUri, location).AbsoluteUri;
                        if (status != 307 && status != 308)
                        {
                            // As browsers do, a redirected POST becomes a GET.
                            body = null;
                            headers = null;
                        }

                        continue;
                    }

                    text = ReadText(response);
                }

                Document = new mshtml.HtmlPage(text, Quit);
                LocationURL = url;

                if (status >= 400)
                {
                    RaiseNavigateError(url, status);
                    return;
                }

                Raise(() =>
                {
                    object target = url;
                    var handler = DocumentComplete;
                    if (handler != null)
                    {
                        handler(this, ref target);
                    }
                });

                if (((mshtml.HtmlPage)Document).CallsWindowClose)
                {
                    Raise(Quit);
                }

                return;
            }

            RaiseNavigateError(url, InetResourceNotFound);
        }

        private HttpWebRequest CreateRequest(string url, byte[] body, string headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            request.AllowAutoRedirect = false;
            request.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko";
            request.Accept = "text/html, application/xhtml+xml, */*";
            request.Method = body != null ? "POST" : "GET";

            foreach (var line in (headers ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                var name = line.Substring(0, colon).Trim();
                var value = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    request.ContentType = value;
                }
                else if (name.Equals("Referer", StringComparison.OrdinalIgnoreCase))
                {
                    request.Referer = value;
                }
                else
                {
                    request.Headers[name] = value;
                }
            }

            if (body != null)
            {
                if (request.ContentType == null)
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                }

                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            return request;
        }

        private static string ReadText(HttpWebResponse response)
        {
            // No meta tag is read for the charset, as Internet Explorer would read one; only the
            // Content-Type header's charset counts here, and UTF-8 otherwise.
            var encoding = Encoding.UTF8;
            var contentType = response.ContentType ?? string.Empty;
            var charset = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (charset >= 0)
            {
                try
                {
                    encoding = Encoding.GetEncoding(contentType.Substring(charset + 8).Trim().Trim('"', ';'));
                }
                catch (ArgumentException)
                {
                }
            }

            using (var reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        private bool RaiseBeforeNavigate2(string url, byte[] body, string headers)
        {
            var cancel = false;
            Raise(() =>
            {
                var handler = BeforeNavigate2;
                if (handler != null)
                {
                    object target = url;
                    object flags = 0;
                    object frame = null;
                    object postData = body;
                    object headerText = headers;
                    handler(this, ref target, ref flags, ref frame, ref postData, ref headerText, ref cancel);
                }
            });

            return !cancel && !HasQuit;
        }

        private void RaiseNavigateError(string url, int status)
        {
            Raise(() =>
            {
                var handler = NavigateError;
                if (handler != null)
                {
                    object target = url;
                    object frame = null;
                    object statusCode = status;
                    var cancel = false;
                    // Any Cancel a handler sets is discarded here. In Internet Explorer it keeps
                    // the error page from being shown.
                    handler(this, ref target, ref frame, ref statusCode, ref cancel);
                }
            });
        }

        /// <summary>Runs an event on the window's thread, waiting for it; nothing once the window has quit.</summary>
        private void Raise(Action action)
        {
            Action guarded = () =>
            {
                if (!HasQuit)
                {
                    action();
                }
            };

            if (_context != null)
            {
                _context.Send(state => guarded(), null);
            }
            else
            {
                guarded();
            }
        }

        private class Request
        {
            public string Url;
            public byte[] Body;
            public string Headers;
        }
    }

    /// <summary>
    /// The open Internet Explorer windows (Shell.Application's window list), in the order opened.
    /// </summary>
    public class ShellWindows : IEnumerable
    {
        private static readonly List<InternetExplorer> Open = new List<InternetExplorer>();

        public int Count
        {
            get { lock (Open) { return Open.Count; } }
        }

        public IEnumerator GetEnumerator()
        {
            lock (Open)
            {
                return Open.ToArray().GetEnumerator();
            }
        }

        internal static void Add(InternetExplorer window)
        {
            lock (Open)
            {
                Open.Add(window);
            }
        }

        internal static void Remove(InternetExplorer window)
        {
            lock (Open)
            {
                Open.Remove(window);
            }
        }
    }
}

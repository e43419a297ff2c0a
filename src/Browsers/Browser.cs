/*
 * Abstract base for opening a URL in an external browser process through a local launch URL.
 * CallBrowser first makes sure the shared cookie container holds a session cookie, pre-logging in
 * if not. It then builds the launch URL with redirect parameters and this instance's random rxid,
 * optionally sends post data ahead by HTTP, and starts the process. For upload and "add" style
 * URLs it then polls a status URL every five seconds until the returned HTML has amIComplete set
 * to true, stores that page and raises OnClose. A static Pool tracks launched instances so
 * RemoveAll can quit them together. Subclasses supply only the command-line Arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using HtmlAgilityPack;
using System.Windows.Forms;

namespace EvnoVel.Browsers
{
    public abstract class Browser
    {
        // for checking if the browser is closed...
        private readonly string _id;
        /// <summary>
        /// Static and shared by every Browser instance.
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof(Browser));
        /// <summary>
        /// Holds every instance that has launched a process. CallBrowser adds to it after
        /// Process.Start, Quit(true) removes from it, and RemoveAll empties it.
        /// </summary>
        private static readonly HashSet<Browser> Pool = new HashSet<Browser>();

        /// <summary>
        /// Created only when CallBrowser decides to poll. Quit stops it so no further status checks
        /// are scheduled.
        /// </summary>
        private ATTimer _checkCloseTimer;
        /// <summary>
        /// Stays null until CheckIfCompleted sees a completed page, which it stores here whole.
        /// GetElementValue and GetScriptElementValue read from it.
        /// </summary>
        private string _responseContent;

        // self closing
        protected event CloseHandler OnClose;

        // if there is an error url calls, this will rasies
        protected event NavigateErrorHandler OnNavigateError;

        //if we want to check for uploads before calling an api...
        protected event CheckForUploadHandler OnCheckForUpload;

        /// <summary>
        /// When set, CallBrowser never polls for completion and raises OnClose right after
        /// launching. NorroroHome sets it and nothing clears it.
        /// </summary>
        private bool _isFireOffAndForget;

        /// <summary>
        /// Only the four-argument Navigate writes this, so the other overloads reuse whatever value
        /// was last set. When true it forces polling regardless of Url.
        /// </summary>
        private bool _hasUpload;
        /// <summary>
        /// Set by Quit and never cleared. From then on CheckIfCompleted neither sends a request nor
        /// restarts its timer.
        /// </summary>
        private bool _isQuitting;
        /// <summary>
        /// CallBrowser calls this only when ExecutablePath is not blank. It passes the finished
        /// launch URL and null postedData, so the result is the whole command line.
        /// </summary>
        protected abstract string Arguments(string url, Hashtable postedData); //must be properly escaped

        protected Browser(string exePath)
        {
            ExecutablePath = exePath;
            // This random id travels as rxid on the launch, start, posting and status requests,
            // which ties them all to this instance.
            _id = Utils.RandomString(10);
        }

        public int? Width { get; private set; }
        public int? Height { get; private set; }
        /// <summary>
        /// IsPollingForResults matches against this value and RaiseBrowserError reports it. Every
        /// Navigate, SendToNorroro and NorroroHome sets it before CallBrowser runs.
        /// </summary>
        public virtual string Url { get; private set; }
        /// <summary>
        /// Assigned by CallBrowser from Process.Start. It can be null when the shell reuses a
        /// running browser. Quit disposes it and sets it to null.
        /// </summary>
        protected Process Process { get; set; }
        /// <summary>
        /// When true, CreateRedirectPostdata adds rx2=1, and subclasses choose their full-window
        /// argument format.
        /// </summary>
        protected bool WindowIsFull { get; private set; }

        /// <summary>
        /// Null or blank makes CallBrowser start the URL itself, so the shell's registered handler
        /// opens it.
        /// </summary>
        protected string ExecutablePath { get; }

        public virtual void OpenNorroroOnline()
        {
            // Waits up to 4 seconds for the started process to exit and does not fail when it is
            // still running. Start gives no process when a running browser took the url.
            using (Process process = Process.Start(Constant.NorroroOnLine))
            {
                if (process != null)
                {
                    process.WaitForExit(4000);
                }
            }
        }

        // useful for testing
        public static int GetPoolCount()
        {
            return Pool.Count;
        }

        // if RXConnect was closed, then try to close all the browsers...
        // but DISABLE the auto closing...
        // b/c this will raise the OnClose event... (we don't want to trigger the call back)
        public static void RemoveAll()
        {
            // Quit(false) leaves Pool untouched, so the foreach below is not altered while it
            // enumerates. The set is emptied only afterwards.
            Logger.ExtendLog("pool count: " + Pool.Count);
            foreach (Browser browser in Pool)
            {
                browser.Quit(false);
            }

            Pool.Clear();
            Logger.ExtendLog("pool cleared.");

            // request last time to launchconnector to make sure
            // all the browsers launched by the connector are quit.
            var request = new HttpRequest();
            // Sends a final cleanup request to the launch URL; its response is ignored. A timer
            // built with AIFOManager.KillProcess and the request is stopped once the request
            // returns.
            var timeOutTimer = new ATTimer(AIFOManager.TimeOutInterval, AIFOManager.KillProcess, request);
            var url = AIFOManager.GetShortURL(Constant.LaunchDefaultBrowserUrl + "?cleanup=1");
            request.Request(url);
            timeOutTimer.Stop();
        }

        /// <summary>
        /// Only records the size. The subclasses shown override this to do nothing.
        /// </summary>
        public virtual void SetBrowserSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public virtual void NorroroHome(string loginUrl, string homePageUrl, string username, string password)
        {
            // The full-window style and fire-and-forget flag must be set before CallBrowser reads
            // them through CreateRedirectPostdata and IsPollingForResults.
            Url = homePageUrl;
            SetBrowserWindowStyle(true);

            _isFireOffAndForget = true;

            var login = new Hashtable(2)
            {
                ["username"] = username,
                ["password"] = password
            };
            // login is not null, so CallBrowser sends the credentials ahead through PostLargeData.
            // The launch URL is still marked rxg, and OnClose is raised right after launch.
            CallBrowser(loginUrl, homePageUrl, login);
        }

        /// <summary>
        /// Posts sendToNorroroPostData directly by HTTP rather than through a browser, then reads
        /// the HTML reply. A complete reply with no emails may show a confirmation. A complete
        /// reply that lists emails opens a browser on addContactNoteUrl. Anything else shows a
        /// failure message and quits.
        /// </summary>
        public virtual void SendToNorroro(string loginUrl, string sendToNorroroUrl, string addContactNoteUrl, Hashtable sendToNorroroPostData, Hashtable addContactNotePostData)
        {
            Url = sendToNorroroUrl;
            Logger.ExtendLog("About to send to norroro content: " + sendToNorroroUrl);

            var request = new HttpRequest();
            var timeOutTimer = new ATTimer(AIFOManager.TimeOutInterval, AIFOManager.KillProcess, request);
            var returnContent = request.Request(sendToNorroroUrl, BuildQueryString(sendToNorroroPostData));
            Logger.ExtendLog("About to send to norroro Return : " + returnContent);

            timeOutTimer.Stop();

            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(returnContent);

            var completeNode = doc.GetElementbyId("amIComplete");

            // A missing amIComplete element or a value other than "true" counts as failure.
            if (completeNode != null && completeNode.GetAttributeValue("value", "false") == "true")
            {
                // Reads both hidden fields by id. Assumes the reply carries both elements whenever
                // amIComplete is true.
                var resultEmails = doc.GetElementbyId("multiResultEmails").GetAttributeValue("value", string.Empty);
                var failedEmails = doc.GetElementbyId("failedEmails").GetAttributeValue("value", string.Empty);

                if (string.IsNullOrWhiteSpace(resultEmails) && string.IsNullOrWhiteSpace(failedEmails))
                {
                    // show successful insertion message.
                    if (AIFOManager.GetBoolAttribute(ConfigKey.ShowSendToNorroroConfirmation))
                    {
                        AIFOManager.DisplayConfirmForm();
                    }
                }
                else
                {
                    Logger.ExtendLog("About to add contact note: " + addContactNoteUrl);

                    Url = addContactNoteUrl;
                    // Failed emails come first, then a bar, then the result emails. For example,
                    // failed "x" and result "y|z" give "x|y|z", and failed "" with result "y"
                    // gives "|y".
                    var results =
                        // failedEmails first, in case of any error
                        (failedEmails ?? string.Empty) + "|"
                        // result email..., split by |
                        + (resultEmails ?? string.Empty);
                    // Hashtable.Add throws if the caller's table already holds an "Emadd" key.
                    addContactNotePostData.Add("Emadd", results);
                    CallBrowser(loginUrl, addContactNoteUrl, addContactNotePostData);
                }
            }
            else
            {
                Utils.ShowMessage(MessageResource.sendToNorroroFailureMessage, IconType.Icon_Info);

                Logger.BasicLog("ERROR SendToNorroro process unable to complete within time limit: " + sendToNorroroUrl);
                Quit();
            }
        }

        public virtual void Navigate(string loginUrl, string url, Hashtable postdata)
        {
            // Treats the call as having no upload, which clears any earlier _hasUpload.
            Navigate(loginUrl, url, postdata, false);
        }

        public virtual void NavigateGet(string loginUrl, string url)
        {
            // Null postdata makes CallBrowser use rxg and skip PostLargeData.
            Navigate(loginUrl, url, null, false);
        }

        public virtual void Navigate(string loginUrl, string url, Hashtable postdata, bool hasUpload)
        {
            Url = url;
            _hasUpload = hasUpload;
            CallBrowser(loginUrl, url, postdata);
        }

        public virtual void Navigate(string url)
        {
            Url = url;
            // A null login URL makes HasAspSession return false. Each such call therefore pre-logs
            // in against the default pre-login URL.
            CallBrowser(null, url, null);
        }

        public virtual void Navigate(string url, Hashtable postdata)
        {
            Url = url;
            CallBrowser(null, url, postdata);
        }

        public void AddCloseHandler(CloseHandler handler)
        {
            // Handlers add up. Each call adds one more subscriber, and Close invokes them all.
            OnClose += handler.Invoke;
        }

        public virtual void AddErrorHandler(NavigateErrorHandler handler)
        {
            OnNavigateError += handler.Invoke;
        }

        public virtual void AddCheckForUpload(CheckForUploadHandler handler)
        {
            OnCheckForUpload += handler.Invoke;
        }

        public virtual void Hide()
        {
        }

        //get payload from returning JSON
        public virtual string GetScriptElementValue(string elementId)
        {
            return _responseContent;
        }

        /// <summary>
        /// Parses the stored response as HTML each call. It returns null when no response is stored
        /// or no element has that id, and an empty string when the element lacks a value attribute.
        /// </summary>
        public virtual string GetElementValue(string elementId)
        {
            string val = null;

            if (!string.IsNullOrWhiteSpace(_responseContent))
            {
                var doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(_responseContent);

                var inputNode = doc.GetElementbyId(elementId);

                if (inputNode != null)
                {
                    val = inputNode.GetAttributeValue("value", string.Empty);
                }
            }

            return val;
        }

        public virtual void Show()
        {
        }

        // browsers don't have onclosed event... 
        // so responders will have to manually call the close event...
        public void Close()
        {
            // With no subscribers, nothing happens. CheckIfCompleted, the fire-and-forget path and
            // CallBrowser's failure path all end here.
            if (OnClose != null)
            {
                OnClose();
            }
        }

        public virtual void Quit()
        {
            // Also removes this instance from Pool.
            Quit(true);
        }

        // added the ability to disable auto removal...
        // when RXConnect refreshed... it won't remove the browser from the pool... 
        // which will later close the add-in...
        public virtual void Quit(bool shouldRemove)
        {
            // Set first, so a status-check tick that is already running does not schedule another.
            _isQuitting = true;

            if (_checkCloseTimer != null)
            {
                _checkCloseTimer.Stop();
            }

            if (Process != null)
            {
                try
                {
                    if (!Process.HasExited)
                    {
                        // A process with a main window is asked to close it and its handle is
                        // released. A process without one is killed outright.
                        if (Process.MainWindowHandle != IntPtr.Zero)
                        {
                            Process.CloseMainWindow();
                            Process.Close();
                        }
                        else
                        {
                            Process.Kill();
                        }
                    }
                }
                finally
                {
                    // Released and cleared even when the process calls throw, so a later Quit
                    // does not touch the same process again.
                    Process.Dispose();
                    Process = null;
                }
            }

            // RemoveAll passes false so its foreach over Pool is not disturbed.
            if (shouldRemove)
            {
                Remove();
            }
        }

        // allow the navigate error to be called from other instances...
        // task pane content loaded event is requiring this to show error message popup!
        public void BrowserNavigateError(object webBrowser, ref object url, ref object frame, ref object statusCode, ref bool cancel)
        {
            if (OnNavigateError != null)
            {
                OnNavigateError(webBrowser, ref url, ref frame, ref statusCode, ref cancel);
            }
        }

        /// <summary>
        /// Adds "&amp;" when the URL already has a query and "?" otherwise. For example, "h/p?a=1"
        /// with {k:"v w"} gives "h/p?a=1&amp;k=v+w". Null postdata returns the URL unchanged, and
        /// an empty table leaves a trailing "?".
        /// </summary>
        protected static string BuildUrl(string url, Hashtable postdata)
        {
            string newUrl;
            if (postdata != null)
            {
                var append = url.Contains("?") ? "&" : "?";
                newUrl = url + append + BuildQueryString(postdata);
            }
            else
            {
                newUrl = url;
            }

            return newUrl;
        }

        protected static string BuildQueryString(Hashtable postdata)
        {
            return BuildString(postdata, false);
        }

        public static string BuildPostString(Hashtable postdata)
        {
            return BuildString(postdata, true);
        }

        protected virtual void SetBrowserWindowStyle(bool isFull)
        {
            WindowIsFull = isFull;
        }

        protected void Add()
        {
            Pool.Add(this);
        }

        protected void Remove()
        {
            Pool.Remove(this);
        }

        protected void CheckForUpload()
        {
            if (OnCheckForUpload != null)
            {
                OnCheckForUpload();
            }
        }

        /// <summary>
        /// Copies every cookie the shared container holds for the URL into postData. The URL must
        /// be absolute for the Uri constructor. Hashtable.Add throws if a key equal to a cookie
        /// name is already present.
        /// </summary>
        protected void CookiesHeader(string url, ref Hashtable postData)
        {
            var cookieContainer = HttpRequest.CookieContainer;
            if (cookieContainer != null)
            {
                var uri = new Uri(url);
                var cookies = cookieContainer.GetCookies(uri);

                foreach (Cookie cookie in cookies)
                {
                    postData.Add(cookie.Name, cookie.Value);
                }
            }
        }

        /// <summary>
        /// Keys must be strings for the foreach cast. Only values are URL-encoded, and null values
        /// become empty. Pairs follow Hashtable enumeration order, not insertion order, and are
        /// joined with "&amp;". Null input gives an empty string.
        /// </summary>
        private static string BuildString(Hashtable postdata, bool isPost)
        {
            if (postdata == null)
            {
                return string.Empty;
            }

            var strList = new List<string>();
            foreach (string key in postdata.Keys)
            {
                var val = System.Web.HttpUtility.UrlEncode(postdata[key] != null ? postdata[key].ToString() : string.Empty);

                strList.Add(key + "=" + val);
            }

            return string.Join("&", strList.ToArray());
        }

        /// <summary>
        /// Builds the launch parameters: rx is the target with rxid appended, rxp or rxg marks post
        /// or get, rx2 marks full window, rxid names this instance, and cookies for the target come
        /// last.
        /// </summary>
        private Hashtable CreateRedirectPostdata(string finalDestinationUrl, bool isPost)
        {
            var id = AddIdToUrl(finalDestinationUrl);

            var ret = new Hashtable { { "rx", id } };

            var posting = isPost ? "rxp" : "rxg";
            ret.Add(posting, "1");

            if (WindowIsFull)
            {
                ret.Add("rx2", "1");
            }

            ret.Add("rxid", _id);

            CookiesHeader(id, ref ret);

            return ret;
        }

        private string AddIdToUrl(string url)
        {
            // "h/p" becomes "h/p?rxid=ID" and "h/p?a=1" becomes "h/p?a=1&rxid=ID". A URL that
            // already contains "rxid=" is returned as is, even if it holds a different id.
            return !url.Contains("rxid=") ? url + (url.Contains("?") ? "&" : "?") + "rxid=" + _id : url;
        }

        /// <summary>
        /// The order matters. The session check and the start request with this rxid come before
        /// launch, and large post data is sent before the browser opens the launch URL. Pool
        /// registration and polling follow launch. Any exception is logged, stops the timeout timer
        /// and raises OnClose, so subscribers still see an end.
        /// </summary>
        private void CallBrowser(string loginUrl, string callingUrl, Hashtable postdata)
        {
            //save details about the url
            var isPost = postdata != null;

            ATTimer timeOutTimer = null;
            try
            {
                //check for auth here
                //If the cookies are not valid then logon to Norroro once to get valid cookies.
                if (!HasAspSession(loginUrl))
                {
                    CompleteAspLogin(loginUrl);
                }

                // Decided before launch, because StartPollingRequest has to register the rxid
                // first.
                var checkClose = IsPollingForResults();
                if (checkClose)
                {
                    StartPollingRequest();
                }

                timeOutTimer = new ATTimer(AIFOManager.TimeOutInterval, AIFOManager.KillProcess, this);
                // The password is masked only where it appears as "&password=" followed by the
                // URL-encoded stored password.
                Logger.ExtendLog("calling " + callingUrl.Replace("&password=" + Utils.UrlEncode(AIFOManager.GetAttribute(UserKey.Password)), "&password=****"));

                // Fire-and-forget always marks the launch as rxg, even when postdata exists.
                var fireUrl = _isFireOffAndForget ?
                    // login, postdata mode
                    AIFOManager.GetURL(BuildUrl(Constant.LaunchDefaultBrowserUrl, CreateRedirectPostdata(callingUrl, false))) :
                    AIFOManager.GetURL(BuildUrl(Constant.LaunchDefaultBrowserUrl, CreateRedirectPostdata(callingUrl, isPost)));

                if (postdata != null)
                {
                    // Throws on a non-OK status, which sends control to the catch below before any
                    // process starts.
                    PostLargeData(fireUrl, postdata);
                }

                if (string.IsNullOrWhiteSpace(ExecutablePath))
                {
                    Process = Process.Start(fireUrl);
                }
                else
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = ExecutablePath,
                        Arguments = Arguments(fireUrl, null)
                    };
                    // set browser starts the browser window
                    // some default of windowstyle will be set "minimized"
                    // enforce normal mode...
                    startInfo.WindowStyle = ProcessWindowStyle.Normal;
                    // load the user profile for chrome
                    startInfo.LoadUserProfile = true;

                    Process = Process.Start(startInfo);
                }

                Add();

                timeOutTimer.Stop();

                if (checkClose)
                {
                    Logger.ExtendLog("Start polling for response: id [" + _id + "]");
                    // Checks every five seconds. CheckIfCompleted stops this timer while it works
                    // and restarts it only while the page is not yet complete.
                    _checkCloseTimer = new ATTimer(5 * 1000, CheckIfCompleted);
                }
                else if (_isFireOffAndForget)
                {
                    Close();
                }
            }
            catch (Exception e)
            {
                Logger.ExceptionLog(e);
                if (timeOutTimer != null)
                {
                    timeOutTimer.Stop();
                }
                Close();
            }
        }

        private bool IsPollingForResults()
        {
            return !_isFireOffAndForget
                   && (_hasUpload
                      || Url.IndexOf(AIFOManager.AddTodoUrl) > 0
                      || Url.IndexOf(AIFOManager.AddSerUrl) > 0
                      || Url.IndexOf(AIFOManager.AddAppUrl) > 0
                      || Url.IndexOf(AIFOManager.AddContactNoteUrl) > 0
                      || Url.IndexOf(AIFOManager.AddContactNoteFromEmailUrl) > 0
                      || Url.IndexOf(AIFOManager.AddContactUrl) > 0 //full_contact_contact.asp & full_client_contact.asp
                      || Url.IndexOf("OLAddContact") > 0
                      || Url.IndexOf("OLAddCalendar") > 0
                      || Url.IndexOf("OLMapExport") > 0);
        }

        /// <summary>
        /// Announces this rxid to the launch URL with start=1. A non-OK status is first passed to
        /// the navigate-error handlers and then thrown, which aborts CallBrowser.
        /// </summary>
        private void StartPollingRequest()
        {
            var request = new HttpRequest();

            var timeOutTimer = new ATTimer(AIFOManager.TimeOutInterval, AIFOManager.KillProcess, request);

            var url = AIFOManager.GetShortURL(Constant.LaunchDefaultBrowserUrl + "?start=1");

            var response = request.Request(AddIdToUrl(url));

            timeOutTimer.Stop();

            if (request.StatusCode != System.Net.HttpStatusCode.OK)
            {
                RaiseBrowserError(request.StatusCode);
                throw new Exception("Browser had an issue starting the connection. id [" + _id + "] StatusCode [" +
                                    request.StatusCode + "] The Return : " + response);
            }
        }

        /// <summary>
        /// Looks for the NorroroAspSessionState cookie for the URL, ignoring case. It returns false
        /// for a null or blank URL or when no cookie container exists.
        /// </summary>
        private bool HasAspSession(string url)
        {
            var ret = false;

            //Get all of the cookie values from the cookie container
            var cookieContainer = HttpRequest.CookieContainer;
            if (cookieContainer != null && !string.IsNullOrWhiteSpace(url))
            {
                var uri = new Uri(url);
                var cookies = cookieContainer.GetCookies(uri);

                foreach (Cookie cookie in cookies)
                {
                    //If a cookie named NorroroAspSessionState is found then there is a current Norroro session so break.
                    if (cookie.Name.Equals("NorroroAspSessionState", StringComparison.OrdinalIgnoreCase))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        private bool CompleteAspLogin(string loginUrl)
        {
            //Calling this loginurl will save the required cookies to the cookie container
            var url = string.IsNullOrWhiteSpace(loginUrl) ? AIFOManager.GetURL(Constant.PreLoginUrlStr) : loginUrl;

            var request = new HttpRequest();

            return request.PreLogin(url);
        }

        private void PostLargeData(string url, Hashtable data)
        {
            // Credentials are added only when the pre-login path is found after the first
            // character of the URL. Add throws if the table already holds those keys.
            if (url.IndexOf(Constant.PreLoginUrlStr) > 0)
            {
                data.Add("username", AIFOManager.GetAttribute(UserKey.Username));
                data.Add("password", AIFOManager.GetAttribute(UserKey.Password));
            }

            //Call CookiesHeader to set the necessary RXConnect cookies
            CookiesHeader(url, ref data);

            //Build post string
            var postdata = BuildPostString(data);

            //Use a httprequest post to full the payload around the 8-10K limit with the Cookies.
            var request = new HttpRequest();
            var timeOutTimer = new ATTimer(AIFOManager.TimeOutInterval, AIFOManager.KillProcess, request);

            var fullUrl = AIFOManager.GetShortURL(Constant.LaunchDefaultBrowserUrl + "?posting=1");

            // Carries the same rxid as the launch URL, which links the posted body to the browser
            // that will open.
            var response = request.Request(AddIdToUrl(fullUrl), postdata);

            timeOutTimer.Stop();

            if (request.StatusCode != System.Net.HttpStatusCode.OK)
            {
                RaiseBrowserError(request.StatusCode);
                throw new Exception("Browser had an issue posting to the connection. id [" + _id + "] StatusCode [" +
                                    request.StatusCode + "] The Return : " + response);
            }
        }

        //fire cleanup...
        private void CheckIfCompleted(ATTimer timer)
        {
            var reset = false;

            timer.Stop();

            if (_isQuitting == false)
            {
                //restart handled internally
                var request = new HttpRequest();
                var timeOutTimer = new ATTimer(90 * 1000, AIFOManager.KillProcess, request);

                var url = AIFOManager.GetShortURL(Constant.CheckDefaultBrowserStatusUrl + "?checkclosed=1");
                var response = request.Request(AddIdToUrl(url));

                timeOutTimer.Stop();

                if (request.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    Logger.BasicLog("Browser had an issue checking if PSA has completed. id [" + _id + "] StatusCode [" + request.StatusCode + "] The Return : " + response);
                    RaiseBrowserError(request.StatusCode);
                }
                else if (response != null)
                {
                    //look for the flag... if the flag is 1 then we are done...
                    var doc = new HtmlAgilityPack.HtmlDocument();
                    doc.LoadHtml(response);

                    var isComplete = doc.GetElementbyId("amIComplete");
                    if (isComplete != null &&
                        isComplete.GetAttributeValue("value", "false") == "true")
                    {
                        Logger.ExtendLog("Browser has finished processing. id [" + _id + "] The Return : " + response);
                        _responseContent = response;
                        Close();
                    }
                    else
                    {
                        // keep checking...
                        reset = true;
                    }
                }
                else
                {
                    // keep checking...
                    reset = true;
                }
            }

            if (reset)
            {
                timer.Start();
            }
        }

        private void RaiseBrowserError(System.Net.HttpStatusCode httpStatusCode)
        {
            // Reports the current Url with a null frame and browser. Whatever the handlers do to
            // cancel is not read back.
            object url = Url;
            object frame = null;
            object status = httpStatusCode;
            var cancel = false;
            BrowserNavigateError(null, ref url, ref frame, ref status, ref cancel);
        }

        public delegate void CloseHandler();
        public delegate void NavigateErrorHandler(object webBrowser, ref object url, ref object frame, ref object statusCode, ref bool cancel);
        public delegate void CheckForUploadHandler();
    }
}

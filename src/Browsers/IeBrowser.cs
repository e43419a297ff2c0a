using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using EvnoVel;
using SHDocVw;

namespace EvnoVel.Browsers
{
    /// <summary>
    /// IE browser
    /// </summary>
    public partial class IeBrowser : Browser
    {
        /// <summary>
        /// Static logger shared by every instance of this class.
        /// </summary>
        private static Logger _logger = new Logger(typeof(IeBrowser));

        /// <summary>
        /// Prevent infinite loop
        /// </summary>
        private const int MaxLoopCount = 20000;
        /// <summary>
        /// Set on each document-complete event before the chained OnComplete handlers run.
        /// </summary>
        private bool _isCompleted;

        private string connectUrl;
        private Hashtable postData;
        private string loginurl;
        /// <summary>
        /// Becomes true once the login page reports a valid login during a send, so later
        /// completions on the pre-login page do not post the send data twice.
        /// </summary>
        private bool sendDataPosted = false;
        /// <summary>
        /// Post data for the contact-note page, which receives the failed and multi-result
        /// addresses.
        /// </summary>
        private Hashtable contactNotePostData = null;
        private string contactNoteUrl;

        /// <summary>
        /// Handlers are added with += and never removed here, so every call that subscribes adds
        /// one more handler that runs on each completed page.
        /// </summary>
        private event CompleteHandler OnComplete;
        private delegate void CompleteHandler(object sender, ref object e);

        /// <summary>
        /// Retrieves the identifier of the process that created the specified window.
        /// </summary>
        /// <param name="hWnd">
        /// A handle to the window.
        /// </param>
        /// <param name="lpdwProcessId">
        /// A variable that receives the process identifier.
        /// </param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(int hWnd, ref int lpdwProcessId);

        [DllImport("kernel32.dll")]
        internal static extern int GetLastError();

        /// <summary>
        /// Initializes a new instance of the <see cref="IeBrowser"/> class.
        /// </summary>
        /// <param name="exePath">The exe path.</param>
        public IeBrowser(string exePath)
            : base(exePath)
        {
            // Initialize receives the configured service address from user settings; the window
            // starts with the reduced chrome.
            Initialize(AIFOManager.GetAttribute(UserKey.Address));
            SetBrowserWindowStyle(false);
        }

        /// <summary>
        /// The structure used by CreateProcess to support
        /// invokeing of IE UI via CreateProcess instead of ProcessStart.
        /// </summary>
        private struct IELAUNCHURLINFO
        {
            public int cbSize;
            public int dwCreationFlags;
        }

        /// <summary>
        /// Information about a process and its primary thread
        /// used by CreateProcess to support
        /// invokeing of IE UI via CreateProcess instead of ProcessStart.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProc;
            public IntPtr hThread;
            public Int32 dwProcId;
            public Int32 dwThreadId;
        }   

        /// <summary>
        /// Opens the login page; the Complete handler then goes to the home page once the login is
        /// reported valid.
        /// </summary>
        public override void NorroroHome(string loginUrl, string homePageUrl, string username, string password)
        {
            loginurl = loginUrl;
            connectUrl = homePageUrl;
            // The home page is shown to the user, so the full menu, toolbar and address bar are
            // turned on.
            SetBrowserWindowStyle(true);
  
            postData = new Hashtable();
            postData.Add("username", username);
            postData.Add("password", password);
            
           
            // Subscribed before navigating, so the first completed page already reaches Complete.
            OnComplete += new CompleteHandler(Complete);
            Navigate(loginurl, new Hashtable());
        }

        /// <summary>
        /// Runs hidden: logs in, posts the addresses on login success, then opens the contact-note
        /// page only when some addresses failed.
        /// </summary>
        public override void SendToNorroro(string loginUrl, string sendToNorroroUrl, string addContactNoteUrl, Hashtable sendToNorroroPostData, Hashtable addContactNotePostData)
        {

            loginurl = loginUrl;
            Hide();

            // Fields are assigned after Navigate returns; this relies on the completion handler
            // not running inside Navigate2.
            OnComplete += new CompleteHandler(CompleteSendToNorroro);
            Navigate(loginurl, new Hashtable());

            connectUrl = sendToNorroroUrl;
            postData = sendToNorroroPostData;
            contactNoteUrl = addContactNoteUrl;
            contactNotePostData = addContactNotePostData;
        }

        private SHDocVw.InternetExplorer InternetExplorerBrowser { get; set; } 

        public override void Navigate(string url)
        {
            // The logged form masks the password only when it follows "&password=" with the stored
            // value.
            var web = url.Replace("&password=" + AIFOManager.GetAttribute(UserKey.Password), "&password=****");
            _logger.ExtendLog("About to call IE with web string:" + web);

            object nothing = Type.Missing;
            object target = url; 

            // The timer kills the process with AIFOManager.KillProcess if Navigate2 does not
            // return within the timeout; it is stopped right after the call.
            var timer = new ATTimer(AIFOManager.TimeOutInterval, AIFOManager.KillProcess, this);
            InternetExplorerBrowser.Navigate2(ref target, ref nothing, ref nothing, ref nothing, ref nothing);
            timer.Stop();
        }

        /// <summary>
        /// Navigate
        /// </summary>
        /// <param name="loginUrl">loginUrl</param>
        /// <param name="url">url</param>
        /// <param name="hasUpload">whether upload file or not</param>
        /// <param name="postdata">postdata</param>
        public override void Navigate(string loginUrl, string url, Hashtable postdata, bool hasUpload)
        {
            // Target and post data are kept for the completion handler, which sends them once the
            // login page has finished.
            connectUrl = url;
            postData = postdata;

            if (hasUpload)
            {
                OnComplete += new CompleteHandler(CompleteForUpload);
            }
            else
            {
                OnComplete += new CompleteHandler(Complete);
            }

            // Always starts at the login page; an empty table is passed because credentials may be
            // added to it.
            Navigate(loginUrl, new Hashtable());
        }

        /// <summary>
        /// Navigate
        /// </summary>
        /// <param name="url">target url</param>
        /// <param name="postdata">HTTP Post data</param>
        public override void Navigate(string url, Hashtable postdata)
        {


            _logger.ExtendLog("About to call IE with web string:" + url);

            object nothing = Type.Missing;
            object target = url;

            // IndexOf greater than zero is required, so a match at position 0 is not treated as
            // the login page.
            if (url.IndexOf(Constant.PreLoginUrlStr) > 0)
            {
                // Hashtable.Add throws if the caller's table already holds these keys.
                postdata.Add("username", AIFOManager.GetAttribute(UserKey.Username));
                postdata.Add("password", AIFOManager.GetAttribute(UserKey.Password));
            }

            // CookiesHeader may replace or add entries in postdata, since it is passed by ref.
            CookiesHeader(url, ref postdata);

            // Assemble parameters and append them to the request string
            List<string> dataList = new List<string>();

            foreach (string key in postdata.Keys)
            {
                // Null values are sent as empty fields rather than skipped.
                var val = postdata[key] != null ? postdata[key].ToString() : string.Empty;
                // Only the values are URL-encoded; keys are sent as given.
                dataList.Add(key + "=" + HttpUtility.UrlEncode(val));
            }

            String postString = String.Join("&", dataList.ToArray());

            // Encode the parameters as form data:
            object formData = new UTF8Encoding().GetBytes(postString);
            // Supplying form bytes makes Navigate2 send a POST instead of a GET.
            object headers = "content-type:application/x-www-form-urlencoded";

            var timer = new ATTimer(AIFOManager.TimeOutInterval, AIFOManager.KillProcess, this);
            InternetExplorerBrowser.Navigate2(ref target, ref nothing, ref nothing, ref formData, ref headers);
            timer.Stop();
        }

        /// <summary>
        /// Show
        /// </summary>
        public override void Show()
        {
            InternetExplorerBrowser.Visible = true;
            _logger.ExtendLog("IE has fully downloaded the webpage.");
        }

        /// <summary>
        /// Set Browser Size   
        /// </summary>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        public override void SetBrowserSize(int width, int height)
        {
            InternetExplorerBrowser.Width = width;
            InternetExplorerBrowser.Height = height;
        }

        /// <summary>
        /// set IE'style
        /// </summary>
        /// <param name="isFull">isFull</param>
        protected override void SetBrowserWindowStyle(bool isFull)
        {
            //// Call the method of the root class.
            base.SetBrowserWindowStyle(isFull);

            if (!isFull)
            {
                // Reduced style: no menu or address bar and the toolbar hidden (0), but the status
                // bar stays visible.
                SetBrowserWindowStyle(false, 0, true, false);
            }
            else
            {
                SetBrowserWindowStyle(true, 1, true, true);
            }
        }

        /// <summary>
        /// Set Browser Window Style
        /// </summary>
        /// <param name="showMenuBar">
        /// is show meun bar
        /// </param>
        /// <param name="toolBar">
        /// toolBar show way
        /// </param>
        /// <param name="showStatusBar">
        /// is show status bar
        /// </param>
        /// <param name="showAddressBar">
        /// is show address bar
        /// </param>
        private void SetBrowserWindowStyle(bool showMenuBar, int toolBar, bool showStatusBar, bool showAddressBar)
        {
            // show menu bar
            InternetExplorerBrowser.MenuBar = showMenuBar;

            // show toolbar
            InternetExplorerBrowser.ToolBar = toolBar;

            // show status bar
            InternetExplorerBrowser.StatusBar = showStatusBar;

            // show address bar
            InternetExplorerBrowser.AddressBar = showAddressBar;
        }

        /// <summary>
        /// Hide
        /// </summary>
        public override void Hide()
        {
            InternetExplorerBrowser.Visible = false;
        }

        public void Refresh()
        {
            InternetExplorerBrowser.Refresh();
        }

        public void ExecuteScript(string script)
        {
            // Throws if the current document is not an HTML document, because the cast result is
            // used unchecked.
            mshtml.IHTMLDocument2 doc = (InternetExplorerBrowser.Document) as mshtml.IHTMLDocument2;
            mshtml.IHTMLWindow2 win = doc.parentWindow;
            win.execScript(script, "javascript");
        }

        public object GetDocument()
        {
            return InternetExplorerBrowser.Document;
        }

        /// <summary>
        /// Url
        /// </summary>
        public override string Url
        {
            get 
            {
                if (InternetExplorerBrowser == null)
                {
                    // Falls back to the base Url before an IE window has been attached.
                    return base.Url; 
                }
                else
                {   
                    return InternetExplorerBrowser.LocationURL; 
                }
            }
        }

        /// <summary>
        /// Get Element Value
        /// </summary>
        /// <param name="elementID">HTML Element ID</param>
        /// <returns>Element Value</returns>
        public override string GetElementValue(string elementID)
        {
            try
            {
                _logger.ExtendLog("About to call _browser.Document");
                mshtml.IHTMLDocument2 doc = InternetExplorerBrowser.Document as mshtml.IHTMLDocument2;
                _logger.ExtendLog("About to call doc.all.item(elementID, 0)");
                // With index 0, the first element whose id or name matches is taken; a match that
                // is not an input becomes null.
                mshtml.IHTMLInputElement element = doc.all.item(elementID, 0) as mshtml.IHTMLInputElement;
                
                if(element == null)
                {
                    _logger.ExtendLog("Input is null");
                    return string.Empty; 
                }

                if (string.IsNullOrEmpty(element.value))
                {
                    _logger.ExtendLog("Input value is null or empty");
                    return string.Empty;
                }
                else
                {
                    // The logged text is the full field value, which may include page data.
                    _logger.ExtendLog("Input value returned is: " + element.value);
                    return element.value;
                }
            }
            catch (Exception ex)
            {
                // Any COM failure, such as a document that has not loaded, is logged and reported
                // as an empty value.
                _logger.ExtendLog("GetElementValue has thrown exception to get element: " + elementID);
                _logger.ErrorLog(ex);
                return string.Empty; 
            }
        }

        /// <summary>
        /// Quit
        /// </summary>
        public override void Quit()
        {
            try
            {
                // Errors during shutdown are swallowed so Quit can be called from any completion
                // path.
                Remove();
                InternetExplorerBrowser.Quit();
                if (Process != null)
                {
                    Process.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///Get Element Value
        /// </summary>
        /// <param name="elementID">
        /// Script Element ID.
        /// </param>
        /// <returns> value in element</returns>
       public override string GetScriptElementValue(string elementID)
        {
            mshtml.HTMLScriptElement element =
                (InternetExplorerBrowser.Document as mshtml.IHTMLDocument2).all.item(elementID, 0) as
                mshtml.HTMLScriptElement;

            if (element == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(element.innerHTML))
            {
                return string.Empty;
            }
            else
            {
                return element.innerHTML;
            }
        }

        public override void OpenNorroroOnline()
        {
            string url = Constant.NorroroOnLine;
            SetBrowserWindowStyle(true);
            Navigate(url);
            Show();
        }

        /// <summary>
        /// Validate that the browser process previously launched during successful login is still open
        /// </summary>
        public void ValidateBrowserProcess()
        {
            // Searches without throwing; the result is discarded, so the only effect is attaching
            // InternetExplorerBrowser when a window is found.
            FindWindow(String.Empty, false);
        }

        /// <summary>
        /// Find Window
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="throwException">
        /// Whether to throw an exception when no matching browser window is found
        /// </param>
        private bool FindWindow(string url, bool throwException)
        {
            //Shell Windows and InternetExplorer are both windows COM API class.

            // Creates a new instance of the ShellWindows object. 
            ShellWindows shellWindows = new ShellWindows();

            // 200 passes with a 300 ms sleep give about 60 seconds of searching in total.
            for(Int32 timeoutCount = 0; timeoutCount < 200; ++timeoutCount)
            {

                // Uses the IEnumerable.GetEnumerator method of the ShellWindows object 
                // to get a list of all the open Internet Explorer, Windows 
                // Explorer, or Windows Help browser instances. 
                foreach(InternetExplorer ie in shellWindows)
                {
                    //If the file name does not match (iexplore), get next InternetExplorer object. 
                    if(Path.GetFileNameWithoutExtension(ie.FullName).ToLower() != "iexplore")
                    {
                        continue;
                    }

                    Int32 processId = -1 ;

                    // A window counts as ours only when it belongs to the process this browser
                    // launched.
                    // A zero thread id is the call's own failure; a separately read GetLastError
                    // could hold a stale error from an earlier call.
                    if(GetWindowThreadProcessId(ie.HWND, ref processId) != 0)
                    {
                        //If the process id is not match,API is webpage window, not expanded window, so get next InternetExplorer object.
                        if(processId != Process.Id)
                        {
                            continue;
                        }

                        InternetExplorerBrowser = ie;

                        WaitUntilBrowserNotBusy(InternetExplorerBrowser);

                        return true;
                    }
                    else
                    {
                        _logger.ExtendLog("In FindWindowVista() function, GetWindowThreadProcessId function error " +
                                          "url=" + ie.LocationURL +
                                          "processId=" + Process.Id);
                    }

                }

                // Don't use Application.DoEvents() here since we'll be waiting for 60 seconds in this loop.
                System.Threading.Thread.Sleep(300);
            }
            // Before giving up, every open window URL is logged to help diagnose why no window
            // matched.
            foreach (InternetExplorer ie in shellWindows)
            {
                _logger.ExtendLog("existed ie browser url:" + ie.LocationURL);
            }

            _logger.ExtendLog("can't find ie browser.");

            
               if(throwException)
                   throw new Exception("can't find ie browser");

                return false;
           
        }

        /// <summary>
        /// Waits for the specified IE Object to finish displaying
        /// Uses timeout (as a sanity check).
        /// </summary>
        /// <param name="ie">An IE instance</param>
        private void WaitUntilBrowserNotBusy(InternetExplorer ie)
        {
            if (ie != null)
            {
                Int32 loopCount = 0;
                // DoEvents keeps the UI and COM events pumping while waiting; after MaxLoopCount
                // passes the navigation is stopped instead of waiting forever.
                while (ie.Busy)
                {   
                    ++loopCount;

                    // Cede control for a bit before checking "Busy" again
                    Application.DoEvents();

                    // If go through the loop 20000 times still haven't been able to 
                    // connect, give up.
                    if (loopCount > MaxLoopCount)
                    {
                        ie.Stop();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Added NoMerge command if IE8 to force processes to partition properly.
        ///  
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string AddNoMergeForIE8(string url)
        {
            String returnUrl = url;
            // Throws if the registry version is not a plain integer, such as "8.0".
            if (Int32.Parse(RegistryHelper.ReadIEVersion()) >= 8)
                returnUrl = " -noframemerging " + returnUrl;

            return returnUrl;
        }

        private void CompleteSendToNorroro(object sender, ref object e)
        {
            _logger.ExtendLog("CompleteSendToNorroro Handler Called with URL:" + Url);

            // Only the pre-login and send pages are handled; other pages, such as the contact
            // note, leave the window open.
            if (Url.IndexOf(Constant.PreLoginUrlStr) > 0)
            {
                if (!sendDataPosted)
                {
                   var validlogin = GetElementValue("validlogin");

                    if (validlogin == "Y")
                    {                        
                        sendDataPosted = true;
                        Navigate(connectUrl, postData);
                        // Cleared after posting so the send data is not posted again.
                        postData = null;
                    }
                    else if(validlogin == "L")
                    {
                        Utils.ShowMessage(MessageResource.LockedAccount, IconType.Icon_Info);
                        _logger.BasicLog("Login Failed - Locked Out: " + loginurl);
                        Quit();
                    }
                    else
                    {
                        _logger.BasicLog("Navigate Failed: " + connectUrl);
                        Quit();
                    }
                }
            }
            else if (Url.IndexOf(Constant.SendToNorroroUrlStr) > 0)
            {
                if (GetElementValue("amIComplete") == "true")
                {
                    var multiResultEmails = GetElementValue("multiResultEmails");

                    var failedEmails = GetElementValue("failedEmails");
                    // Both lists are joined with "|", so "|" alone means that no address failed.
                    failedEmails = failedEmails + "|" + multiResultEmails;

                    if (failedEmails != "|")
                    {
                        // Adds the Emadd key to the caller's table; a second completion would
                        // throw on the duplicate key.
                        contactNotePostData.Add("Emadd", failedEmails);
                        Show();

                        Navigate(contactNoteUrl, contactNotePostData);
                        // Returning skips Quit, so the visible window stays on the contact-note
                        // page.
                        return; //avoid quit at the end of thius method.
                    }

                    // The window is closed before the confirmation form is shown.
                    Quit();
                    // If the returned amIComplete is True and failEmails=|,then display the Send
                    // To Aitotask confirmation form.
                    if (!String.IsNullOrEmpty(AIFOManager.GetAttribute(ConfigKey.ShowSendToNorroroConfirmation)) && (AIFOManager.GetAttribute(ConfigKey.ShowSendToNorroroConfirmation) == "1"))
                    {
                        AIFOManager.DisplayConfirmForm();
                    }

                }
                else
                {
                    Utils.ShowMessage(MessageResource.sendToNorroroFailureMessage, IconType.Icon_Info);
                    _logger.BasicLog("ERROR SendToNorroro process unable to complete within time limit: " + connectUrl);
                    Quit();
                }
            }
        }

        /// <summary>
        /// Goes on to the target page once the login page reports a valid login, or quits.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Complete(object sender, ref object e)
        {
            _logger.ExtendLog("Complete1 Handler Called with URL:" + Url);

            if (Url.IndexOf(Constant.PreLoginUrlStr) > 0)
            {
                var validlogin = GetElementValue("validlogin");

                if ((validlogin == "Y") )
                {
                    // A null postData means a plain GET to the home page.
                    if (postData != null)
                    {
                        Navigate(connectUrl, postData);
                    }
                    else
                    {
                        Navigate(connectUrl);
                    }

                    Show();
                    // Cleared so a later completion on the login page does not navigate again with
                    // stale data.
                    connectUrl = null;
                    postData = null;
                }
                else if(validlogin == "L")
                {
                    Utils.ShowMessage(MessageResource.LockedAccount, IconType.Icon_Info);
                    _logger.BasicLog("Login Failed - Locked Out: " + loginurl);
                    Quit();
                }
                else
                {
                    _logger.BasicLog("Login Failed: " + loginurl);
                    Quit();
                }
            }
        }

        /// <summary>
        /// Browser Complete
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void BrowserComplete(object sender, ref object e)
        {
            // All completion logic runs through OnComplete, so each subscribed handler sees every
            // loaded page.
            _isCompleted = true;
            _logger.ExtendLog("BrowserComplete Handler Called");

            if (OnComplete != null)
            {
                _logger.ExtendLog("About to call OnComplete Handler");
                OnComplete(sender, ref e);
            }
        }

        /// <summary>
        /// Browser Befaore Navigate
        /// </summary>
        /// <param name="webBrowser">webBrowser</param>
        /// <param name="url">url</param>
        /// <param name="flags">flags</param>
        /// <param name="targetFrameName">targetFrameName</param>
        /// <param name="postDataTrans">postDataTrans</param>
        /// <param name="headers">headers</param>
        /// <param name="cancel">cancel</param>
        private void Browser_OnBeforeNavigate(object webBrowser, ref object url, ref object flags, 
                                              ref object targetFrameName, ref object postDataTrans, 
                                              ref object headers, ref bool cancel)
        {      
        	 
            _logger.ExtendLog("Browser_OnBeforeNavigate() Start URL=" + url.ToString());

            // Runs before every navigation, including frames and redirects.
            CheckForUpload();
        	 
            _logger.ExtendLog("Browser_OnBeforeNavigate() End");
        }
    }
}

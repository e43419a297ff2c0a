using System.Collections;

namespace EvnoVel.Browsers
{
    public partial class IeBrowser
    {
        /// <summary>
        /// Creates the Internet Explorer window this browser drives and wires its events: page
        /// completions run the OnComplete chain, every navigation first runs the upload check,
        /// errors go to the error handlers and the window closing raises OnClose.
        /// </summary>
        /// <param name="address">The service address from the user settings.</param>
        private void Initialize(string address)
        {
            _logger.ExtendLog("Starting Internet Explorer for address: " + address);

            InternetExplorerBrowser = new SHDocVw.InternetExplorer();
            InternetExplorerBrowser.DocumentComplete += BrowserComplete;
            InternetExplorerBrowser.BeforeNavigate2 += Browser_OnBeforeNavigate;
            InternetExplorerBrowser.NavigateError += BrowserNavigateError;
            InternetExplorerBrowser.OnQuit += Close;
        }

        /// <summary>
        /// The command line for iexplore.exe: the url with the posted data as its query, after
        /// -noframemerging from IE 8 on.
        /// </summary>
        protected override string Arguments(string url, Hashtable postedData)
        {
            return AddNoMergeForIE8(BuildUrl(url, postedData));
        }

        /// <summary>
        /// As Complete, then, once the target page rather than the pre-login page has loaded, the
        /// upload check.
        /// </summary>
        private void CompleteForUpload(object sender, ref object e)
        {
            Complete(sender, ref e);

            if (Url.IndexOf(Constant.PreLoginUrlStr) <= 0)
            {
                CheckForUpload();
            }
        }
    }
}

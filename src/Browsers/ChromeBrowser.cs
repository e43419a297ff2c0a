using System.Collections;

namespace EvnoVel.Browsers
{
    /*
    This new mode allows a user to open an app in a compact window that's a combination between a standard browser window and a stand-alone app window. There are a little differences between an application window and a tab window. Hence the syntax "chrome-frame" instead of "chrome"  that this would use a variation not just a new window.
    See http://www.chromium.org/developers/design-documents/application-mode

    Add the switches -
    --chrome-frame --window-size=190,240 --app="http://localhost:8080/blue_test/test/unit/emnotesForm/blue_emnotesForm.asp?isa=not"
    */

    public class ChromeBrowser : Browser
    {
        public ChromeBrowser(string exePath)
            : base(exePath)
        {
        }

        /// <summary>
        /// Does nothing. The window size is fixed in Arguments.
        /// </summary>
        public override void SetBrowserSize(int width, int height)
        {
            // chrome can't do silent resize currently...
        }

        protected override string Arguments(string url, Hashtable postedData)
        {
            // A full window opens as a new window. Otherwise it opens a compact 320 by 200 app
            // window.
            var argFormat = WindowIsFull ? "--new-window \"{0}\"" :
                //ADjusted the height by 50 to counter for the height of the borderless window
                "--chrome-frame --window-size=320,200 --app=\"{0}\"";
            return string.Format(argFormat, BuildUrl(url, postedData));
        }
    }
}

using System.Collections;

namespace EvnoVel.Browsers
{
    public class FirefoxBrowser : Browser
    {
        //-width 30 -height 5
        //-and default to not topmost -fullscreen or -width and -height to resize
        public FirefoxBrowser(string exePath)
            : base(exePath)
        {
        }

        /// <summary>
        /// Does nothing. The size comes only from the fixed width and height in Arguments.
        /// </summary>
        public override void SetBrowserSize(int width, int height)
        {
            //same deal here...  you have to close the thing to resize.
        }

        protected override string Arguments(string url, Hashtable postedData)
        {
            // A full window opens a new window. Otherwise it asks for a 250 by 200 window.
            var argFormat = WindowIsFull ? "-new-window \"{0}\"" :
                "-width 250 -height 200 -new-window \"{0}\"";

            return string.Format(argFormat, BuildUrl(url, postedData));
        }
    }
}

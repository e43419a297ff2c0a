/*
 * Launches through the shell's URL handler; with no executable path, Arguments is never called.
 */
using System.Collections;

namespace EvnoVel.Browsers
{
    public class DefaultBrowser : Browser
    {
        public DefaultBrowser() : base(null)
        {
        }

        protected override string Arguments(string url, Hashtable postedData)
        {
            return string.Empty;
        }
    }
}

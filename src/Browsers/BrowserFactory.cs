/*
 * Chooses a Browser subclass for the current user's default http handler. Initialize reads the
 * Windows registry once and caches the result in static properties until Reset. It maps the
 * UserChoice Progid prefix to a browser kind, then reads that ProgID's open command under
 * HKEY_CLASSES_ROOT to get the executable path. GetDefaultBrowser turns the cached kind and path
 * into an instance. Kinds without a dedicated class get DefaultBrowser, which launches through the
 * shell.
 */
using Microsoft.Win32;
using System;

namespace EvnoVel.Browsers
{
    public static class BrowserFactory
    {
        /// <summary>
        /// Undetermined means the registry has not been read yet; Unknown means it was read but
        /// nothing matched.
        /// </summary>
        enum DefaultBrowserTypes
        {
            Undetermined,
            Chrome,
            Firefox,
            InternetExplorer,
            Opera,
            Safari,
            Unknown
        }

        /// <summary>
        /// Read under HKEY_CURRENT_USER.
        /// </summary>
        private const string UserChoiceRegistry =
                "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice";
        /// <summary>
        /// {0} is replaced with the ProgID.
        /// </summary>
        private const string ProgramExecutableRegistry =
            @"{0}\shell\open\command";
        private const string ExeSuffix = ".exe";
        private static readonly Logger Logger = new Logger(typeof(BrowserFactory));

        /// <summary>
        /// Starts as Undetermined, the enum's first value, so the first GetDefaultBrowser call
        /// reads the registry.
        /// </summary>
        private static DefaultBrowserTypes DefaultBrowserType { get; set; }

        private static string BrowserSystemPath { get; set; }

        public static Browser GetDefaultBrowser()
        {
            Initialize();

            switch (DefaultBrowserType)
            {
                case DefaultBrowserTypes.InternetExplorer:
                    return new IeBrowser(BrowserSystemPath);
                case DefaultBrowserTypes.Chrome:
                    return new ChromeBrowser(BrowserSystemPath);
                case DefaultBrowserTypes.Firefox:
                    return new FirefoxBrowser(BrowserSystemPath);
                // Safari, Opera and Unknown all land here and get no executable path.
                case DefaultBrowserTypes.Safari:
                default:
                    return new DefaultBrowser();
            }
        }

        public static void Reset()
        {
            // Makes the next GetDefaultBrowser read the registry again.
            DefaultBrowserType = DefaultBrowserTypes.Undetermined;
            BrowserSystemPath = null;
        }

        private static void Initialize()
        {
            if (DefaultBrowserType == DefaultBrowserTypes.Undetermined)
            {
                // Set before reading, so a missing key or Progid still counts as read and is not
                // retried on every call.
                DefaultBrowserType = DefaultBrowserTypes.Unknown;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UserChoiceRegistry))
                {
                    if (key != null)
                    {
                        object defaultBrowserInformation = key.GetValue("Progid");
                        if (defaultBrowserInformation != null)
                        {
                            string defaultBrowser = defaultBrowserInformation.ToString();
                            // Prefix match, so a ProgID with extra trailing text still matches.
                            if (defaultBrowser.StartsWith("FirefoxURL"))
                            {
                                DefaultBrowserType = DefaultBrowserTypes.Firefox;
                            }
                            else if (defaultBrowser.StartsWith("ChromeHTML"))
                            {
                                DefaultBrowserType = DefaultBrowserTypes.Chrome;
                            }
                            else if (defaultBrowser.StartsWith("IE.HTTP"))
                            {
                                DefaultBrowserType = DefaultBrowserTypes.InternetExplorer;
                            }
                            else if (defaultBrowser.StartsWith("OperaStable"))
                            {
                                DefaultBrowserType = DefaultBrowserTypes.Opera;
                            }
                            else if (defaultBrowser.StartsWith("SafariHTML"))
                            {
                                DefaultBrowserType = DefaultBrowserTypes.Safari;
                            }

                            // The path is looked up only for a matched kind. Otherwise
                            // BrowserSystemPath keeps its earlier value, which is null after
                            // Reset.
                            if (DefaultBrowserType != DefaultBrowserTypes.Unknown)
                            {
                                FindSystemPath(defaultBrowser);
                            }
                        }
                    }
                }

                Logger.BasicLog("DefaultBrowser: " + DefaultBrowserType.ToString());
            }
        }

        private static void FindSystemPath(string progId)
        {
            string progIdKey = string.Format(ProgramExecutableRegistry, progId);
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progIdKey))
            {
                if (key != null)
                {
                    try
                    {
                        // Strips quotes and cuts the command after its last ".exe". For example,
                        // "\"C:\\b\\x.exe\" -- \"%1\"" becomes "C:\\b\\x.exe -- %1" and then
                        // "C:\\b\\x.exe".
                        string exe = key.GetValue(null).ToString().Replace("\"", string.Empty);
                        BrowserSystemPath = exe.EndsWith(ExeSuffix, StringComparison.OrdinalIgnoreCase) ?
                            exe : exe.Substring(0, exe.LastIndexOf(ExeSuffix, StringComparison.OrdinalIgnoreCase) + ExeSuffix.Length);
                    }
                    catch
                    {
                        // Any exception, such as a key with no default value, leaves
                        // BrowserSystemPath unchanged.
                        return;
                    }
                }
            }
        }
    }
}

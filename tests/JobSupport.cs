using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;

namespace EvnoVel.Tests
{
    /// <summary>
    /// The add-in started with a saved login for tester@norroro.example on a fresh service, with
    /// the dialogs answered; chrome.exe (or Internet Explorer) as the default browser.
    /// </summary>
    internal sealed class SignedIn : IDisposable
    {
        public const string User = "tester@norroro.example";

        public SignedIn(bool internetExplorer = false, Func<string, string> editStore = null, params string[] settings)
        {
            if (internetExplorer)
            {
                AddIn.ResetMachineWithInternetExplorer();
            }
            else
            {
                AddIn.ResetMachine();
            }
            Service = new Service();
            Dialogs = new Dialogs();
            AddIn.SaveLogin(User, "Secret1!", settings);
            AddIn = new AddIn(editStore);
            AddIn.Start();
        }

        public Service Service { get; private set; }
        public Dialogs Dialogs { get; private set; }
        public AddIn AddIn { get; private set; }

        public void Dispose()
        {
            try
            {
                AddIn.Dispose();
            }
            finally
            {
                Dialogs.Dispose();
                Service.Dispose();
            }
        }
    }

    /// <summary>
    /// The urls chrome.exe fetches while this lives (it logs them to CHROME_STANDIN_LOG).
    /// </summary>
    internal sealed class ChromeLog : IDisposable
    {
        private const string Variable = "CHROME_STANDIN_LOG";
        private readonly string _path = Path.Combine(Paths.NewTempFolder(), "chrome.log");

        public ChromeLog()
        {
            Environment.SetEnvironmentVariable(Variable, _path);
        }

        /// <summary>The query of each launch connector url chrome.exe was started on.</summary>
        public List<NameValueCollection> Launches()
        {
            return (File.Exists(_path) ? File.ReadAllLines(_path) : new string[0])
                .Select(line => new Uri(line.Substring(line.IndexOf(' ') + 1)))
                .Where(uri => uri.AbsolutePath.Equals(Constant.LaunchDefaultBrowserUrl, StringComparison.OrdinalIgnoreCase))
                .Select(uri => HttpUtility.ParseQueryString(uri.Query))
                .ToList();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Variable, null);
        }
    }
}

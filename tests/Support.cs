using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using EvnoVel.Browsers;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvnoVel.Tests
{
    /// <summary>
    /// The repository's folders, found from the test assembly's folder.
    /// </summary>
    public static class Paths
    {
        public static readonly string Root = FindRoot();
        public static string Stubs { get { return Path.Combine(Root, "stubs"); } }
        public static string Run { get { return Path.Combine(Stubs, ".run"); } }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Norroro.slnx")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        public static string NewTempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "norroro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// The service stand-in on 127.0.0.1:443 with a fresh copy of the sample data and the
    /// certificate that tests/run.sh made and trusted (as the start command does).
    /// </summary>
    public sealed class Service : IDisposable
    {
        private readonly Process _process;

        /// <param name="editData">Changes the sample data's JSON text first, when given.</param>
        public Service(Func<string, string> editData = null)
        {
            string dir = Paths.NewTempFolder();
            DataPath = Path.Combine(dir, "data.json");
            OutboxPath = Path.Combine(dir, "outbox.txt");
            File.Copy(Path.Combine(Paths.Stubs, "norroro_data.json"), DataPath);
            if (editData != null)
            {
                File.WriteAllText(DataPath, editData(File.ReadAllText(DataPath)));
            }
            var start = new ProcessStartInfo("python3",
                string.Format("\"{0}\" --host 127.0.0.1 --port 443 --cert \"{1}\" --key \"{2}\" --data \"{3}\" --outbox \"{4}\"",
                    Path.Combine(Paths.Stubs, "norroro_server.py"), Path.Combine(Paths.Run, "cert.pem"),
                    Path.Combine(Paths.Run, "key.pem"), DataPath, OutboxPath))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            _process = Process.Start(start);
            _process.ErrorDataReceived += (sender, e) => { };
            _process.BeginErrorReadLine();
            try
            {
                Assert.False(_process.WaitForExit(500), "the service could not start: is port 443 taken?");
                Wait.Until(IsUp, 20);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string DataPath { get; private set; }
        public string OutboxPath { get; private set; }

        /// <summary>The service's data file as it stands now.</summary>
        public Dictionary<string, object> Data
        {
            get { return (Dictionary<string, object>)new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(File.ReadAllText(DataPath)); }
        }

        public IEnumerable<Dictionary<string, object>> Records(string name)
        {
            object value;
            if (!Data.TryGetValue(name, out value) || value == null)
            {
                return Enumerable.Empty<Dictionary<string, object>>();
            }
            IEnumerable list = value is Dictionary<string, object> ? (IEnumerable)((Dictionary<string, object>)value).Values : (IEnumerable)value;
            return list.Cast<Dictionary<string, object>>().ToList();
        }

        /// <summary>The last second-factor code the service sent the user.</summary>
        public string CodeFor(string user)
        {
            return File.ReadAllLines(OutboxPath).Last(line => line.StartsWith(user + " ")).Split(' ').Last();
        }

        private static bool IsUp()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("https://localhost/Online.aspx");
                request.Timeout = 2000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit(5000);
            }
        }
    }

    /// <summary>
    /// Answers the modal windows the add-in opens on this thread, as a user would: message boxes
    /// are recorded and answered with Answer (OK by default), other forms go to OnForm (closed with
    /// Cancel by default). Works while this thread pumps messages: inside a modal loop or Wait.Until.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private static readonly Type MessageBoxForm = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm");
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
        private readonly HashSet<Form> _handled = new HashSet<Form>();

        public Dialogs()
        {
            _timer.Tick += OnTick;
            _timer.Start();
        }

        /// <summary>The texts of the message boxes shown, and the type names of the other forms.</summary>
        public List<string> Shown { get; } = new List<string>();
        public DialogResult Answer { get; set; } = DialogResult.OK;
        public Action<Form> OnForm { get; set; } = form => form.DialogResult = DialogResult.Cancel;

        private void OnTick(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || !form.Modal || _handled.Contains(form))
                {
                    continue;
                }
                _handled.Add(form);
                if (form.GetType() == MessageBoxForm)
                {
                    Shown.Add((string)MessageBoxForm.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.DialogResult = Answer;
                }
                else
                {
                    Shown.Add(form.GetType().Name);
                    OnForm(form);
                }
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }

    public static class Wait
    {
        /// <summary>Pumps this thread's messages until the condition holds; fails after the timeout.</summary>
        public static void Until(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// The add-in as Outlook loads it: a copy of the sample store opened by the Outlook stand-in,
    /// ThisAddIn created with it and started, its ribbon at hand. The add-in's registry values are
    /// cleared first, so each run starts as on a new machine unless a login is saved.
    /// </summary>
    public sealed class AddIn : IDisposable
    {
        private const string RootKey = @"Software\Norroro\MS Outlook Extension";

        public AddIn() : this(null)
        {
        }

        /// <summary>The same, on a copy of the sample store changed first by editStore (its XML in, XML out).</summary>
        public AddIn(Func<string, string> editStore)
        {
            StorePath = Path.Combine(Paths.NewTempFolder(), "store.xml");
            File.Copy(Path.Combine(Paths.Stubs, "sample-store.xml"), StorePath);
            if (editStore != null)
            {
                File.WriteAllText(StorePath, editStore(File.ReadAllText(StorePath)));
            }
            Outlook = new Outlook.Application(StorePath);
            Instance = new ThisAddIn { Application = Outlook };
        }

        public string StorePath { get; private set; }
        public Outlook.Application Outlook { get; private set; }
        public ThisAddIn Instance { get; private set; }
        public NorroroRibbon Ribbon { get { return (NorroroRibbon)Instance.GetRibbonExtensibilityObject(); } }

        /// <summary>Clears every setting the add-in saved, the session and the browser choice's cache.</summary>
        public static void ResetMachine(string browserProgid = "ChromeHTML")
        {
            Registry.CurrentUser.DeleteSubKeyTree(RootKey, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                key.SetValue("Progid", browserProgid);
            }
            BrowserFactory.Reset();
            HttpRequest.CookieContainer = null;
            AIFOManager.IsAddInDisabled = true;
            // The add-in reuses an undisposed Options form, and a visible one cannot be shown
            // modally at start.
            if (AIFOManager._formOption != null)
            {
                AIFOManager._formOption.Dispose();
                AIFOManager._formOption = null;
            }
            AIFOManager.IsRegistry = false;
            ThisAddIn.ManualGetItem = false;
            ThisAddIn.GetDataRequestType = string.Empty;
        }

        /// <summary>
        /// As ResetMachine, with Internet Explorer as the default browser, registered as the start
        /// command's --ie does (its open command and its version).
        /// </summary>
        public static void ResetMachineWithInternetExplorer()
        {
            ResetMachine("IE.HTTP");
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"IE.HTTP\shell\open\command"))
            {
                key.SetValue(null, "\"C:\\Program Files\\Internet Explorer\\iexplore.exe\" %1");
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Internet Explorer"))
            {
                key.SetValue("svcVersion", "11.0");
            }
        }

        /// <summary>
        /// Saves a login and settings as the Options form would, through AIFOManager, over the
        /// shipped config.
        /// </summary>
        public static void SaveLogin(string user, string password = "Secret1!", params string[] settings)
        {
            AIFOManager.CheckForRegistry();
            AIFOManager.SetAttribute(UserKey.Address, "localhost");
            AIFOManager.SetAttribute(UserKey.Username, user);
            AIFOManager.SetAttribute(UserKey.Password, password);
            for (int i = 0; i + 1 < settings.Length; i += 2)
            {
                AIFOManager.SetAttribute((ConfigKey)Enum.Parse(typeof(ConfigKey), settings[i]), settings[i + 1]);
            }
            AIFOManager.SaveRegister(true, true);
        }

        public void Start()
        {
            Instance.OnStartup();
        }

        /// <summary>Clicks a ribbon control, as Office calls its onAction.</summary>
        public void Click(string id)
        {
            Ribbon.OnAction(new Control(id));
        }

        public bool IsEnabled(string id)
        {
            return Ribbon.GetEnabled(new Control(id));
        }

        /// <summary>Selects items in the explorer, as the user would.</summary>
        public void Select(Outlook.OlDefaultFolders folder, params string[] entryIds)
        {
            Outlook.Explorer explorer = Outlook.ActiveExplorer();
            explorer.ClearSelection();
            foreach (object item in Outlook.Session.GetDefaultFolder(folder).Items)
            {
                if (entryIds.Contains((string)item.GetType().GetProperty("EntryID").GetValue(item)))
                {
                    explorer.AddToSelection(item);
                }
            }
        }

        public IEnumerable<T> Items<T>(Outlook.OlDefaultFolders folder)
        {
            return Outlook.Session.GetDefaultFolder(folder).Items.Cast<object>().OfType<T>().ToList();
        }

        public static string NorroroId(object item)
        {
            var properties = (Outlook.UserProperties)item.GetType().GetProperty("UserProperties").GetValue(item);
            Outlook.UserProperty property = properties.Find("NorroroId");
            return property == null ? null : Convert.ToString(property.Value);
        }

        public void Dispose()
        {
            try
            {
                Instance.OnShutdown();
            }
            finally
            {
                Outlook.Quit();
            }
        }

        private sealed class Control : IRibbonControl
        {
            public Control(string id)
            {
                Id = id;
                Tag = id.StartsWith("mnu") ? id.Substring(3) : id;
            }

            public string Id { get; private set; }
            public object Context { get { return null; } }
            public string Tag { get; private set; }
        }
    }
}

// The host example, standing in for Outlook itself (which is not on these machines). It does
// Outlook's part and no more: opens the store file with the Outlook stand-in (OfficeStubs), creates
// the add-in's ThisAddIn from CyviFen.dll as Office does, hands it the Application, raises Startup,
// asks it for its ribbon object and the Explorer's ribbon XML, shows one button per ribbon control
// and calls the callbacks that XML names (onLoad, onAction, getEnabled, getLabel, getImage) by
// reflection, again for every control after IRibbonUI.Invalidate. It lists each folder's items; the
// items selected in the shown folder are the Explorer's Selection. On close (the window's close box
// or File > Exit) it raises Shutdown and quits the Application, which saves the store.
//
// Usage: mono OutlookHost.exe <store.xml>
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Opens the store file given as the only argument and runs an Outlook-like window over it,
    /// driving the add-in through the base class's public hooks. Once the window is shown, it loads
    /// ThisAddIn from the DLL beside the executable, sets Application, raises Startup, then builds
    /// buttons from the Explorer ribbon XML and calls the callbacks that XML names by reflection.
    /// The selected list items become the Explorer's Selection, and closing raises Shutdown and
    /// quits the Application. Unlike Outlook, which updates its views as items change, folders here
    /// are reread on a two-second timer and after each button action.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: OutlookHost.exe <store.xml>");
                return 2;
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += (sender, e) => Console.Error.WriteLine("OutlookHost: " + e.Exception);

            Outlook.Application outlook = new Outlook.Application(Path.GetFullPath(args[0]));
            System.Windows.Forms.Application.Run(new HostForm(outlook));
            return 0;
        }
    }

    /// <summary>
    /// Outlook's main window: the add-in's ribbon on top, the folders below.
    /// </summary>
    internal class HostForm : Form
    {
        private const string AddInAssembly = "CyviFen.dll";
        private const string AddInType = "EvnoVel.ThisAddIn";
        private const string RibbonId = "Microsoft.Outlook.Explorer";
        private const int ButtonsPerRow = 8;
        private static readonly Size ButtonSize = new Size(104, 64);

        /// <summary>
        /// Only these four default folders are listed, unlike Outlook, which shows all of the
        /// store's folders.
        /// </summary>
        private static readonly Outlook.OlDefaultFolders[] Folders =
        {
            Outlook.OlDefaultFolders.olFolderInbox,
            Outlook.OlDefaultFolders.olFolderContacts,
            Outlook.OlDefaultFolders.olFolderCalendar,
            Outlook.OlDefaultFolders.olFolderTasks
        };

        private readonly Outlook.Application _outlook;
        private readonly TabControl _ribbonTabs = new TabControl();
        private readonly TabControl _folderTabs = new TabControl();
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
        private readonly Timer _refreshTimer = new Timer();
        private readonly List<RibbonControl> _controls = new List<RibbonControl>();
        private readonly List<FolderView> _folderViews = new List<FolderView>();

        private OutlookAddInBase _addIn;
        private IRibbonExtensibility _ribbon;
        private bool _isShutDown;

        public HostForm(Outlook.Application outlook)
        {
            _outlook = outlook;

            Text = "Outlook (host example)";
            Size = new Size(1250, 720);

            _ribbonTabs.Dock = DockStyle.Top;
            _ribbonTabs.Height = 210;

            _folderTabs.Dock = DockStyle.Fill;
            _folderTabs.SelectedIndexChanged += (sender, e) => PushSelection();

            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);

            // File > Exit closes as Outlook's does: Shutdown, then the store is saved.
            MenuStrip menuStrip = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (sender, e) => Close()));
            menuStrip.Items.Add(file);
            MainMenuStrip = menuStrip;

            Controls.Add(_folderTabs);
            Controls.Add(_ribbonTabs);
            Controls.Add(menuStrip);
            Controls.Add(statusStrip);

            foreach (Outlook.OlDefaultFolders folderType in Folders)
            {
                Outlook.MAPIFolder folder = _outlook.Session.GetDefaultFolder(folderType);
                FolderView view = new FolderView(folder);
                view.List.SelectedIndexChanged += (sender, e) =>
                {
                    if (!view.IsRefreshing)
                    {
                        PushSelection();
                    }
                };
                _folderViews.Add(view);
                _folderTabs.TabPages.Add(view.Page);
            }
            RefreshFolders();

            // Jobs run by the add-in on its own threads change the folders too.
            _refreshTimer.Interval = 2000;
            _refreshTimer.Tick += (sender, e) => RefreshFolders();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            StartAddIn();
            _refreshTimer.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel || _isShutDown)
            {
                return;
            }

            _isShutDown = true;
            _refreshTimer.Stop();
            SetStatus("Shutting down…");

            // Shutdown is raised on every close, whereas Outlook by default skips add-ins'
            // Shutdown on a normal exit (fast shutdown), so work done only in a Shutdown handler
            // runs here but may not run under Outlook.
            if (_addIn != null)
            {
                try
                {
                    _addIn.OnShutdown();
                }
                catch (Exception ex)
                {
                    Report("Shutdown", ex);
                }
            }

            try
            {
                _outlook.Quit();
            }
            catch (Exception ex)
            {
                Report("Quit", ex);
            }
        }

        /// <summary>
        /// Loads the add-in as Office does: create, hand it the Application, raise Startup, then
        /// ask for its ribbon.
        /// </summary>
        private void StartAddIn()
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AddInAssembly);
                Type type = Assembly.LoadFrom(path).GetType(AddInType, true);
                _addIn = (OutlookAddInBase)Activator.CreateInstance(type);
                _addIn.Application = _outlook;
            }
            catch (Exception ex)
            {
                Report("Loading the add-in", ex);
                return;
            }

            SetStatus("Starting the add-in…");
            try
            {
                _addIn.OnStartup();
            }
            catch (Exception ex)
            {
                Report("Startup", ex);
            }

            // Under Mono, a modal form that disposes itself (Options, shown by Startup) leaves
            // its owner disabled; Outlook's window is usable again once Startup returns.
            Enabled = true;

            try
            {
                _ribbon = _addIn.GetRibbonExtensibilityObject();
                if (_ribbon != null)
                {
                    string xml = _ribbon.GetCustomUI(RibbonId);
                    if (!string.IsNullOrEmpty(xml))
                    {
                        BuildRibbon(xml);
                    }
                }
            }
            catch (Exception ex)
            {
                Report("Ribbon", ex);
            }

            RefreshFolders();
            SetStatus("Add-in started.");
        }

        private void BuildRibbon(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            foreach (XmlElement tab in Elements(doc.DocumentElement, "tab"))
            {
                TabPage page = new TabPage(Attribute(tab, "label") ?? Attribute(tab, "id"));
                FlowLayoutPanel groups = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                page.Controls.Add(groups);

                foreach (XmlElement group in Elements(tab, "group"))
                {
                    // A group lays its buttons out in rows of ButtonsPerRow.
                    GroupBox box = new GroupBox { Text = Attribute(group, "label") ?? Attribute(group, "id") };
                    int count = 0;
                    foreach (XmlNode node in group.ChildNodes)
                    {
                        XmlElement element = node as XmlElement;
                        // Built-in controls named only by idMso have no id and are skipped, though
                        // Office shows them. Every other direct child of a group becomes a plain
                        // button, so a menu or splitButton shows none of its items and a
                        // toggleButton gets no pressed state, all of which Office renders and
                        // queries through their own callbacks.
                        if (element == null || string.IsNullOrEmpty(Attribute(element, "id")))
                        {
                            continue;
                        }

                        RibbonControl control = new RibbonControl(element, _outlook);
                        control.Button.Click += (sender, e) => OnControlClick(control);
                        control.Button.Location = new Point(6 + (count % ButtonsPerRow) * (ButtonSize.Width + 2), 18 + (count / ButtonsPerRow) * (ButtonSize.Height + 2));
                        box.Controls.Add(control.Button);
                        _controls.Add(control);
                        Query(control);
                        count++;
                    }

                    int columns = Math.Max(1, Math.Min(count, ButtonsPerRow));
                    int rows = Math.Max(1, (count + ButtonsPerRow - 1) / ButtonsPerRow);
                    box.Size = new Size(12 + columns * (ButtonSize.Width + 2), 24 + rows * (ButtonSize.Height + 2));
                    groups.Controls.Add(box);
                }
                _ribbonTabs.TabPages.Add(page);
            }

            string onLoad = Attribute(doc.DocumentElement, "onLoad");
            if (!string.IsNullOrEmpty(onLoad))
            {
                Call(onLoad, new RibbonUI(this));
            }
        }

        private void OnControlClick(RibbonControl control)
        {
            string onAction = control.Attribute("onAction");
            if (string.IsNullOrEmpty(onAction))
            {
                return;
            }

            SetStatus(control.Button.Text + "…");
            Call(onAction, control);
            SetStatus(control.Button.Text + " done.");
            RefreshFolders();
        }

        /// <summary>
        /// Asks the add-in for what a control shows, as Office does on load and after Invalidate.
        /// </summary>
        private void Query(RibbonControl control)
        {
            string getLabel = control.Attribute("getLabel");
            string label = string.IsNullOrEmpty(getLabel) ? control.Attribute("label") : Call(getLabel, control) as string;
            control.Button.Text = string.IsNullOrEmpty(label) ? control.Id : label;

            string getEnabled = control.Attribute("getEnabled");
            if (string.IsNullOrEmpty(getEnabled))
            {
                control.Button.Enabled = control.Attribute("enabled") != "false";
            }
            else
            {
                object enabled = Call(getEnabled, control);
                control.Button.Enabled = enabled is bool && (bool)enabled;
            }

            string getImage = control.Attribute("getImage");
            if (!string.IsNullOrEmpty(getImage))
            {
                Image image = Call(getImage, control) as Image;
                Image old = control.Button.Image;
                control.Button.Image = image == null ? null : new Bitmap(image, 32, 32);
                if (old != null)
                {
                    old.Dispose();
                }
            }
        }

        private void QueryAll()
        {
            foreach (RibbonControl control in _controls)
            {
                Query(control);
            }
        }

        private void QueryControl(string id)
        {
            foreach (RibbonControl control in _controls)
            {
                if (control.Id == id)
                {
                    Query(control);
                }
            }
        }

        /// <summary>
        /// Calls a callback the ribbon XML names on the ribbon object, as Office does through
        /// IDispatch: a public method found by name. What it throws is reported, not raised.
        /// </summary>
        private object Call(string name, object argument)
        {
            if (_ribbon == null)
            {
                return null;
            }

            MethodInfo method = _ribbon.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (method == null)
            {
                Report(name, new MissingMethodException(_ribbon.GetType().FullName, name));
                return null;
            }

            try
            {
                return method.Invoke(_ribbon, new object[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                // Callback exceptions go to stderr and the status bar. Office by default shows
                // nothing for them unless add-in user interface errors are switched on in its
                // options.
                Report(name, ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                Report(name, ex);
            }
            return null;
        }

        /// <summary>
        /// The Explorer's Selection is what is selected in the folder shown.
        /// </summary>
        private void PushSelection()
        {
            try
            {
                Outlook.Explorer explorer = _outlook.ActiveExplorer();
                explorer.ClearSelection();

                int index = _folderTabs.SelectedIndex;
                if (index < 0 || index >= _folderViews.Count)
                {
                    return;
                }

                foreach (ItemEntry entry in _folderViews[index].List.SelectedItems)
                {
                    explorer.AddToSelection(entry.Item);
                }
            }
            catch (Exception ex)
            {
                Report("Selection", ex);
            }
        }

        private void RefreshFolders()
        {
            bool selectionChanged = false;
            foreach (FolderView view in _folderViews)
            {
                try
                {
                    selectionChanged |= view.Refresh();
                }
                catch (InvalidOperationException)
                {
                    // The folder changed while it was read; the next tick reads it again.
                }
                catch (Exception ex)
                {
                    Report("Folder " + view.Page.Text, ex);
                }
            }

            if (selectionChanged)
            {
                PushSelection();
            }
        }

        private void SetStatus(string text)
        {
            _status.Text = text;
        }

        private void Report(string what, Exception ex)
        {
            Console.Error.WriteLine("OutlookHost: " + what + ": " + ex);
            if (!IsDisposed)
            {
                SetStatus(what + ": " + ex.Message);
            }
        }

        private static IEnumerable<XmlElement> Elements(XmlElement parent, string localName)
        {
            foreach (XmlNode node in parent.GetElementsByTagName("*"))
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.LocalName == localName)
                {
                    yield return element;
                }
            }
        }

        private static string Attribute(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        /// <summary>
        /// The IRibbonUI handed to onLoad. Office re-queries the controls later on its own thread;
        /// here the requery is posted to the window's thread, whatever thread asks.
        /// </summary>
        private class RibbonUI : IRibbonUI
        {
            private readonly HostForm _form;

            public RibbonUI(HostForm form)
            {
                _form = form;
            }

            public void Invalidate()
            {
                Post(_form.QueryAll);
            }

            public void InvalidateControl(string ControlID)
            {
                Post(() => _form.QueryControl(ControlID));
            }

            private void Post(Action action)
            {
                try
                {
                    if (!_form.IsDisposed && _form.IsHandleCreated)
                    {
                        _form.BeginInvoke(action);
                    }
                }
                catch (InvalidOperationException)
                {
                    // The window is closing.
                }
            }
        }

        /// <summary>
        /// One control of the ribbon XML and the button that shows it.
        /// </summary>
        private class RibbonControl : IRibbonControl
        {
            private readonly XmlElement _element;
            private readonly Outlook.Application _outlook;

            public RibbonControl(XmlElement element, Outlook.Application outlook)
            {
                _element = element;
                _outlook = outlook;
                Button = new Button
                {
                    Size = ButtonSize,
                    TextImageRelation = TextImageRelation.ImageAboveText,
                    ImageAlign = ContentAlignment.TopCenter,
                    TextAlign = ContentAlignment.BottomCenter,
                    Name = Id
                };
            }

            public Button Button { get; private set; }

            public string Id
            {
                get { return _element.GetAttribute("id"); }
            }

            public object Context
            {
                get { return _outlook.ActiveExplorer(); }
            }

            public string Tag
            {
                get { return _element.GetAttribute("tag"); }
            }

            public string Attribute(string name)
            {
                return HostForm.Attribute(_element, name);
            }
        }

        /// <summary>
        /// A folder's items in a list; several can be selected.
        /// </summary>
        private class FolderView
        {
            private readonly Outlook.MAPIFolder _folder;
            private List<ItemEntry> _entries = new List<ItemEntry>();

            public FolderView(Outlook.MAPIFolder folder)
            {
                _folder = folder;
                Page = new TabPage(folder.Name);
                List = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, IntegralHeight = false };
                Page.Controls.Add(List);
            }

            public TabPage Page { get; private set; }

            public ListBox List { get; private set; }

            public bool IsRefreshing { get; private set; }

            /// <summary>
            /// Reads the folder again and shows it when it changed, keeping the selected items
            /// selected. True when that dropped a selected item.
            /// </summary>
            public bool Refresh()
            {
                List<ItemEntry> entries = new List<ItemEntry>();
                foreach (object item in _folder.Items)
                {
                    entries.Add(new ItemEntry(item));
                }

                if (IsSame(entries))
                {
                    return false;
                }

                HashSet<object> selected = new HashSet<object>();
                foreach (ItemEntry entry in List.SelectedItems)
                {
                    selected.Add(entry.Item);
                }

                IsRefreshing = true;
                int kept = 0;
                try
                {
                    List.BeginUpdate();
                    List.Items.Clear();
                    foreach (ItemEntry entry in entries)
                    {
                        int index = List.Items.Add(entry);
                        if (selected.Contains(entry.Item))
                        {
                            List.SetSelected(index, true);
                            kept++;
                        }
                    }
                    List.EndUpdate();
                }
                finally
                {
                    IsRefreshing = false;
                }

                _entries = entries;
                return kept != selected.Count;
            }

            private bool IsSame(List<ItemEntry> entries)
            {
                if (entries.Count != _entries.Count)
                {
                    return false;
                }

                for (int i = 0; i < entries.Count; i++)
                {
                    if (!ReferenceEquals(entries[i].Item, _entries[i].Item) || entries[i].Text != _entries[i].Text)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// An item as listed: its one-line description, read once.
        /// </summary>
        private class ItemEntry
        {
            public ItemEntry(object item)
            {
                Item = item;
                Text = Convert.ToString(item);
            }

            public object Item { get; private set; }

            public string Text { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}

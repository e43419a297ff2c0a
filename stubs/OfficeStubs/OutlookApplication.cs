// Stands in for Outlook's object model (Microsoft.Office.Interop.Outlook): the Application, its
// NameSpace and Explorer. The folders (Inbox, Contacts, Calendar, Tasks) and their items are kept in
// memory, loaded from a plain XML store file and written back by Save() and Quit(), and by every
// item's Save() and Delete(), so whatever an add-in job changes can be read from the file afterwards.
//
// Store file:
//   <OutlookStore Offline="false">
//     <Folder Name="Contacts">
//       <ContactItem EntryID="C1"><FirstName>Alice</FirstName>...
//         <UserProperties><UserProperty Name="NorroroId" Type="olText">12</UserProperty></UserProperties>
//       </ContactItem>
//     </Folder>
//     <Folder Name="Calendar"><AppointmentItem EntryID="A1"><Subject/><Start>2026-12-01T09:00:00</Start>...
//       <Recurrence RecurrenceType="olRecursWeekly" Interval="1" PatternStartDate="2026-12-01" /></AppointmentItem></Folder>
//     <Folder Name="Inbox"><MailItem EntryID="M1">...<Recipients><Recipient Name="" Address="" /></Recipients>
//       <Attachments><Attachment FileName="a.pdf">base64 bytes</Attachment></Attachments></MailItem></Folder>
//     <Folder Name="Tasks" />
//   </OutlookStore>
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderTasks = 13
    }

    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3
    }

    public class Application
    {
        private readonly string _storePath;
        private readonly NameSpace _session;
        private readonly Explorer _explorer;

        /// <summary>
        /// Opens the store file; a missing file gives empty folders and is created on the first save.
        /// </summary>
        public Application(string storePath)
        {
            _storePath = storePath;
            SyncRoot = new object();
            _session = new NameSpace(this);
            _explorer = new Explorer();

            if (!string.IsNullOrEmpty(storePath) && File.Exists(storePath))
            {
                Load();
            }
        }

        public NameSpace Session
        {
            get { return _session; }
        }

        public string Version
        {
            get { return "16.0.0.0"; }
        }

        internal object SyncRoot { get; private set; }

        public NameSpace GetNamespace(string type)
        {
            // The type argument is ignored here, while Outlook accepts only "MAPI".
            return _session;
        }

        public Explorer ActiveExplorer()
        {
            // Always the same Explorer here, while Outlook gives null when no explorer window is
            // open.
            return _explorer;
        }

        /// <summary>
        /// Writes every folder back to the store file.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(_storePath))
            {
                return;
            }

            lock (SyncRoot)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("OutlookStore");
                root.SetAttribute("Offline", _session.Offline ? "true" : "false");
                doc.AppendChild(root);

                foreach (MAPIFolder folder in _session.Folders)
                {
                    XmlElement folderElement = doc.CreateElement("Folder");
                    folderElement.SetAttribute("Name", folder.Name);
                    foreach (OutlookItem item in folder.Items)
                    {
                        folderElement.AppendChild(item.Write(doc));
                    }
                    root.AppendChild(folderElement);
                }

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                using (XmlWriter writer = XmlWriter.Create(_storePath, settings))
                {
                    doc.Save(writer);
                }
            }
        }

        public void Quit()
        {
            // Here this only writes the store file, while Outlook's Quit closes the application.
            Save();
        }

        internal void Removed(OutlookItem item)
        {
            _explorer.RemoveFromSelection(item);
        }

        private void Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(_storePath);
            XmlElement root = doc.DocumentElement;

            _session.Offline = root.GetAttribute("Offline") == "true";

            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement folderElement = node as XmlElement;
                if (folderElement == null || folderElement.Name != "Folder")
                {
                    continue;
                }

                MAPIFolder folder = _session.FindFolder(folderElement.GetAttribute("Name"));
                if (folder == null)
                {
                    continue;
                }

                foreach (XmlNode itemNode in folderElement.ChildNodes)
                {
                    XmlElement itemElement = itemNode as XmlElement;
                    OutlookItem item = itemElement == null ? null : OutlookItem.Create(itemElement.Name, folder);
                    if (item != null)
                    {
                        item.Read(itemElement);
                        folder.Items.Join(item);
                    }
                }
            }
        }
    }

    public class NameSpace
    {
        private readonly Application _application;
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> _folders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        internal NameSpace(Application application)
        {
            _application = application;
            _folders.Add(OlDefaultFolders.olFolderInbox, new MAPIFolder(application, "Inbox", OlItemType.olMailItem));
            _folders.Add(OlDefaultFolders.olFolderContacts, new MAPIFolder(application, "Contacts", OlItemType.olContactItem));
            _folders.Add(OlDefaultFolders.olFolderCalendar, new MAPIFolder(application, "Calendar", OlItemType.olAppointmentItem));
            _folders.Add(OlDefaultFolders.olFolderTasks, new MAPIFolder(application, "Tasks", OlItemType.olTaskItem));
        }

        /// <summary>
        /// Working offline; read from the store's Offline attribute.
        /// </summary>
        public bool Offline { get; set; }

        internal IEnumerable<MAPIFolder> Folders
        {
            get { return _folders.Values; }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            // Only Inbox, Contacts, Calendar and Tasks exist here, and any other value throws
            // KeyNotFoundException, whereas Outlook has further default folders.
            return _folders[folderType];
        }

        /// <summary>
        /// The item with that EntryID in any folder; like Outlook, throws when there is none.
        /// </summary>
        public object GetItemFromID(string entryIDItem, object entryIDStore = null)
        {
            // entryIDStore is ignored, and the folders of the one store are searched.
            lock (_application.SyncRoot)
            {
                foreach (MAPIFolder folder in _folders.Values)
                {
                    foreach (OutlookItem item in folder.Items)
                    {
                        if (item.EntryID == entryIDItem)
                        {
                            return item;
                        }
                    }
                }
            }

            throw new System.Runtime.InteropServices.COMException("The operation failed. An object could not be found: " + entryIDItem);
        }

        internal MAPIFolder FindFolder(string name)
        {
            foreach (MAPIFolder folder in _folders.Values)
            {
                if (string.Equals(folder.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }
            return null;
        }
    }

    public class Explorer
    {
        private readonly List<object> _selected = new List<object>();

        /// <summary>
        /// The items selected now; a new snapshot on every read, as Outlook gives.
        /// </summary>
        public Selection Selection
        {
            get
            {
                lock (_selected)
                {
                    return new Selection(_selected.ToArray());
                }
            }
        }

        public void AddToSelection(object item)
        {
            lock (_selected)
            {
                // Any object is accepted here, whereas Outlook's AddToSelection raises an error
                // for an item that is not in the explorer's current folder.
                if (!_selected.Contains(item))
                {
                    _selected.Add(item);
                }
            }
        }

        public void ClearSelection()
        {
            lock (_selected)
            {
                _selected.Clear();
            }
        }

        internal void RemoveFromSelection(object item)
        {
            lock (_selected)
            {
                _selected.Remove(item);
            }
        }
    }

    public class Selection : IEnumerable
    {
        private readonly object[] _items;

        internal Selection(object[] items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Length; }
        }

        /// <summary>
        /// 1-based, as in Outlook.
        /// </summary>
        public object this[int index]
        {
            get { return _items[index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}

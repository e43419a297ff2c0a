// Stands in for Outlook's MAPIFolder and Items (Microsoft.Office.Interop.Outlook): a folder of the
// stand-in store and the items it holds.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public class MAPIFolder
    {
        internal MAPIFolder(Application application, string name, OlItemType defaultItemType)
        {
            Application = application;
            Name = name;
            DefaultItemType = defaultItemType;
            Items = new Items(this);
        }

        public string Name { get; private set; }

        public Items Items { get; private set; }

        internal Application Application { get; private set; }

        internal OlItemType DefaultItemType { get; private set; }
    }

    public class Items : IEnumerable
    {
        private readonly MAPIFolder _folder;
        private readonly List<OutlookItem> _items = new List<OutlookItem>();

        internal Items(MAPIFolder folder)
        {
            _folder = folder;
        }

        public int Count
        {
            get
            {
                lock (_folder.Application.SyncRoot)
                {
                    return _items.Count;
                }
            }
        }

        /// <summary>
        /// 1-based, as in Outlook.
        /// </summary>
        public object this[int index]
        {
            get
            {
                lock (_folder.Application.SyncRoot)
                {
                    return _items[index - 1];
                }
            }
        }

        /// <summary>
        /// A new item of the given OlItemType (the folder's own type when none is given); it joins
        /// the folder when it is saved.
        /// </summary>
        public object Add(object type = null)
        {
            OlItemType itemType = type == null ? _folder.DefaultItemType : (OlItemType)type;
            switch (itemType)
            {
                case OlItemType.olContactItem:
                    return new ContactItem(_folder);
                case OlItemType.olAppointmentItem:
                    return new AppointmentItem(_folder);
                case OlItemType.olMailItem:
                    return new MailItem(_folder);
                default:
                    throw new NotSupportedException("The stand-in has no " + itemType);
            }
        }

        /// <summary>
        /// Enumerates a snapshot, so items may be deleted while enumerating.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            lock (_folder.Application.SyncRoot)
            {
                return _items.ToArray().GetEnumerator();
            }
        }

        internal void Join(OutlookItem item)
        {
            lock (_folder.Application.SyncRoot)
            {
                if (!_items.Contains(item))
                {
                    _items.Add(item);
                }
            }
        }

        internal void Remove(OutlookItem item)
        {
            lock (_folder.Application.SyncRoot)
            {
                _items.Remove(item);
            }
        }
    }
}

// Stands in for Outlook's item collections (Microsoft.Office.Interop.Outlook): UserProperties with
// UserProperty, a mail's Recipients with Recipient and its Attachments with Attachment. All are
// kept with their item in the stand-in store file (attachment bytes as base64).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Holds an item's named, typed user properties and a mail's recipients and attachments. Each
    /// is read and written as XML inside its item's element, with values kept as invariant-culture
    /// text and parsed back by the property's type. This enum has only five of Outlook's property
    /// types; Outlook also has olDuration, olPercent, olCurrency, olKeywords and others.
    /// </summary>
    public enum OlUserPropertyType
    {
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
        olInteger = 20
    }

    public class UserProperties : IEnumerable
    {
        private readonly List<UserProperty> _properties = new List<UserProperty>();

        internal UserProperties()
        {
        }

        public int Count
        {
            get { return _properties.Count; }
        }

        /// <summary>
        /// The property of that name, or null.
        /// </summary>
        public UserProperty Find(string name, object custom = null)
        {
            foreach (UserProperty property in _properties)
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a property of that name and type (the existing one when the name is taken).
        /// </summary>
        public UserProperty Add(string name, OlUserPropertyType type, object addToFolderFields = null, object displayFormat = null)
        {
            UserProperty property = Find(name);
            if (property == null)
            {
                property = new UserProperty(this, name, type);
                _properties.Add(property);
            }
            return property;
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.ToArray().GetEnumerator();
        }

        /// <summary>
        /// The properties as " [Name=Value, ...]", or empty when there are none.
        /// </summary>
        public override string ToString()
        {
            if (_properties.Count == 0)
            {
                return string.Empty;
            }

            List<string> pairs = new List<string>();
            foreach (UserProperty property in _properties)
            {
                pairs.Add(property.Name + "=" + property.ValueText);
            }
            return " [" + string.Join(", ", pairs) + "]";
        }

        internal void Delete(UserProperty property)
        {
            _properties.Remove(property);
        }

        internal void Read(XmlElement element)
        {
            _properties.Clear();
            if (element == null)
            {
                return;
            }

            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }

                string typeName = child.GetAttribute("Type");
                OlUserPropertyType type = string.IsNullOrEmpty(typeName) ? OlUserPropertyType.olText : (OlUserPropertyType)Enum.Parse(typeof(OlUserPropertyType), typeName);
                UserProperty property = Add(child.GetAttribute("Name"), type);
                property.ValueText = child.InnerText;
            }
        }

        internal XmlElement Write(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("UserProperties");
            foreach (UserProperty property in _properties)
            {
                XmlElement child = doc.CreateElement("UserProperty");
                child.SetAttribute("Name", property.Name);
                child.SetAttribute("Type", property.Type.ToString());
                child.InnerText = property.ValueText;
                element.AppendChild(child);
            }
            return element;
        }
    }

    public class UserProperty
    {
        private readonly UserProperties _parent;

        internal UserProperty(UserProperties parent, string name, OlUserPropertyType type)
        {
            _parent = parent;
            Name = name;
            Type = type;
            Value = DefaultValue(type);
        }

        public string Name { get; private set; }

        public OlUserPropertyType Type { get; private set; }

        public object Value { get; set; }

        /// <summary>
        /// Takes the property off its item.
        /// </summary>
        public void Delete()
        {
            _parent.Delete(this);
        }

        /// <summary>
        /// The value as the store file keeps it.
        /// </summary>
        internal string ValueText
        {
            get
            {
                if (Value is DateTime)
                {
                    return OutlookItem.FormatDate((DateTime)Value);
                }
                return Convert.ToString(Value, CultureInfo.InvariantCulture) ?? string.Empty;
            }
            set
            {
                switch (Type)
                {
                    case OlUserPropertyType.olNumber:
                        Value = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case OlUserPropertyType.olInteger:
                        Value = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case OlUserPropertyType.olYesNo:
                        Value = bool.Parse(value);
                        break;
                    case OlUserPropertyType.olDateTime:
                        Value = OutlookItem.ParseDate(value);
                        break;
                    default:
                        Value = value;
                        break;
                }
            }
        }

        private static object DefaultValue(OlUserPropertyType type)
        {
            switch (type)
            {
                case OlUserPropertyType.olNumber:
                    return 0.0;
                case OlUserPropertyType.olInteger:
                    return 0;
                case OlUserPropertyType.olYesNo:
                    return false;
                case OlUserPropertyType.olDateTime:
                    return new DateTime(4501, 1, 1);
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// A mail's list kept in the store as one element with a child element per entry
    /// (Recipients and Attachments): 1-based, as in Outlook.
    /// </summary>
    public abstract class StoredList<T> : IEnumerable
    {
        private readonly List<T> _entries = new List<T>();
        private readonly string _elementName;
        private readonly string _childName;

        internal StoredList(string elementName, string childName)
        {
            _elementName = elementName;
            _childName = childName;
        }

        public int Count
        {
            get { return _entries.Count; }
        }

        public T this[int index]
        {
            get { return _entries[index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _entries.ToArray().GetEnumerator();
        }

        internal void Read(XmlElement element)
        {
            _entries.Clear();
            if (element == null)
            {
                return;
            }

            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null)
                {
                    _entries.Add(ReadEntry(child));
                }
            }
        }

        internal XmlElement Write(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement(_elementName);
            foreach (T entry in _entries)
            {
                XmlElement child = doc.CreateElement(_childName);
                WriteEntry(child, entry);
                element.AppendChild(child);
            }
            return element;
        }

        protected abstract T ReadEntry(XmlElement child);

        protected abstract void WriteEntry(XmlElement child, T entry);
    }

    public class Recipients : StoredList<Recipient>
    {
        internal Recipients()
            : base("Recipients", "Recipient")
        {
        }

        protected override Recipient ReadEntry(XmlElement child)
        {
            return new Recipient(child.GetAttribute("Name"), child.GetAttribute("Address"));
        }

        protected override void WriteEntry(XmlElement child, Recipient recipient)
        {
            child.SetAttribute("Name", recipient.Name);
            child.SetAttribute("Address", recipient.Address);
        }
    }

    public class Recipient
    {
        internal Recipient(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; private set; }

        public string Address { get; private set; }
    }

    public class Attachments : StoredList<Attachment>
    {
        internal Attachments()
            : base("Attachments", "Attachment")
        {
        }

        protected override Attachment ReadEntry(XmlElement child)
        {
            return new Attachment(child.GetAttribute("FileName"), Convert.FromBase64String(child.InnerText.Trim()));
        }

        protected override void WriteEntry(XmlElement child, Attachment attachment)
        {
            child.SetAttribute("FileName", attachment.FileName);
            child.InnerText = Convert.ToBase64String(attachment.Content);
        }
    }

    public class Attachment
    {
        internal Attachment(string fileName, byte[] content)
        {
            FileName = fileName;
            Content = content;
        }

        public string FileName { get; private set; }

        /// <summary>
        /// In this stub, DisplayName is read-only and always equals FileName. Outlook's DisplayName
        /// can be set and can differ from the file name.
        /// </summary>
        public string DisplayName
        {
            get { return FileName; }
        }

        /// <summary>
        /// The size in bytes.
        /// </summary>
        public int Size
        {
            get { return Content.Length; }
        }

        internal byte[] Content { get; private set; }

        /// <summary>
        /// Writes the attachment's bytes to the file at path.
        /// </summary>
        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, Content);
        }
    }
}

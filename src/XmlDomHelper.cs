/*
 * Each instance holds one XmlDocument, loaded from a file path or from XML text, and converts
 * between it and INode trees. ReadNode walks elements recursively: attributes and leaf elements
 * become key/value entries, and deeper elements become nested child nodes. toXml and WriteXml go
 * the other way, writing keys that start with "@" as attributes and all other keys as child
 * elements. MergeXml copies text values from a second document into matching paths of the held
 * one. It never adds elements. LoadXml retries once after removing characters XML 1.0 forbids.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace EvnoVel
{
    /// <summary>
    /// Helper to operate on XML 
    /// </summary>
    public class XmlDomHelper
    {
 
        /// <summary>
        /// The one document that every read and merge method works on. LoadXml, OpenXml and
        /// MergeNode all change it in place.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();
        private static Logger logger = new Logger(typeof(XmlDomHelper));

        public XmlDomHelper()
        {
        }

        public XmlDomHelper(string xml)
        {
            // Strings ending in ".xml" or ".XML" are loaded as file paths, and anything else as
            // XML text; mixed case such as ".Xml" counts as text. A LoadXml failure here is logged
            // and leaves the document empty.
            if (xml.EndsWith(".xml") || xml.EndsWith(".XML"))
            {
                // OpenXml has no try/catch, so a missing file or malformed XML throws out of the
                // constructor, unlike the text branch.
                OpenXml(xml);
            }
            else
            {
                LoadXml(xml);
            }
        }

        public string GetXml()
        {
            // Returns an empty string while nothing has been loaded.
            return xmlDoc.OuterXml;
        }

        /// <summary> 
        /// Merge another Xml from file or directly xml text, the Xml root node will not been merged 
        /// </summary> 
        public void MergeXml(string xml)
        { 
            // Parse or file errors here are not caught, so they reach the caller and the held
            // document is left unchanged.
            XmlDocument otherXmlDoc = new XmlDocument();

            if (xml.EndsWith(".xml") || xml.EndsWith(".XML"))
            {
                otherXmlDoc.Load(xml);
            }
            else
            {
                otherXmlDoc.LoadXml(xml);
            }

            // The leading "//" matches the root name anywhere in the held document, so paths start
            // like //Settings/.
            MergeNode(otherXmlDoc.DocumentElement, "//");
        }

        /// <summary> 
        /// Merge Xml Node 
        /// </summary>
        /// <param name="sourceNode">original node</param> 
        /// <param name="path">current node path</param> 
        public void MergeNode(XmlNode sourceNode, string path)
        {
            // A null node or an empty path returns without changing anything.
            if ((sourceNode != null) && (!string.IsNullOrEmpty(path)))
            {
                string currentPath = path + sourceNode.Name;
                // The leaf case is only an element whose sole child is a Text node. CDATA or mixed
                // content goes to the recursive branch instead.
                if ((sourceNode.ChildNodes.Count == 1) && (sourceNode.ChildNodes[0].NodeType == XmlNodeType.Text))
                {
                    // Only the first match is updated. Source leaves with no match in the held
                    // document are dropped, not added.
                    XmlNode targetNode = xmlDoc.SelectSingleNode(currentPath);
                    if (targetNode != null)
                    {
                        if (!targetNode.HasChildNodes)
                        {
                            // A matched element with no children gets an empty text node first, so
                            // ChildNodes[0] exists for the assignment below.
                            targetNode.AppendChild(xmlDoc.CreateTextNode(string.Empty));
                        }

                        targetNode.ChildNodes[0].Value = sourceNode.ChildNodes[0].Value;
                    }
                }
                else
                {
                    // Looks only for a direct child element called Name.
                    XmlNode nameNode = sourceNode.SelectSingleNode("Name");
                    if ((nameNode != null) && (nameNode.ChildNodes.Count == 1) && (nameNode.ChildNodes[0].NodeType == XmlNodeType.Text))
                    {
                        // Siblings with a Name child are told apart by its text, giving paths like
                        // //Settings/Item[Name=concat('Mail', '')]/Value; concat() lets the text hold
                        // an apostrophe, which a quoted literal cannot.
                        currentPath = currentPath + "[Name=concat('" + nameNode.ChildNodes[0].Value.Replace("'", "', \"'\", '") + "', '')]";
                    }

                    // For Name text O'Brien the path becomes Item[Name=concat('O', "'", 'Brien',
                    // '')]/, and each child extends it. The Name child itself is recursed too, but
                    // it copies its own value back onto the match.
                    currentPath = currentPath + @"/";

                    foreach (XmlNode childNode in sourceNode.ChildNodes)
                    {
                        MergeNode(childNode, currentPath);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on success and also for null or empty input. In that case nothing is parsed
        /// and the previous content stays.
        /// </summary>
        public bool LoadXml(string xml)
        {
            try
            {
                if (!string.IsNullOrEmpty(xml))
                {
                    xmlDoc.LoadXml(xml);
                }
            }
            catch (System.Exception ex)
            {
                // Only a parse error whose message mentions an invalid character is retried after
                // stripping. Other errors are logged and return false.
                if (ex.Message.ToLower().IndexOf("invalid character") > -1)
                {
                    try
                    {
                        // The stripped text is reloaded once. If that still fails, the second
                        // error is logged and false is returned.
                        xml = StripInvalidXMLCharacters(xml);
                        xmlDoc.LoadXml(xml);
                    }
                    catch (System.Exception ex2)
                    {
                        logger.ErrorLog(ex2);
                        return false;
                    }
                }
                else
                {
                    logger.ErrorLog(ex);
                    return false;
                }
            }

            return true;
        }

        public bool OpenXml(string file)
        {
            xmlDoc.Load(file);
            // Always returns true. Load errors propagate as exceptions.
            return true;
        }

        public List<XmlNode> GetChildNodes()
        {
            // Lists only the direct element children of the root. It is empty when no document is
            // loaded.
            return GetChildNodes(xmlDoc.DocumentElement);
        }

        public XmlNode GetRoot()
        {
            return xmlDoc.DocumentElement;
        }

        public List<T> ReadNodes<T>(string xpath) where T : INode,new()
        {
            List<T> resultList = new List<T>();

            XmlNodeList nodes = xmlDoc.SelectNodes(xpath);
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    // The XPath may match attributes or text nodes, and these are skipped. Only
                    // elements become T instances.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        T n = this.ReadNode<T>(node);
                        resultList.Add(n);
                    }
                }
            }

            return resultList;
        }

        public List<T> ReadAll<T>() where T : INode,new()
        {
            List<T> resultList = new List<T>();

            XmlNode node = xmlDoc.DocumentElement;
            if (node != null)
            {
                // Reads just one level below the root. Each direct element child becomes one T,
                // and deeper levels come through ReadNode's recursion.
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        T n = this.ReadNode<T>(childNode);
                        resultList.Add(n);
                    }
                }
            }

            return resultList;
        }

        public T ReadNode<T>(string xpath) where T : INode,new()
        {
            // With no match the caller gets a new, empty T, never null.
            T result = new T();
            XmlNode node = xmlDoc.SelectSingleNode(xpath);
            if (node != null)
            {
                result = this.ReadNode<T>(node);
            }

            return result;
        }

        public T ReadNode<T>(XmlNode parentNode) where T : INode,new()
        {
            T result = new T();
            if (parentNode != null)
            {
                // "nodename" is stored first so WriteXml can reopen an element with the same name.
                // A leaf child or attribute called nodename would be set after it under the same
                // key.
                result.SetAttribute("nodename", parentNode.Name);

                foreach (XmlAttribute attr in parentNode.Attributes)
                {
                    // Keys are stored without an "@" prefix, so toXml writes these values back as
                    // child elements rather than attributes.
                    result.SetAttribute(attr.Name, attr.Value);
                }

                foreach (XmlNode node in parentNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        // An element with at most one child, not itself an element, becomes a
                        // key/value pair on result. Any other becomes a nested T.
                        if (node.ChildNodes.Count <= 1 && !(node.FirstChild is XmlElement))
                        {
                            string key = node.Name;
                            // For example, <Port>80</Port> gives Port="80", and <Flag/> gives
                            // Flag="" because it has no children.
                            string val = node.ChildNodes.Count == 1 ? node.ChildNodes[0].Value : string.Empty;
                            result.SetAttribute(key, val);
                        }
                        else
                        {
                            // The nested element becomes a child T, read by the same rules.
                            result.AppendChild(this.ReadNode<T>(node));
                        }
                    }
                }
            }

            return result;
        }
        
        public string toXml(INode node)
        {
            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = CreateStringBuilderXmlWriter(sb))
            {
                // The node is wrapped in a fixed root element, so the output always has one
                // document element.
                writer.WriteStartElement("root");
                WriteXml(node, writer);
                writer.WriteEndElement();

                writer.Close();
            }

            return sb.ToString();
        }

        public string toXml<T>(List<T> list, string rootName) where T : INode
        {
            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = CreateStringBuilderXmlWriter(sb))
            {
                // An empty list still yields the bare root element, like <Items />.
                writer.WriteStartElement(rootName);
                foreach (T node in list)
                {
                    WriteXml(node, writer);
                }
                writer.WriteEndElement();

                writer.Close();
            }

            return sb.ToString();
        }

        private XmlWriter CreateStringBuilderXmlWriter(StringBuilder sb)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            // The declaration is omitted, so the string can be embedded directly in other XML.
            settings.OmitXmlDeclaration = true;
            return XmlWriter.Create(sb,settings);
        }

        static void WriteXml(INode node, XmlWriter writer)
        {
            // Every INode must carry a "nodename" value, or the element name is missing.
            writer.WriteStartElement(node.GetAttribute("nodename"));

            // Keys are read in two passes. XmlWriter accepts attributes only before an element's
            // content, so "@" keys must be written before any child element.
            IEnumerator enumKey = node.GetAttributeKeys();

            while (enumKey.MoveNext())
            {
                string key = (string)enumKey.Current;
                if (key != null && key.StartsWith(@"@"))
                {
                    // The "@" is dropped, so a key @id is written as id="…".
                    writer.WriteAttributeString(key.Substring(1), node.GetAttribute(key));
                }
            }

            // The same enumerator is rewound for the second pass instead of asking for a new one.
            enumKey.Reset();
            while (enumKey.MoveNext())
            {
                string key = (string)enumKey.Current;
                if (key != null && !key.StartsWith(@"@"))
                {
                    //need to strip invalid char
                    string tempValue = node.GetAttribute(key);
                    // Null or empty values skip cleaning, and WriteElementString writes them as
                    // empty elements. The writer escapes &, < and > itself.
                    string validValue = string.IsNullOrEmpty(tempValue) ? tempValue : Regex.Replace(tempValue, @"[\u0000-\u0008\u000B\u000C\u000E-\u001F]", string.Empty);
                    // The regex drops the C0 control characters except tab, LF and CR, which
                    // XmlWriter would reject.
                    writer.WriteElementString(key, validValue);
                }
            }

            IEnumerator enumChild = node.GetChildren();
            while (enumChild.MoveNext())
            {
                // Child nodes are written after the element-valued keys, recursively with the same
                // rules.
                WriteXml((INode)enumChild.Current, writer);
            }

            writer.WriteEndElement();
        }

        private List<XmlNode> GetChildNodes(XmlNode parentNode)
        {
            List<XmlNode> childNodeList = new List<XmlNode>();

            if (parentNode != null)
            {
                foreach (XmlNode childNode in parentNode.ChildNodes)
                {
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        childNodeList.Add(childNode);
                    }
                }
            }

            return childNodeList;
        }

        private string StripInvalidXMLCharacters(string xml)
        {
            // The builder is sized to the input length, because output is never longer than input.
            StringBuilder strippedXML = new StringBuilder(xml.Length);
            
            for(int i = 0; i < xml.Length; i++)
            {
                char c = xml[i];

                int intUTF = (int)c;

                // Keeps tab, LF, CR, 0x20–0xD7FF, 0xE000–0xFFFD and both halves of a valid
                // surrogate pair. The i-1 test keeps the low half. Lone surrogates, 0xFFFE, 0xFFFF
                // and controls such as 0x1 are dropped and logged one at a time.
                if ((intUTF == 0x9) ||
                    (intUTF == 0xA) ||
                    (intUTF == 0xD) ||
                    ((intUTF >= 0x20) && (intUTF <= 0xD7FF)) ||
                    ((intUTF >= 0xE000) && (intUTF <= 0xFFFD)) ||
                    char.IsSurrogatePair(xml, i) || ((i > 0) && char.IsSurrogatePair(xml, i - 1)))
                    strippedXML.Append(c);
                else
                    logger.ExtendLog(string.Format("Removes an illegal XML character from XML string:{0} \n ", c));
            }

            return strippedXML.ToString();
        }
    }
}

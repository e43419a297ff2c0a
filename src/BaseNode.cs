/*
 * Keeps a node's string attributes in a hashtable keyed by name and its child nodes in an ordered
 * list. Booleans are stored as the strings "1" or "0", and only "1" reads back as true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvnoVel
{
    public class BaseNode : INode
    {
        public BaseNode()
        {
            Attributes = new Hashtable();
            Children = new ArrayList();
        }
        protected Hashtable Attributes { get; private set; }
        protected ArrayList Children { get; private set; }
        public virtual bool GetBoolAttribute(String name)
        {
            // An attribute that is missing, or holds any string other than "1", gives false.
            return (GetAttribute(name) == "1");
        }

        public virtual String GetAttribute(String name)
        {
            return (String)Attributes[name];
        }

        public IEnumerator GetAttributeKeys()
        {
            return Attributes.Keys.GetEnumerator();
        }
        public ICollection GetAttributes()
        {
            return Attributes.Keys;
        }

        public virtual void SetAttribute(String name, bool value)
        {
            SetAttribute(name, value ? "1" : "0");
        }

        public virtual void SetAttribute(String name, String value)
        {
            // Assigning through the indexer replaces an existing value for the same name instead
            // of throwing on a duplicate key.
            Attributes[name] = value;
        }

        public void AppendChild(INode node)
        {
            Children.Add(node);
        }

        public IEnumerator GetChildren()
        {
            return Children.GetEnumerator();
        }
    }
}

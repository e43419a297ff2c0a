/*
 * Describes a node with named string attributes and child nodes, both exposed through non-generic
 * enumerators.
 */
using System.Collections;

namespace EvnoVel
{
    public interface INode
    {
        string GetAttribute(string name);

        IEnumerator GetAttributeKeys();

        void SetAttribute(string name, string value);

        void AppendChild(INode node);

        IEnumerator GetChildren();
    }
}

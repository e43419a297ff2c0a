// Stands in for mshtml (the Internet Explorer HTML document over COM, mshtml.dll), which is not on
// these machines: the loaded page as IHTMLDocument2, whose `all` collection finds the page's input
// elements (by id or name, with their HTML-decoded value) and script elements (by id, with their
// text). Only the members the add-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace mshtml
{
    public interface IHTMLElement
    {
        string id { get; }
        string tagName { get; }
        string innerHTML { get; }
    }

    public interface IHTMLInputElement
    {
        string name { get; }
        string type { get; }
        string value { get; }
    }

    public interface HTMLScriptElement : IHTMLElement
    {
        string text { get; }
    }

    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }

        /// <summary>
        /// With a string name, the index-th element whose id or name is that name (case ignored),
        /// or null; with a number, the element at that position.
        /// </summary>
        object item(object name, object index);
    }

    public interface IHTMLWindow2
    {
        object execScript(string code, string language);
    }

    public interface IHTMLDocument2
    {
        IHTMLElementCollection all { get; }
        IHTMLWindow2 parentWindow { get; }
    }

    /// <summary>A loaded page: its inputs and scripts, in document order.</summary>
    internal class HtmlPage : IHTMLDocument2, IHTMLElementCollection, IHTMLWindow2
    {
        private static readonly Regex Tags = new Regex(
            @"<!--.*?-->|<script\b([^>]*)>(.*?)</script\s*>|<input\b([^>]*)>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        private static readonly Regex Attributes = new Regex(
            @"([^\s=/>""']+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?",
            RegexOptions.Compiled);

        private static readonly Regex WindowClose = new Regex(@"\bwindow\s*\.\s*close\s*\(\s*\)", RegexOptions.Compiled);

        private readonly List<Element> _elements = new List<Element>();
        private readonly Action _close;

        public HtmlPage(string html, Action close)
        {
            _close = close;
            foreach (Match match in Tags.Matches(html ?? string.Empty))
            {
                if (match.Groups[2].Success)
                {
                    var script = new ScriptElement(ReadAttributes(match.Groups[1].Value), match.Groups[2].Value);
                    _elements.Add(script);
                    // Scripts are never run in this stub. A page counts as closing when the text
                    // of any of its scripts contains window.close(), even where Internet Explorer
                    // would never reach that call.
                    CallsWindowClose |= WindowClose.IsMatch(script.innerHTML);
                }
                else if (match.Groups[3].Success)
                {
                    _elements.Add(new InputElement(ReadAttributes(match.Groups[3].Value)));
                }
            }
        }

        /// <summary>True when one of the page's scripts calls window.close().</summary>
        internal bool CallsWindowClose { get; private set; }

        public IHTMLElementCollection all
        {
            get { return this; }
        }

        public IHTMLWindow2 parentWindow
        {
            get { return this; }
        }

        /// <summary>
        /// Counts only the page's input and script elements, while mshtml's all collection holds
        /// every element of the page.
        /// </summary>
        public int length
        {
            get { return _elements.Count; }
        }

        public object item(object name, object index)
        {
            if (name is int position)
            {
                return position >= 0 && position < _elements.Count ? _elements[position] : null;
            }

            // A string name with no index gives the first match here, where mshtml gives a
            // collection when several elements match.
            var wanted = Convert.ToString(name);
            var skip = index is int n ? n : 0;
            foreach (var element in _elements)
            {
                if (wanted.Equals(element.id, StringComparison.OrdinalIgnoreCase)
                    || wanted.Equals(element.Attribute("name"), StringComparison.OrdinalIgnoreCase))
                {
                    if (skip-- == 0)
                    {
                        return element;
                    }
                }
            }

            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        /// <summary>Runs nothing but window.close(), which closes the window.</summary>
        public object execScript(string code, string language)
        {
            // Any other script is ignored and the result is always null, unlike Internet Explorer,
            // which runs the whole code in the given language.
            if (code != null && WindowClose.IsMatch(code))
            {
                _close();
            }

            return null;
        }

        private static Dictionary<string, string> ReadAttributes(string text)
        {
            var attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match match in Attributes.Matches(text))
            {
                var key = match.Groups[1].Value;
                if (!attributes.ContainsKey(key))
                {
                    var value = match.Groups[2].Success ? match.Groups[2].Value
                        : match.Groups[3].Success ? match.Groups[3].Value
                        : match.Groups[4].Value;
                    attributes.Add(key, WebUtility.HtmlDecode(value));
                }
            }

            return attributes;
        }

        private abstract class Element : IHTMLElement
        {
            private readonly Dictionary<string, string> _attributes;

            protected Element(Dictionary<string, string> attributes)
            {
                _attributes = attributes;
            }

            public string id
            {
                get { return Attribute("id"); }
            }

            public abstract string tagName { get; }

            public virtual string innerHTML
            {
                get { return string.Empty; }
            }

            public string Attribute(string key)
            {
                string value;
                return _attributes.TryGetValue(key, out value) ? value : null;
            }
        }

        private class InputElement : Element, IHTMLInputElement
        {
            public InputElement(Dictionary<string, string> attributes) : base(attributes)
            {
            }

            public override string tagName
            {
                get { return "INPUT"; }
            }

            public string name
            {
                get { return Attribute("name"); }
            }

            public string type
            {
                get { return Attribute("type") ?? "text"; }
            }

            public string value
            {
                get { return Attribute("value") ?? string.Empty; }
            }
        }

        private class ScriptElement : Element, HTMLScriptElement
        {
            private readonly string _text;

            public ScriptElement(Dictionary<string, string> attributes, string text) : base(attributes)
            {
                _text = text;
            }

            public override string tagName
            {
                get { return "SCRIPT"; }
            }

            public override string innerHTML
            {
                get { return _text; }
            }

            public string text
            {
                get { return _text; }
            }
        }
    }
}

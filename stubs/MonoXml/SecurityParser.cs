// Stand-in for Mono.Xml (the game's copy of Mono's SecurityParser with a static LoadAndGetXml, and its
// SecurityElementXPath helper): XML read by System.Xml into SecurityElement trees, and a slash-path walker.
using System.Collections;
using System.Security;
using System.Text;
using System.Xml;

namespace Mono.Xml
{
    public class SecurityParser
    {
        // The root element of the document, with its attributes, child elements and text.
        public static SecurityElement LoadAndGetXml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml.TrimStart('\uFEFF'));
            return doc.DocumentElement == null ? null : Convert(doc.DocumentElement);
        }

        static SecurityElement Convert(XmlElement e)
        {
            var text = new StringBuilder();
            foreach (XmlNode n in e.ChildNodes)
                if (n is XmlText || n is XmlCDataSection || n is XmlSignificantWhitespace) text.Append(n.Value);
            string body = text.ToString();
            var se = new SecurityElement(e.Name, body.Trim().Length == 0 ? null : SecurityElement.Escape(body));
            foreach (XmlAttribute a in e.Attributes) se.AddAttribute(a.Name, SecurityElement.Escape(a.Value));
            foreach (XmlNode n in e.ChildNodes)
                if (n is XmlElement child) se.AddChild(Convert(child));
            return se;
        }
    }

    public static class SecurityElementXPath
    {
        // "a/b" walks child elements by tag from node; "/a/b" starts at the document root, which node is
        // (or holds as a child named a). The first match, or null.
        public static SecurityElement SelectSingleNode(SecurityElement node, string path)
        {
            ArrayList found = Select(node, path, true);
            return found.Count > 0 ? (SecurityElement)found[0] : null;
        }

        // Every element that the path reaches, in document order (empty for a null node).
        public static ArrayList SelectNodes(SecurityElement node, string path) => Select(node, path, false);

        static ArrayList Select(SecurityElement node, string path, bool first)
        {
            var current = new ArrayList();
            if (node == null || path == null) return current;
            string[] steps = path.Split('/');
            int i = 0;
            if (path.StartsWith("/"))
            {
                i = 1;
                if (steps.Length > 1 && node.Tag == steps[1]) i = 2;
            }
            current.Add(node);
            for (; i < steps.Length; i++)
            {
                if (steps[i].Length == 0 || steps[i] == ".") continue;
                var next = new ArrayList();
                foreach (SecurityElement e in current)
                {
                    if (e.Children == null) continue;
                    foreach (SecurityElement c in e.Children)
                        if (c.Tag == steps[i] || steps[i] == "*") next.Add(c);
                }
                current = next;
                if (current.Count == 0) break;
            }
            if (first && current.Count > 1) current.RemoveRange(1, current.Count - 1);
            return current;
        }
    }
}

// Stand-in for the third-party Microsoft.XmlDiffPatch library: XmlDiff.Compare tells whether two
// XML nodes are equal under the options given, and writes where they first differ.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.XmlDiffPatch
{
    [Flags]
    public enum XmlDiffOptions
    {
        None = 0,
        IgnoreComments = 1,
        IgnoreWhitespace = 2,
    }

    public enum XmlDiffAlgorithm
    {
        Auto,
    }

    public class XmlDiff
    {
        public XmlDiff(XmlDiffOptions options)
        {
            Options = options;
        }

        public XmlDiffOptions Options { get; set; }
        public XmlDiffAlgorithm Algorithm { get; set; }

        /// <summary>
        /// True when the nodes are equal: same names, the same attributes in any order, and the same
        /// children in order. Comments and whitespace count unless the options say to ignore them.
        /// Where they differ, the diffgram (if any) gets an element naming the path of the first
        /// difference.
        /// </summary>
        public bool Compare(XmlNode sourceNode, XmlNode changedNode, XmlWriter diffgramWriter)
        {
            string path = Difference(sourceNode, changedNode, "");
            if (diffgramWriter != null)
            {
                diffgramWriter.WriteStartElement("xd", "xmldiff", "http://schemas.microsoft.com/xmltools/2002/xmldiff");
                if (path != null)
                {
                    diffgramWriter.WriteStartElement("xd", "change", "http://schemas.microsoft.com/xmltools/2002/xmldiff");
                    diffgramWriter.WriteAttributeString("match", path);
                    diffgramWriter.WriteEndElement();
                }
                diffgramWriter.WriteEndElement();
                diffgramWriter.Flush();
            }
            return path == null;
        }

        private bool Ignore(XmlDiffOptions o)
        {
            return (Options & o) != 0;
        }

        private List<XmlNode> Children(XmlNode n)
        {
            var l = new List<XmlNode>();
            foreach (XmlNode c in n.ChildNodes)
            {
                if (c.NodeType == XmlNodeType.Comment && Ignore(XmlDiffOptions.IgnoreComments))
                    continue;
                if ((c.NodeType == XmlNodeType.Whitespace || c.NodeType == XmlNodeType.SignificantWhitespace)
                    && Ignore(XmlDiffOptions.IgnoreWhitespace))
                    continue;
                if (c.NodeType == XmlNodeType.XmlDeclaration || c.NodeType == XmlNodeType.DocumentType)
                    continue;
                l.Add(c);
            }
            return l;
        }

        private string Text(string s)
        {
            if (s == null || !Ignore(XmlDiffOptions.IgnoreWhitespace))
                return s;
            return Regex.Replace(s.Trim(), @"\s+", " ");
        }

        /// <summary>The path of the first difference below the two nodes, or null when equal.</summary>
        private string Difference(XmlNode a, XmlNode b, string path)
        {
            if (a == null || b == null)
                return a == b ? null : path + "/";
            path += "/" + a.Name;
            if (a.NodeType != b.NodeType || a.LocalName != b.LocalName || a.NamespaceURI != b.NamespaceURI)
                return path;
            if (a.NodeType != XmlNodeType.Element && a.NodeType != XmlNodeType.Document)
                return Text(a.Value) == Text(b.Value) ? null : path;
            if (a.Attributes != null)
            {
                var aa = Attributes(a);
                var ba = Attributes(b);
                if (aa.Count != ba.Count || aa.Any(p => { string v; return !ba.TryGetValue(p.Key, out v) || v != p.Value; }))
                    return path + "/@";
            }
            var ac = Children(a);
            var bc = Children(b);
            for (int i = 0; i < Math.Max(ac.Count, bc.Count); i++)
            {
                if (i >= ac.Count || i >= bc.Count)
                    return path + "/" + (i + 1);
                var d = Difference(ac[i], bc[i], path);
                if (d != null)
                    return d;
            }
            return null;
        }

        private static Dictionary<string, string> Attributes(XmlNode n)
        {
            var d = new Dictionary<string, string>();
            foreach (XmlAttribute at in n.Attributes)
            {
                if (at.Name == "xmlns" || at.Prefix == "xmlns")
                    continue;
                d["{" + at.NamespaceURI + "}" + at.LocalName] = at.Value;
            }
            return d;
        }
    }
}

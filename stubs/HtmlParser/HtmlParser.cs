// Stand-in for Winista HtmlParser (not served as a package): the parser, filter, node and tag
// members that OblaTro.Util calls, handing the parsing on to HtmlAgilityPack.
using System;
using System.Collections.Generic;
using System.Text;
using HtmlAgilityPack;
using Winista.Text.HtmlParser.Filters;
using Winista.Text.HtmlParser.Tags;
using Winista.Text.HtmlParser.Util;

namespace Winista.Text.HtmlParser
{
    public interface INode
    {
        INode NextSibling { get; }
        NodeList Children { get; }
        string ToHtml();
        string ToPlainTextString();
    }

    public interface ITag : INode
    {
        string TagName { get; }
        string GetAttribute(string name);
    }

    public class Parser
    {
        private readonly HtmlDocument document = new HtmlDocument();

        public static Parser CreateParser(string html, string charset)
        {
            Parser parser = new Parser();
            parser.document.LoadHtml(html ?? string.Empty);
            return parser;
        }

        /// <summary>
        /// Every node of the page, in document order and at any depth, that the filter accepts.
        /// </summary>
        public NodeList Parse(NodeFilter filter)
        {
            NodeList list = new NodeList();
            Collect(document.DocumentNode, filter, list);
            return list;
        }

        private static void Collect(HtmlNode parent, NodeFilter filter, NodeList list)
        {
            foreach (HtmlNode child in parent.ChildNodes)
            {
                INode node = Node.Wrap(child);
                if (filter == null || filter.Accept(node))
                    list.Add(node);
                Collect(child, filter, list);
            }
        }
    }

    /// <summary>
    /// A text or comment node; tags derive from TagNode.
    /// </summary>
    public class Node : INode
    {
        protected readonly HtmlNode Inner;

        protected Node(HtmlNode inner)
        {
            Inner = inner;
        }

        internal static INode Wrap(HtmlNode node)
        {
            if (node == null) return null;
            if (node.NodeType != HtmlNodeType.Element) return new Node(node);
            switch (node.Name.ToLowerInvariant())
            {
                case "div": return new Div(node);
                case "h1": case "h2": case "h3": case "h4": case "h5": case "h6": return new HeadingTag(node);
                case "input": return new InputTag(node);
                case "th": return new TableHeader(node);
                default: return new TagNode(node);
            }
        }

        public INode NextSibling { get { return Wrap(Inner.NextSibling); } }

        public NodeList Children
        {
            get
            {
                NodeList list = new NodeList();
                foreach (HtmlNode child in Inner.ChildNodes) list.Add(Wrap(child));
                return list;
            }
        }

        public string ToHtml() { return Inner.OuterHtml; }

        public string ToPlainTextString() { return HtmlEntity.DeEntitize(Inner.InnerText); }
    }

    public class TagNode : Node, ITag
    {
        internal TagNode(HtmlNode inner) : base(inner) { }

        public string TagName { get { return Inner.Name.ToUpperInvariant(); } }

        /// <summary>
        /// The attribute's value, whatever the case of its name; null when the tag has none.
        /// </summary>
        public string GetAttribute(string name)
        {
            HtmlAttribute attribute = Inner.Attributes[name.ToLowerInvariant()];
            return attribute == null ? null : HtmlEntity.DeEntitize(attribute.Value);
        }
    }
}

namespace Winista.Text.HtmlParser.Tags
{
    public class Div : TagNode { internal Div(HtmlNode inner) : base(inner) { } }

    public class HeadingTag : TagNode { internal HeadingTag(HtmlNode inner) : base(inner) { } }

    public class InputTag : TagNode { internal InputTag(HtmlNode inner) : base(inner) { } }

    public class TableHeader : TagNode { internal TableHeader(HtmlNode inner) : base(inner) { } }
}

namespace Winista.Text.HtmlParser.Filters
{
    public abstract class NodeFilter
    {
        public abstract bool Accept(INode node);
    }

    /// <summary>
    /// Accepts the nodes of one tag class (Div, HeadingTag...); none when the class is null.
    /// </summary>
    public class NodeClassFilter : NodeFilter
    {
        private readonly Type nodeClass;

        public NodeClassFilter(Type nodeClass)
        {
            this.nodeClass = nodeClass;
        }

        public override bool Accept(INode node)
        {
            return nodeClass != null && nodeClass.IsInstanceOfType(node);
        }
    }
}

namespace Winista.Text.HtmlParser.Util
{
    public class NodeList : List<INode>
    {
        public string ToHtml()
        {
            StringBuilder html = new StringBuilder();
            foreach (INode node in this) html.Append(node.ToHtml());
            return html.ToString();
        }
    }
}

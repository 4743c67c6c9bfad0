/*
 * Converts an HTML string to XAML text in two passes. Parse walks the input once, building a tree
 * of Node objects and closing elements as end tags and implied paragraph or list-item ends
 * require. The writer then walks that tree: WriteBlocks groups it into Sections, Lists and
 * Paragraphs, WriteInlines emits Runs, LineBreaks and inline spans while one InlineState per
 * paragraph tracks white space, and ElementProperties with MapStyle turn presentational attributes
 * and CSS into XAML property attributes. Apart from the static DefaultElementProperties, each call
 * works on its own tree, writer and state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Turns HTML into FlowDocument or Section XAML: paragraphs, headings, line breaks, bold,
    /// italic, underline, spans and font tags, links and lists, with the inline styles that
    /// MapStyle knows. Other elements keep only their content; head, script and style are
    /// dropped. The HTML may be malformed: unclosed elements end where their parent ends. It
    /// names no WPF type, so it also runs where WPF is absent.
    /// </summary>
    public static class HtmlToXamlConverter
    {
        /// <summary>
        /// Every element is written in this namespace, so the root carries it as the default xmlns
        /// and the children need no prefix.
        /// </summary>
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Deeper elements are read as part of their parent's content, which keeps the
        /// recursive writer off the end of the stack.
        /// </summary>
        private const int MaxDepth = 100;

        /// <summary>
        /// Elements that never have content: Parse does not make them the current element, so text
        /// after them goes to their parent.
        /// </summary>
        private static readonly HashSet<string> VoidElements = Names("area base br col embed hr img input link meta param source track wbr");
        /// <summary>
        /// Skipped with all their content by both writers; script and style never even become
        /// nodes, as Parse skips them.
        /// </summary>
        private static readonly HashSet<string> DroppedElements = Names("head script style title noscript template");
        /// <summary>
        /// Tags that start blocks: they end an open paragraph in CloseImplied, split paragraphs in
        /// WriteBlocks and are set on lines of their own by WriteInlines.
        /// </summary>
        private static readonly HashSet<string> BlockElements = Names("address article aside blockquote body center dd div dl dt fieldset figure footer form h1 h2 h3 h4 h5 h6 header hr html li main nav ol p pre section table tbody td tfoot th thead tr ul");
        /// <summary>
        /// Bare numbers, passed through MapStyle as font-size together with a bold weight.
        /// </summary>
        private static readonly Dictionary<string, string> HeadingSizes = new Dictionary<string, string>
        {
            { "h1", "24" }, { "h2", "20" }, { "h3", "17" }, { "h4", "15" }, { "h5", "13" }, { "h6", "12" },
        };

        /// <summary>
        /// \G anchors the match at the index passed to Match, so it succeeds only on a tag starting
        /// exactly at i. Group 1 is the slash of an end tag, group 2 the name, group 3 the
        /// attribute text, where quoted values may hold '&gt;'. Input such as "a &lt; b" or "&lt;3"
        /// fails, and the '&lt;' is kept as text.
        /// </summary>
        private static readonly Regex Tag = new Regex(@"\G<(/?)([a-zA-Z][a-zA-Z0-9]*)((?:[^>""']|""[^""]*""|'[^']*')*)>");
        /// <summary>
        /// Group 1 is the name; the value is group 2, 3 or 4 for double-quoted, single-quoted or
        /// unquoted forms, and none of them matches for a bare attribute such as "disabled".
        /// </summary>
        private static readonly Regex Attribute = new Regex(@"([^\s=/>""']+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>""']+)))?");
        /// <summary>
        /// HTML white space only; a non-breaking space, which HtmlDecode makes from &amp;nbsp;, is
        /// not matched and so survives collapsing.
        /// </summary>
        private static readonly Regex WhiteSpace = new Regex(@"[ \t\r\n\f]+");

        /// <summary>
        /// CSS properties for the root element, for example "font-family" and "color"; the
        /// document's own styles override them.
        /// </summary>
        public static IDictionary<string, string> DefaultElementProperties { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Null input is read as empty and yields just the root element with the default
        /// properties.
        /// </summary>
        public static string ConvertHtmlToXaml(string html, bool asFlowDocument)
        {
            var root = Parse(html ?? string.Empty);
            var output = new StringBuilder();
            // The using block disposes the writer, flushing it, before output is read.
            using (var writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // The root takes Block kind, so text-decoration among the defaults is dropped
                // while text-align is kept.
                writer.WriteStartElement(asFlowDocument ? "FlowDocument" : "Section", XamlNamespace);
                WriteProperties(writer, MapStyle(DefaultElementProperties, Kind.Block));
                WriteBlocks(writer, root.Children);
                writer.WriteEndElement();
            }
            return output.ToString();
        }

        /// <summary>
        /// Which XAML properties MapStyle may emit: Block for the root, Sections, Lists and
        /// ListItems, Paragraph for p, pre and headings, Inline for Bold, Italic, Underline,
        /// Hyperlink and Span.
        /// </summary>
        private enum Kind
        {
            Block,
            Paragraph,
            Inline,
        }

        /// <summary>
        /// An element, or a text node when Name is null.
        /// </summary>
        private class Node
        {
            public string Name;
            public string Text;
            /// <summary>
            /// Zero for the root and one more than the parent for each element; text nodes keep
            /// zero, as only the current element is checked against MaxDepth.
            /// </summary>
            public int Depth;
            public Node Parent;
            /// <summary>
            /// Keys ignore case; for a repeated attribute Parse keeps the first value.
            /// </summary>
            public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly List<Node> Children = new List<Node>();
        }

        /// <summary>
        /// Where the inline writer stands: at the start of a line, and after white space (where
        /// further white space is dropped, as HTML collapses it).
        /// </summary>
        private class InlineState
        {
            /// <summary>
            /// Both start true, so a paragraph's leading white space is dropped. One instance is
            /// passed through the whole inline recursion of a paragraph, so after "&lt;b&gt;a
            /// &lt;/b&gt;" the text " c" is written as "c".
            /// </summary>
            public bool LineStart = true;
            public bool SpaceBefore = true;
        }

        #region Parsing

        /// <summary>
        /// A single left-to-right pass; current is the open element that new nodes join, and it
        /// moves only through Close, CloseImplied and the opening of a non-void element.
        /// </summary>
        private static Node Parse(string html)
        {
            // The root has no Parent, which is where the upward walks in Close and CloseImplied
            // stop.
            var root = new Node { Name = "#root" };
            var current = root;
            // Text collects here until a tag, a comment or the end of input flushes it to the
            // current element as one text node.
            var text = new StringBuilder();
            var i = 0;
            while (i < html.Length)
            {
                // A '<' at the very end of the input falls through and is kept as text.
                if (html[i] == '<' && i + 1 < html.Length)
                {
                    var next = html[i + 1];
                    // Comments, doctypes and processing instructions are skipped without a node;
                    // end is set to the index of their closing '>' (for "<!--", the index of "-->"
                    // plus 2).
                    if (next == '!' || next == '?')
                    {
                        // Comment, doctype or processing instruction.
                        var end = string.CompareOrdinal(html, i, "<!--", 0, 4) == 0
                            ? html.IndexOf("-->", i + 4, StringComparison.Ordinal) + 2
                            : html.IndexOf('>', i);
                        AddText(current, text);
                        // end before i means no end was found, and the rest of the input is
                        // skipped.
                        i = end < i ? html.Length : end + 1;
                        continue;
                    }

                    var tag = Tag.Match(html, i);
                    if (tag.Success)
                    {
                        // Text before the tag is flushed first so it keeps its place among the
                        // siblings.
                        AddText(current, text);
                        i += tag.Length;
                        // Lowercased so the case-sensitive name sets and the writer's switches
                        // match upper-case tags too.
                        var name = tag.Groups[2].Value.ToLowerInvariant();
                        if (tag.Groups[1].Length > 0)
                        {
                            current = Close(current, name);
                        }
                        else if (name == "script" || name == "style")
                        {
                            // Their text is not HTML; skip to the end tag.
                            var end = html.IndexOf("</" + name, i, StringComparison.OrdinalIgnoreCase);
                            // The end tag's '>' is searched from where "</script" or "</style" was
                            // found; when either is missing, the rest of the input is skipped. No
                            // node is added, so the element and its text vanish.
                            end = end < 0 ? -1 : html.IndexOf('>', end);
                            i = end < 0 ? html.Length : end + 1;
                        }
                        else if (current.Depth < MaxDepth)
                        {
                            // Reached only below MaxDepth; deeper start tags are ignored and their
                            // content joins the current element. CloseImplied may move current up
                            // before the node is attached, so "<p>a<div>" puts the div beside the
                            // p, not inside it.
                            current = CloseImplied(current, name);
                            var node = new Node { Name = name, Parent = current, Depth = current.Depth + 1 };
                            foreach (Match attribute in Attribute.Matches(tag.Groups[3].Value))
                            {
                                var key = attribute.Groups[1].Value;
                                // A bare attribute gets the empty string, since group 4's Value is
                                // empty when it did not match.
                                var value = attribute.Groups[2].Success ? attribute.Groups[2].Value
                                    : attribute.Groups[3].Success ? attribute.Groups[3].Value
                                    : attribute.Groups[4].Value;
                                if (!node.Attributes.ContainsKey(key))
                                {
                                    // Attribute values are entity-decoded here; text is decoded in
                                    // AddText.
                                    node.Attributes[key] = WebUtility.HtmlDecode(value);
                                }
                            }
                            current.Children.Add(node);
                            // A trailing slash, as in "<div/>", makes any element empty, not only
                            // void ones.
                            var selfClosing = tag.Groups[3].Value.TrimEnd().EndsWith("/", StringComparison.Ordinal);
                            if (!VoidElements.Contains(name) && !selfClosing)
                            {
                                current = node;
                            }
                        }
                        continue;
                    }
                }
                // Anything not consumed as a tag or comment, including a stray '<', is text.
                text.Append(html[i]);
                i++;
            }
            // Text after the last tag joins the element still open at the end.
            AddText(current, text);
            return root;
        }

        private static void AddText(Node parent, StringBuilder text)
        {
            if (text.Length > 0)
            {
                // Decoded once for the whole run, so "&amp;lt;" becomes "&lt;" and is not decoded
                // again.
                parent.Children.Add(new Node { Text = WebUtility.HtmlDecode(text.ToString()), Parent = parent });
                text.Clear();
            }
        }

        /// <summary>
        /// An end tag closes the nearest open element of its name and all inside it; one with no
        /// open element is ignored.
        /// </summary>
        private static Node Close(Node current, string name)
        {
            // The walk stops below the root, so the root is never closed. For
            // "<div><b><i>x</div>", the end tag is met with current at i and returns the div's
            // parent, closing b and i too.
            for (var node = current; node.Parent != null; node = node.Parent)
            {
                if (node.Name == name)
                {
                    return node.Parent;
                }
            }
            return current;
        }

        /// <summary>
        /// As in HTML, a block start tag ends an open paragraph, and a list item ends the open
        /// item of the same list.
        /// </summary>
        private static Node CloseImplied(Node current, string name)
        {
            // Inline start tags never close anything.
            if (!BlockElements.Contains(name))
            {
                return current;
            }
            // The walk passes inline elements and stops at the first block, so "<p><b>x<div>"
            // closes both b and p, while "<li><ul><li>" nests the inner item because the ul stops
            // the walk.
            for (var node = current; node.Parent != null; node = node.Parent)
            {
                // The p and li checks come before the block check, since p and li are themselves
                // in BlockElements.
                if (node.Name == "p" || (name == "li" && node.Name == "li"))
                {
                    return node.Parent;
                }
                if (BlockElements.Contains(node.Name))
                {
                    break;
                }
            }
            return current;
        }

        #endregion

        #region Writing

        /// <summary>
        /// Block elements become blocks; each run of other content between them becomes one
        /// paragraph.
        /// </summary>
        private static void WriteBlocks(XmlWriter writer, IEnumerable<Node> nodes)
        {
            // For "a<b>b</b><div>c</div>d" this gives Paragraph(a, Bold b), the div's Section
            // holding Paragraph(c), then Paragraph(d).
            var inlines = new List<Node>();
            foreach (var node in nodes)
            {
                // Dropped elements are skipped without flushing, so inline text on both sides of
                // them stays in one paragraph.
                if (node.Name != null && DroppedElements.Contains(node.Name))
                {
                    continue;
                }
                if (node.Name != null && BlockElements.Contains(node.Name))
                {
                    WriteParagraph(writer, inlines, null);
                    inlines.Clear();
                    WriteBlock(writer, node);
                }
                else
                {
                    inlines.Add(node);
                }
            }
            // WriteParagraph writes nothing when the collected nodes hold no content, so empty
            // gaps between blocks add no paragraphs.
            WriteParagraph(writer, inlines, null);
        }

        private static void WriteBlock(XmlWriter writer, Node node)
        {
            // Lists, hr, and paragraphs or headings without block children are handled apart;
            // every other block, and a p or heading that holds a block, becomes a Section whose
            // content goes through WriteBlocks again.
            switch (node.Name)
            {
                case "ul":
                case "ol":
                    WriteList(writer, node);
                    return;
                // A horizontal rule writes nothing.
                case "hr":
                    return;
                case "p":
                case "pre":
                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "h5":
                case "h6":
                    // A p, pre or heading whose children are all inline becomes one Paragraph
                    // carrying its own properties as Paragraph kind.
                    if (!node.Children.Any(IsBlock))
                    {
                        WriteParagraph(writer, node.Children, node);
                        return;
                    }
                    break;
            }
            // Tables, divs, body and html elements end up here, so table structure becomes nested
            // Sections.
            writer.WriteStartElement("Section", XamlNamespace);
            WriteProperties(writer, ElementProperties(node, Kind.Block));
            WriteBlocks(writer, node.Children);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes nothing for content that is only white space.
        /// </summary>
        private static void WriteParagraph(XmlWriter writer, IList<Node> inlines, Node element)
        {
            // Loose runs and whole elements both come here; "<p> </p>" yields nothing, while
            // "<p><br></p>" gives a paragraph with one LineBreak.
            if (!inlines.Any(HasContent))
            {
                return;
            }
            writer.WriteStartElement("Paragraph", XamlNamespace);
            if (element != null)
            {
                WriteProperties(writer, ElementProperties(element, Kind.Paragraph));
            }
            // pre is set here only for a pre element; WriteInlines also turns it on for a pre
            // nested in inline content. Each paragraph gets a fresh InlineState.
            WriteInlines(writer, inlines, element?.Name == "pre", false, new InlineState());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each li becomes a list item; other content between them gets an item of its own.
        /// </summary>
        private static void WriteList(XmlWriter writer, Node list)
        {
            writer.WriteStartElement("List", XamlNamespace);
            // ol numbers its items; ul, the only other tag that reaches here, gets bullets.
            WriteAttribute(writer, "MarkerStyle", list.Name == "ol" ? "Decimal" : "Disc");
            WriteProperties(writer, ElementProperties(list, Kind.Block));
            var others = new List<Node>();
            foreach (var child in list.Children)
            {
                if (child.Name == "li")
                {
                    // Content before this li, such as text directly inside the list, is written
                    // first as an item of its own.
                    WriteListItem(writer, others, null);
                    others.Clear();
                    WriteListItem(writer, child.Children, child);
                }
                else
                {
                    others.Add(child);
                }
            }
            // Flushes content after the last li.
            WriteListItem(writer, others, null);
            writer.WriteEndElement();
        }

        private static void WriteListItem(XmlWriter writer, IList<Node> content, Node item)
        {
            // A real li is written even when empty, so it still takes a place in the list; loose
            // content only when it has something to show.
            if (item == null && !content.Any(HasContent))
            {
                return;
            }
            writer.WriteStartElement("ListItem", XamlNamespace);
            if (item != null)
            {
                WriteProperties(writer, ElementProperties(item, Kind.Block));
            }
            // Item content goes through WriteBlocks, so its text becomes a Paragraph and a nested
            // ul or ol a nested List.
            WriteBlocks(writer, content);
            writer.WriteEndElement();
        }

        /// <summary>
        /// pre and inLink pass down to children, and state is shared with the caller, so
        /// white-space handling carries across element boundaries.
        /// </summary>
        private static void WriteInlines(XmlWriter writer, IEnumerable<Node> nodes, bool pre, bool inLink, InlineState state)
        {
            foreach (var node in nodes)
            {
                if (node.Name == null)
                {
                    WriteText(writer, node.Text, pre, state);
                    continue;
                }
                if (DroppedElements.Contains(node.Name))
                {
                    continue;
                }
                if (node.Name == "br")
                {
                    WriteLineBreak(writer, state);
                    continue;
                }
                if (BlockElements.Contains(node.Name))
                {
                    // A block inside inline content keeps to lines of its own.
                    if (!state.LineStart)
                    {
                        // For "<b>x<div>y</div>z</b>" this gives Bold(Run x, LineBreak, Run y,
                        // LineBreak, Run z).
                        WriteLineBreak(writer, state);
                    }
                    // The block's children are written flat into the current inline; the block's
                    // own properties are not applied.
                    WriteInlines(writer, node.Children, pre || node.Name == "pre", inLink, state);
                    if (!state.LineStart)
                    {
                        WriteLineBreak(writer, state);
                    }
                    continue;
                }

                // inLink is passed down, so an a anywhere inside a link, even under Bold or Span,
                // does not become a Hyperlink.
                var isLink = node.Name == "a" && !inLink;
                writer.WriteStartElement(InlineElement(node.Name, isLink), XamlNamespace);
                // An a with a missing or unparsable href still becomes a Hyperlink, just without
                // NavigateUri.
                if (isLink && node.Attributes.TryGetValue("href", out var href)
                    && Uri.TryCreate(href.Trim(), UriKind.RelativeOrAbsolute, out var uri))
                {
                    // OriginalString keeps the href as written, after the trim, whether relative
                    // or absolute.
                    WriteAttribute(writer, "NavigateUri", uri.OriginalString);
                }
                WriteProperties(writer, ElementProperties(node, Kind.Inline));
                WriteInlines(writer, node.Children, pre, inLink || isLink, state);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// A link inside a link becomes a plain span.
        /// </summary>
        private static string InlineElement(string name, bool isLink)
        {
            switch (name)
            {
                case "b":
                case "strong":
                    return "Bold";
                case "i":
                case "em":
                    return "Italic";
                case "u":
                case "ins":
                    return "Underline";
                default:
                    return isLink ? "Hyperlink" : "Span";
            }
        }

        /// <summary>
        /// Outside pre, white space collapses to one space and is dropped at the start of a line;
        /// inside pre, text is kept as it is and each newline is a line break.
        /// </summary>
        private static void WriteText(XmlWriter writer, string text, bool pre, InlineState state)
        {
            if (pre)
            {
                // Windows line ends are joined first so each gives one break; "a", newline,
                // newline, "b" yields Run a, two LineBreaks, Run b, as WriteRun skips the empty
                // middle piece.
                var lines = text.Replace("\r\n", "\n").Split('\n');
                for (var i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                    {
                        WriteLineBreak(writer, state);
                    }
                    WriteRun(writer, lines[i], state);
                }
                return;
            }

            // Example: at the start of a line, "  Hello   world " collapses to " Hello world " and
            // is trimmed to "Hello world "; the trailing space then sets SpaceBefore, so a
            // following " again" is written as "again".
            var collapsed = WhiteSpace.Replace(text, " ");
            if (state.SpaceBefore)
            {
                collapsed = collapsed.TrimStart(' ');
            }
            WriteRun(writer, collapsed, state);
        }

        private static void WriteRun(XmlWriter writer, string text, InlineState state)
        {
            if (text.Length == 0)
            {
                return;
            }
            // Each text piece becomes its own Run with the text as an attribute; empty pieces have
            // already returned, so no empty Run is written.
            writer.WriteStartElement("Run", XamlNamespace);
            WriteAttribute(writer, "Text", text);
            writer.WriteEndElement();
            // A written run leaves the line start, and a trailing space makes the next text drop
            // its leading white space.
            state.LineStart = false;
            state.SpaceBefore = text.EndsWith(" ", StringComparison.Ordinal);
        }

        private static void WriteLineBreak(XmlWriter writer, InlineState state)
        {
            writer.WriteStartElement("LineBreak", XamlNamespace);
            writer.WriteEndElement();
            // After a break, leading white space of the next text is dropped as at the start of a
            // paragraph.
            state.LineStart = true;
            state.SpaceBefore = true;
        }

        private static void WriteProperties(XmlWriter writer, IDictionary<string, string> properties)
        {
            foreach (var property in properties)
            {
                WriteAttribute(writer, property.Key, property.Value);
            }
        }

        /// <summary>
        /// Drops characters XML cannot hold, and escapes a leading '{', which XAML would read as
        /// a markup extension.
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, string value)
        {
            // XmlWriter checks characters by default and would throw on these, so they are removed
            // before WriteAttributeString.
            var clean = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                if (XmlConvert.IsXmlChar(value[i]))
                {
                    clean.Append(value[i]);
                }
                else if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
                {
                    // A high surrogate followed by its low surrogate is kept as a pair;
                    // IsXmlSurrogatePair takes the low one first. A lone surrogate fails both
                    // tests and is dropped.
                    clean.Append(value[i]).Append(value[i + 1]);
                    i++;
                }
            }
            if (clean.Length > 0 && clean[0] == '{')
            {
                // For example "{x}" is written as "{}{x}", which XAML reads as the literal "{x}".
                clean.Insert(0, "{}");
            }
            writer.WriteAttributeString(name, clean.ToString());
        }

        private static bool IsBlock(Node node)
        {
            return node.Name != null && BlockElements.Contains(node.Name);
        }

        private static bool HasContent(Node node)
        {
            if (node.Name == null)
            {
                // Only HTML white space counts as empty, so text holding just a non-breaking space
                // is content.
                return node.Text.Any(c => c != ' ' && c != '\t' && c != '\r' && c != '\n' && c != '\f');
            }
            if (DroppedElements.Contains(node.Name))
            {
                return false;
            }
            // br counts as content on its own; other elements count only if some descendant does,
            // so an img or an empty span does not.
            return node.Name == "br" || node.Children.Any(HasContent);
        }

        #endregion

        #region Styles

        /// <summary>
        /// The element's own look (headings, font and center tags, the align attribute), then its
        /// style attribute, as XAML properties.
        /// </summary>
        private static IDictionary<string, string> ElementProperties(Node node, Kind kind)
        {
            // Keys ignore case, so a style declaration overrides a presentational value whatever
            // its capitals.
            var css = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // For example "<h2 style='font-size:30px'>" starts with bold and 20, and the style
            // attribute then replaces the size with 30px.
            if (HeadingSizes.TryGetValue(node.Name, out var size))
            {
                css["font-weight"] = "bold";
                css["font-size"] = size;
            }
            if (node.Name == "pre")
            {
                css["font-family"] = "Courier New";
            }
            if (node.Name == "center")
            {
                css["text-align"] = "center";
            }
            if (node.Name == "font")
            {
                CopyAttribute(node, "color", css, "color");
                CopyAttribute(node, "face", css, "font-family");
            }
            // align is read on any element; on inlines MapStyle later drops it.
            CopyAttribute(node, "align", css, "text-align");

            if (node.Attributes.TryGetValue("style", out var style))
            {
                // Declarations are applied in order, so a later one overrides an earlier one of
                // the same name.
                foreach (var declaration in style.Split(';'))
                {
                    var colon = declaration.IndexOf(':');
                    // A declaration without a colon, or starting with one, is ignored.
                    if (colon > 0)
                    {
                        // The value keeps its case here and is lowercased in MapStyle.
                        css[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Replace("!important", string.Empty).Trim();
                    }
                }
            }
            return MapStyle(css, kind);
        }

        private static void CopyAttribute(Node node, string attribute, IDictionary<string, string> css, string property)
        {
            if (node.Attributes.TryGetValue(attribute, out var value))
            {
                css[property] = value;
            }
        }

        /// <summary>
        /// CSS properties to XAML ones. Values XAML would not accept are left out, as are
        /// properties the element kind lacks (text-align on inlines, text-decoration on
        /// sections and lists).
        /// </summary>
        private static IDictionary<string, string> MapStyle(IDictionary<string, string> css, Kind kind)
        {
            var properties = new Dictionary<string, string>();
            foreach (var pair in css)
            {
                // Values are compared in lowercase; font-family alone reads the original value,
                // keeping the case of font names.
                var value = (pair.Value ?? string.Empty).Trim().ToLowerInvariant();
                string mapped = null;
                string property = null;
                // Unknown CSS properties leave mapped null and are skipped.
                switch (pair.Key.ToLowerInvariant())
                {
                    case "color":
                        property = "Foreground";
                        mapped = ToColor(value);
                        break;
                    case "background":
                    case "background-color":
                        property = "Background";
                        mapped = ToColor(value);
                        break;
                    case "font-family":
                        property = "FontFamily";
                        mapped = ToFontFamily(pair.Value);
                        break;
                    case "font-size":
                        property = "FontSize";
                        // Accepts a plain number or one with px, pt, in or cm, e.g. "12" or
                        // "10.5pt"; "1.5em", "120%" and "small" are dropped.
                        mapped = Regex.IsMatch(value, @"^\d+(\.\d+)?(px|pt|in|cm)?$") ? value : null;
                        break;
                    case "font-weight":
                        property = "FontWeight";
                        // A failed parse leaves weight at 0, which passes neither numeric test.
                        int.TryParse(value, out var weight);
                        // For example "700" gives Bold, "400" and "lighter" give Normal, and "0"
                        // or "inherit" give nothing.
                        mapped = value == "bold" || value == "bolder" || weight >= 600 ? "Bold"
                            : value == "normal" || value == "lighter" || weight > 0 ? "Normal"
                            : null;
                        break;
                    case "font-style":
                        property = "FontStyle";
                        mapped = value == "italic" || value == "oblique" ? "Italic" : value == "normal" ? "Normal" : null;
                        break;
                    case "text-decoration":
                    case "text-decoration-line":
                        property = "TextDecorations";
                        // Paragraph and Inline kinds accept it; underline wins when both words
                        // appear.
                        mapped = kind == Kind.Block ? null
                            : value.Contains("underline") ? "Underline"
                            : value.Contains("line-through") ? "Strikethrough"
                            : null;
                        break;
                    case "text-align":
                        property = "TextAlignment";
                        // Block and Paragraph kinds accept it; start and end are read as left and
                        // right.
                        mapped = kind == Kind.Inline ? null
                            : value == "left" || value == "start" ? "Left"
                            : value == "right" || value == "end" ? "Right"
                            : value == "center" ? "Center"
                            : value == "justify" ? "Justify"
                            : null;
                        break;
                }
                if (mapped != null)
                {
                    // Keyed by XAML name, so background and background-color both write Background
                    // and one replaces the other.
                    properties[property] = mapped;
                }
            }
            return properties;
        }

        /// <summary>
        /// Hex colours (CSS #rgba and #rrggbbaa reordered to XAML's alpha-first form), rgb() and
        /// rgba(), and the named colours that are not system colours.
        /// </summary>
        private static string ToColor(string value)
        {
            // value is already lowercase, so only lowercase hex digits need matching; three- and
            // six-digit forms pass through as they are.
            if (Regex.IsMatch(value, "^#([0-9a-f]{3}|[0-9a-f]{6})$"))
            {
                return value;
            }
            if (Regex.IsMatch(value, "^#[0-9a-f]{4}$"))
            {
                // Moves alpha to the front: "#f008" becomes "#8f00".
                return "#" + value.Substring(4, 1) + value.Substring(1, 3);
            }
            if (Regex.IsMatch(value, "^#[0-9a-f]{8}$"))
            {
                // "#ff000080" becomes "#80ff0000".
                return "#" + value.Substring(7, 2) + value.Substring(1, 6);
            }

            var rgb = Regex.Match(value, @"^rgba?\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})\s*(?:,\s*([\d.]+)\s*)?\)$");
            if (rgb.Success)
            {
                // The alpha fraction is clamped to 0..1 and scaled: 0.5 gives round(127.5) = 128,
                // hex 80. With no fourth value alpha is 255.
                var alpha = rgb.Groups[4].Success && double.TryParse(rgb.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var a)
                    ? (int)Math.Round(Math.Max(0, Math.Min(1, a)) * 255)
                    : 255;
                // rgb(300, 0, 0) keeps 300 here, and Math.Min caps it at 255 when formatting,
                // giving "#FFFF0000".
                var parts = new[] { alpha, int.Parse(rgb.Groups[1].Value), int.Parse(rgb.Groups[2].Value), int.Parse(rgb.Groups[3].Value) };
                return "#" + string.Concat(parts.Select(p => Math.Min(p, 255).ToString("X2", CultureInfo.InvariantCulture)));
            }

            if (Regex.IsMatch(value, "^[a-z]+$"))
            {
                // Letters only: for example "red" gives "#FFFF0000" and "transparent" gives
                // "#00FFFFFF"; system colour names such as "window" are refused.
                var named = System.Drawing.Color.FromName(value);
                if (named.IsKnownColor && !named.IsSystemColor)
                {
                    return "#" + named.ToArgb().ToString("X8", CultureInfo.InvariantCulture);
                }
            }
            return null;
        }

        /// <summary>
        /// A CSS font list without its quotes; XAML takes the same comma-separated fallbacks.
        /// </summary>
        private static string ToFontFamily(string value)
        {
            // For example '"Segoe UI", Arial' becomes "Segoe UI, Arial".
            var names = (value ?? string.Empty).Split(',')
                .Select(n => n.Trim().Trim('"', '\'').Trim())
                .Where(n => n.Length > 0)
                .ToList();
            // An empty list gives null, so MapStyle writes no FontFamily.
            return names.Count == 0 ? null : string.Join(", ", names);
        }

        #endregion

        private static HashSet<string> Names(string names)
        {
            // Split on single spaces and compared case-sensitively, which is why Parse lowercases
            // tag names.
            return new HashSet<string>(names.Split(' '));
        }
    }
}

// Stand-in for the DOM classes of the macOS WebKit binding: a document over the HTML a frame loaded.
// The document element's outer HTML is the kept HTML's <html> element (the HTML wrapped in one when it
// has none); inner text is that HTML without head, scripts, styles and tags. Editability is the web
// view's.
using System.Net;
using System.Text.RegularExpressions;
using Foundation;

namespace WebKit
{
    public enum DomNodeType : ushort
    {
    }

    public class DomNode : NSObject
    {
        internal DomDocument document;

        internal DomNode(DomDocument document)
        {
            this.document = document ?? (DomDocument)this;
        }

        internal virtual string Text => document.DocumentElement.InnerText;

        public bool IsContentEditable => document.frame.WebView.Editable;
    }

    public class DomDocument : DomNode
    {
        internal readonly WebFrame frame;

        internal DomDocument(WebFrame frame, string html) : base(null)
        {
            this.frame = frame;
            var element = Regex.Match(html, @"<html[\s>].*?(</html\s*>|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            DocumentElement = new DomHtmlElement(this, element.Success ? element.Value : "<html><head></head><body>" + html + "</body></html>");
            var title = Regex.Match(html, @"<title[^>]*>(.*?)</title\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (title.Success)
                Title = Regex.Replace(WebUtility.HtmlDecode(title.Groups[1].Value), @"\s+", " ").Trim();
        }

        public DomElement DocumentElement { get; }

        /// <summary>
        /// Null when the HTML has no title element.
        /// </summary>
        internal string Title { get; }

        public DomRange CreateRange() => new DomRange(this, 0, 0);
    }

    public class DomElement : DomNode
    {
        internal readonly string outerHtml;

        internal DomElement(DomDocument document, string outerHtml) : base(document)
        {
            this.outerHtml = outerHtml;
        }

        public string InnerText
        {
            get
            {
                var text = Regex.Replace(outerHtml, @"<(head|script|style)[\s>].*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
            }
        }

        internal override string Text => InnerText;
    }

    public class DomHtmlElement : DomElement
    {
        internal DomHtmlElement(DomDocument document, string outerHtml) : base(document, outerHtml)
        {
        }

        public string OuterHTML => outerHtml;
    }

    /// <summary>
    /// A stretch of a node's text: from StartOffset, length characters.
    /// </summary>
    public class DomRange : NSObject
    {
        int length;

        internal DomRange(DomNode container, int offset, int length)
        {
            StartContainer = container;
            StartOffset = offset;
            this.length = length;
        }

        public DomNode StartContainer { get; private set; }

        public int StartOffset { get; private set; }

        public string Text => StartContainer.Text.Substring(StartOffset, length);

        public void SelectNodeContents(DomNode refNode)
        {
            StartContainer = refNode;
            StartOffset = 0;
            length = refNode.Text.Length;
        }
    }
}

/*
 * Tests the shared mail-client pieces: the embedded browser control and its script bridge,
 * clipboard HTML, HTML and JavaScript escaping, the whole-link expression, HTML formatting, CSS
 * colour parsing, right-to-left ranges, image helpers and a dialog built from the shared controls.
 * The browser tests go through InBrowser, which shows a form holding a RecordingBrowser, waits for
 * its first LoadEnd change and only then runs the test body. PageTrace wraps the actions whose
 * effect is judged. It points Console.Out at a StringWriter and turns on
 * CefUtility.ShouldWriteToConsole, so the returned text lists the scripts the adapter ran or
 * evaluated meanwhile. The remaining tests call the helpers directly and need no browser.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Foundation;
using MailClient.Common.UI;
using MailClient.Common.UI.Controls;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using MailClient.Common.UI.Controls.ControlTextBox;
using MailClient.Common.UI.Forms;
using MailClient.HtmlOperations;
using MailClient.Utils.Text;
using WebKit;
using Xilium.CefGlue;
using Xunit;
using static MailClient.Tests.CefWebBrowserTests;
using Conversion = MailClient.HtmlConversion.HtmlConversion;

namespace MailClient.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Records each document change instead of handling it; the override does not call the base
        /// method, so any base handling of these changes is skipped for the browsers these tests
        /// create.
        /// </summary>
        private sealed class RecordingBrowser : CefWebBrowserEx
        {
            /// <summary>
            /// Kept in arrival order, so Last() is the newest change and Any() lets a wait look
            /// back over all of them.
            /// </summary>
            public readonly List<DocumentChangeEventArgs> Changes = new List<DocumentChangeEventArgs>();

            protected override void OnDocumentChange(DocumentChangeEventArgs e)
            {
                Changes.Add(e);
            }
        }

        /// <summary>
        /// Runs the test with a browser held by a shown form, once its start page has loaded.
        /// </summary>
        private static void InBrowser(Action<RecordingBrowser> test)
        {
            TestRuntime.Ensure();
            // The caller's context is saved and a Windows Forms one is installed, so work the
            // browser posts through SynchronizationContext is dispatched on this thread; the
            // finally block puts the old one back even when the test throws.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                // Disposed at the end of the try block, before the context is restored, so the
                // browser goes away while the Windows Forms context is still current.
                using var form = new Form();
                var browser = new RecordingBrowser { Dock = DockStyle.Fill };
                form.Controls.Add(browser);
                form.Show();
                // The test body starts only after the start page reports LoadEnd, so its scripts
                // reach a loaded document.
                WaitFor(() => browser.Changes.Any(c => c.ChangeType == DocumentChangeType.LoadEnd));
                test(browser);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        /// <summary>
        /// The adapter's trace of what the page is given: each executed script and each evaluation.
        /// </summary>
        private static string PageTrace(Action action, Func<bool> until)
        {
            var writer = new StringWriter();
            // Console.Out is saved so the finally block can restore it; the writer and the console
            // switch are both reset even when the action or the wait throws, and the text is read
            // only after that.
            var console = Console.Out;
            Console.SetOut(writer);
            CefUtility.ShouldWriteToConsole = true;
            try
            {
                action();
                // The wait runs while output is still captured, so scripts and answers that arrive
                // late are included in the trace.
                WaitFor(until);
            }
            finally
            {
                CefUtility.ShouldWriteToConsole = false;
                Console.SetOut(console);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Calls a page function as the page's script would, through the frame's script stub.
        /// </summary>
        private static void CallPageFunction(CefWebBrowserEx browser, string name, NSObject element)
        {
            // The stub is read from the main frame's window object under "__cefFrameStub". The
            // arguments object mimics a script arguments list: "length" is 0 without an element
            // and 1 with one, and the element itself sits under the key "0".
            var stub = (JSStub)browser.Browser.GetHost().GetWebView().MainFrame.WindowObject.ValueForKey(new NSString("__cefFrameStub"));
            var args = new WebScriptObject();
            args.SetValueForKey(new NSNumber(element == null ? 0 : 1), new NSString("length"));
            if (element != null)
                args.SetValueForKey(element, new NSString("0"));
            stub.Invoke(new NSString(name), args);
        }

        [Fact]
        public void ScriptBridgeAnswersEvaluationsInOrderAndReportsPageFunctionCalls()
        {
            InBrowser(browser =>
            {
                var mainFrame = browser.Browser.GetMainFrame();
                // The LoadEnd must have come from the main frame itself, not just any frame.
                Assert.Contains(browser.Changes, c => c.ChangeType == DocumentChangeType.LoadEnd && c.Frame.Equals(mainFrame));

                CefProcessMessage answer = null;
                // Both scripts go in one request, so a single answer message arrives with one
                // argument per script.
                var trace = PageTrace(() => browser.EvaluateJavaScript(new[] { "first()", "second()" }, m => answer = m), () => answer != null);
                // Without a script engine each script gives null, in its own place.
                Assert.Equal(2, answer.Arguments.Count);
                Assert.Equal(CefValueType.Null, answer.Arguments.GetValue(1).GetValueType());
                // InRange with the second index as the upper bound proves that first() was traced
                // and appears no later than second().
                Assert.InRange(trace.IndexOf("TryEval: first()"), 0, trace.IndexOf("TryEval: second()"));

                CefProcessMessage called = null;
                CefFrame calledFrame = null;
                browser.JsFunctionCallback += (m, f) => { called = m; calledFrame = f; };
                // Registering linkClick with "innerText" makes the callback carry that property of
                // the element, as the asserts below show; the evaluation of "0" that follows is
                // awaited before the page function is called.
                browser.RegisterFunctionCallback("linkClick", "innerText");
                answer = null;
                browser.EvaluateJavaScript("0", m => answer = m);
                WaitFor(() => answer != null);

                var link = new WebScriptObject();
                link.SetValueForKey(new NSString("Example"), new NSString("innerText"));
                link.SetValueForKey(new NSString("http://example.com/"), new NSString("href"));
                CallPageFunction(browser, "linkClick", link);
                WaitFor(() => called != null);
                // The callback's arguments run: function name, the registered innerText, a null in
                // slot 2, then the element's href in slot 3 even though only innerText was
                // registered.
                Assert.Equal("linkClick", called.Arguments.GetString(0));
                Assert.Equal("Example", called.Arguments.GetString(1));
                Assert.Equal(CefValueType.Null, called.Arguments.GetValue(2).GetValueType());
                Assert.Equal("http://example.com/", called.Arguments.GetString(3));
                // The frame handed to JsFunctionCallback is the main frame, the same one the load
                // was reported for.
                Assert.Equal(mainFrame, calledFrame);
                // Handling the callback ends with a MessageProcessingFinished change, the newest
                // in the list.
                Assert.Equal(DocumentChangeType.MessageProcessingFinished, browser.Changes.Last().ChangeType);

                // With no element the arguments object has length 0; the call alone makes the
                // browser report DOMContentLoaded.
                CallPageFunction(browser, "__cefDomContentLoaded", null);
                WaitFor(() => browser.Changes.Last().ChangeType == DocumentChangeType.DOMContentLoaded);
            });
        }

        [Fact]
        public void SelectionAndContentAreReadAndWrittenThroughPageScripts()
        {
            InBrowser(browser =>
            {
                var read = new List<string>();
                var trace = PageTrace(() =>
                {
                    browser.SetSelectedText("it's");
                    browser.SetSelectedHtml("<b>x</b>");
                    browser.SetInnerHtml("<p>y</p>");
                    browser.InsertStyle("td { color: red; }", "table_design");
                    browser.Editable = true;
                    browser.GetSelectedText(text => read.Add("text " + text));
                    browser.GetSelectedHtmlAndText((html, text) => read.Add("html and text " + html + text));
                    browser.GetCleanedInnerHtml(html => read.Add("inner " + html));
                    browser.GetCleanedSelectedHtml(html => read.Add("selected " + html));
                }, () => read.Count == 4);

                Assert.Contains("document.execCommand('insertText', false, 'it\\'s');", trace);
                Assert.Contains("document.execCommand('insertHTML', false, '\\u003cb\\u003ex\\u003c/b\\u003e');", trace);
                Assert.Contains("document.body.innerHTML = '\\u003cp\\u003ey\\u003c/p\\u003e';", trace);
                Assert.Contains("style.id = 'table_design'", trace);
                Assert.Contains("style.textContent = 'td { color: red; }'", trace);
                // Setting Editable to true turns on contentEditable for the body.
                Assert.Contains("document.body.contentEditable = 'true'", trace);
                // Selected text is evaluated through getSelection; the two HTML getters clone the
                // selection's contents and the whole body.
                Assert.Contains("TryEval: document.getSelection().toString();", trace);
                Assert.Contains("cloneContents()", trace);
                Assert.Contains("document.body.cloneNode(true)", trace);
                // The answers come in the order asked; a page without a script engine answers null.
                Assert.Equal(new[] { "text ", "html and text ", "inner ", "selected " }, read);
            });
        }

        [Fact]
        public void CopiedHtmlAndTextAreReadBackByTheEditorsPastePath()
        {
            // Both formats are put on the clipboard in one call; the raw "Html Format" stream
            // holds just the HTML given, with é intact, and GetHtmlFromDataObject reads that same
            // HTML back.
            ClipboardHelper.CopyToClipboard("<b>hé</b>", "hé");

            Assert.True(Clipboard.GetDataObject().GetDataPresent(DataFormats.Html));
            using (var reader = new StreamReader((MemoryStream)Clipboard.GetData("Html Format")))
                Assert.Equal("<b>hé</b>", reader.ReadToEnd());
            Assert.Equal("hé", Clipboard.GetText());
            Assert.Equal("<b>hé</b>", ClipboardHelper.GetHtmlFromDataObject(Clipboard.GetDataObject()));
        }

        [Fact]
        public void HtmlFromADataObjectIsTheFragmentOfTheWindowsFormatOrTakenAsItIs()
        {
            // Offsets are written as ten zero-padded digits, so the header has the same length
            // whatever numbers it holds and can be measured with zeros first.
            const string header = "Version:0.9\r\nStartFragment:{0:D10}\r\nEndFragment:{1:D10}\r\n";
            string prefix = "<html><body><!--StartFragment-->", fragment = "é<b>x</b>";
            // Worked example: the header is 13 + 26 + 24 = 63 characters, all ASCII, and the
            // prefix is 32 bytes, so StartFragment is 95; é takes two UTF-8 bytes, making the
            // fragment 10 bytes and EndFragment 105.
            int start = string.Format(header, 0, 0).Length + Encoding.UTF8.GetByteCount(prefix);
            string windowsHtml = string.Format(header, start, start + Encoding.UTF8.GetByteCount(fragment)) + prefix + fragment + "<!--EndFragment--></body></html>";

            // Byte offsets pick out exactly the fragment, é included; a plain string in the Html
            // format comes back as it is, and a data object without Html gives an empty string.
            Assert.Equal(fragment, ClipboardHelper.GetHtmlFromDataObject(new DataObject(DataFormats.Html, new MemoryStream(Encoding.UTF8.GetBytes(windowsHtml)))));
            Assert.Equal("<i>y</i>", ClipboardHelper.GetHtmlFromDataObject(new DataObject(DataFormats.Html, "<i>y</i>")));
            Assert.Equal("", ClipboardHelper.GetHtmlFromDataObject(new DataObject(DataFormats.Text, "y")));
        }

        [Fact]
        public void HtmlAndScriptTextIsEscaped()
        {
            // HtmlEscape leaves apostrophes alone, while the attribute form also encodes ' as
            // &#39; and a newline as &#10;.
            Assert.Equal("a &lt;b&gt; &amp; &quot;c&quot; 'd'", Conversion.HtmlEscape("a <b> & \"c\" 'd'"));
            Assert.Equal("&quot;x&quot; &#39;y&#39;&#10;z", Conversion.HtmlAttributeValueEscape("\"x\" 'y'\nz"));
            Assert.Equal("it\\'s \\\"q\\\" \\\\ \\r\\n\\t\\u0001\\u2028 </script>", JsUtils.JavaScriptStringEncode("it's \"q\" \\ \r\n\t\u0001\u2028 </script>"));
            Assert.Equal("\"\\u003c/script\\u003e \\u0026 \\'\"", JsUtils.JavaScriptStringEncodeNoXmlEmbed("</script> & '", true));
            Assert.Equal("", JsUtils.JavaScriptStringEncodeNoXmlEmbed(null, false));
        }

        [Theory]
        [InlineData("https://example.com/a?b=1", true)]
        [InlineData("WWW.example.com", true)]
        [InlineData("mailto:a@example.com", true)]
        [InlineData("see http://example.com", false)]
        [InlineData("http://example.com/<b>", false)]
        [InlineData("example.com", false)]
        public void LinkExpressionMatchesOnlyAWholeLink(string text, bool isLink)
        {
            // The whole text must be the link: a scheme, a www prefix in any case or mailto
            // passes, while leading text, a "<" or a bare domain without www fails.
            Assert.Equal(isLink, Regex.IsMatch(text, Conversion.LinkOnlyRegularExpression, RegexOptions.IgnoreCase));
        }

        [Fact]
        public void FormatHtmlIndentsBlocksAndKeepsInlineAndPreformattedContent()
        {
            // Worked example: block elements go on their own lines, one tab deeper per level and
            // joined by CRLF; the spaces around the paragraph text are trimmed while inline tags
            // stay on its line; text after <br> starts a new line; the pre block keeps its \n; the
            // image and the comment each take a line.
            var expected = string.Join("\r\n", "<div>", "\t<p>", "\t\tHello <b>big</b> <i>world</i>", "\t</p>", "\ta<br>", "\tb", "\t<pre> k\n l</pre>", "\t<img src=\"x\">", "\t<!-- c -->", "</div>");
            Assert.Equal(expected, HtmlUtils.FormatHtml("<div><p> Hello <b>big</b> <i>world</i> </p>a<br>b<pre> k\n l</pre><img src=\"x\"><!-- c --></div>"));
        }

        [Fact]
        public void ColoursAreReadFromCss()
        {
            // ToArgb is compared because a Color built from numbers is not equal to a named one
            // with the same ARGB; leading and trailing spaces are ignored.
            Assert.Equal(Color.FromArgb(255, 0, 16).ToArgb(), CefWebBrowserEx.GetColorFromString(" rgb(255, 0, 16) ").ToArgb());
            // The rgba alpha is scaled to 0..255: 0.5 × 255 = 127.5 gives 128.
            Assert.Equal(Color.FromArgb(128, 0, 128, 0).ToArgb(), CefWebBrowserEx.GetColorFromString("rgba(0, 128, 0, 0.5)").ToArgb());
            // Fully transparent rgba comes back as Color.Transparent itself, so it is compared
            // without ToArgb, as are the named colour and Color.Empty below.
            Assert.Equal(Color.Transparent, CefWebBrowserEx.GetColorFromString("rgba(0, 0, 0, 0)"));
            // Six- and three-digit hex are read in either case, each digit of the short form
            // doubled: #abc gives AA, BB, CC.
            Assert.Equal(Color.FromArgb(10, 11, 12).ToArgb(), CefWebBrowserEx.GetColorFromString("#0A0b0C").ToArgb());
            Assert.Equal(Color.FromArgb(0xAA, 0xBB, 0xCC).ToArgb(), CefWebBrowserEx.GetColorFromString("#abc").ToArgb());
            Assert.Equal(Color.Red, CefWebBrowserEx.GetColorFromString("red"));
            // null, empty, unknown names, a five-digit hex and rgb with two parts all give
            // Color.Empty.
            foreach (var unreadable in new[] { null, "", "bogus", "#12345", "rgb(1, 2)" })
                Assert.Equal(Color.Empty, CefWebBrowserEx.GetColorFromString(unreadable));
        }

        [Fact]
        public void RtlRangesJoinOtherCharactersOnlyBetweenRtlLetters()
        {
            // Worked example: in "abc אב גד. x" the Hebrew starts at index 4, and the range (4, 5)
            // covers אב, the space and גד, ending before the period; in the second string the
            // Latin x between the two words splits them into (0, 2) and (5, 2).
            Assert.Equal(new[] { (4, 5) }, RtlTextUtils.GetRtlRanges("abc אב גד. x").Select(r => (r.Start, r.Length)));
            Assert.Equal(new[] { (0, 2), (5, 2) }, RtlTextUtils.GetRtlRanges("אב x عر").Select(r => (r.Start, r.Length)));
            // Parentheses and spaces with no right-to-left letters produce no range.
            Assert.Empty(RtlTextUtils.GetRtlRanges("English (United States)"));
        }

        [Fact]
        public void ImagesAreEncodedSavedAndSizedAsShown()
        {
            using var bitmap = new Bitmap(40, 20);
            var sb = new StringBuilder();
            // SaveAsBase64 appends the encoding to the builder; decoding it back gives a PNG of
            // the same size.
            bitmap.SaveAsBase64(sb, ImageFormat.Png);
            using (var decoded = Image.FromStream(new MemoryStream(Convert.FromBase64String(sb.ToString()))))
            {
                Assert.Equal(ImageFormat.Png, decoded.RawFormat);
                Assert.Equal(bitmap.Size, decoded.Size);
            }

            // The temporary file is deleted in finally even when an assert fails.
            string path = bitmap.SaveToTemporaryFile();
            try
            {
                using var saved = Image.FromFile(path);
                Assert.Equal(ImageFormat.Png, saved.RawFormat);
                Assert.Equal(bitmap.Size, saved.Size);
            }
            finally
            {
                File.Delete(path);
            }

            var jpeg = new MemoryStream();
            bitmap.Save(jpeg, ImageFormat.Jpeg);
            using var photo = Image.FromStream(jpeg);
            Assert.Equal(new Size(40, 20), CommonPaintUtils.GetImageSizeWithExifRotation(photo));
            // PropertyItem has no public constructor, so an uninitialized instance is created and
            // filled in to set the property with id 0x0112 as one two-byte value.
            var orientation = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
            orientation.Id = 0x0112;
            orientation.Type = 3;
            orientation.Len = 2;
            orientation.Value = new byte[] { 6, 0 };
            photo.SetPropertyItem(orientation);
            // With value 6 the reported size swaps to 20 × 40; with 3 it stays 40 × 20, as with no
            // such property.
            Assert.Equal(new Size(20, 40), CommonPaintUtils.GetImageSizeWithExifRotation(photo));
            orientation.Value = new byte[] { 3, 0 };
            photo.SetPropertyItem(orientation);
            Assert.Equal(new Size(40, 20), CommonPaintUtils.GetImageSizeWithExifRotation(photo));

            // Worked example: 1000 × 500 is limited by width, scale 0.64, giving 640 × 320; 500 ×
            // 800 is limited by height, scale 0.6, giving 300 × 480; 100 × 50 already fits and is
            // not enlarged.
            Assert.Equal(new Size(640, 320), CommonPaintUtils.GetScaledImageSize(new Size(1000, 500), new Size(640, 480)));
            Assert.Equal(new Size(300, 480), CommonPaintUtils.GetScaledImageSize(new Size(500, 800), new Size(640, 480)));
            Assert.Equal(new Size(100, 50), CommonPaintUtils.GetScaledImageSize(new Size(100, 50), new Size(640, 480)));
        }

        [Fact]
        public void DialogWithTheSharedControlsOpensReportsTextChangesAndCloses()
        {
            // Shared controls nested in a BorderlessForm; the asserts cover only the code text box
            // and the close button.
            using var form = new BorderlessForm { IconLight = SystemIcons.Information };
            var table = new TableLayoutPanelEx { Dock = DockStyle.Fill, ColumnCount = 2 };
            var combo = new ComboBoxWithDataGrid { UseLetterLookup = true };
            combo.Items.AddRange(new object[] { "Arial", "Courier", "Calibri" });
            var code = new ControlTextBox();
            table.Controls.Add(combo, 0, 0);
            table.Controls.Add(code, 1, 0);
            var fonts = new FlowLayoutPanelEx { Dock = DockStyle.Top };
            var buttons = new OkSaveCancelFlowLayoutPanel { Dock = DockStyle.Bottom };
            var close = new ControlButton { Text = "Close" };
            buttons.Controls.Add(close);
            form.Controls.AddRange(new Control[] { table, fonts, buttons });
            var changes = 0;
            code.TextChanged += (s, e) => changes++;
            var closed = false;
            close.Click += (s, e) => form.Close();
            form.FormClosed += (s, e) => closed = true;

            form.Show();
            code.Text = "20AC";
            // Setting Text raises TextChanged once, before the assignment returns.
            Assert.Equal(1, changes);

            close.PerformClick();
            // Close runs inside the click handler, and FormClosed fires before PerformClick
            // returns.
            Assert.True(closed);
        }
    }
}

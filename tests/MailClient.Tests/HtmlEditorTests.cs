/*
 * Drives an HtmlEditorBrowser in a shown form and checks, command by command, the scripts it hands
 * the page and how it turns the page's answers into properties, dialogs, clipboard contents and
 * events. Open installs a Windows Forms synchronization context, points Console.Out at a Trace,
 * turns on the adapter's console output, waits for the load scripts to finish and sets a mark;
 * Scripts and Evaluated read only trace lines written after the latest Mark. Answers are queued
 * with Plan before the call that evaluates, and the Trace replies under the request's number as
 * the request leaves. Page events come from PageCalls, dialogs are handled on timer ticks by
 * OnDialog, and Dispose undoes what Open changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AppKit;
using CoreGraphics;
using HtmlEditorControl;
using MailClient.Common.UI.Controls;
using MailClient.Common.UI.Controls.ControlTextBox;
using Xilium.CefGlue;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace MailClient.Tests
{
    /// <summary>
    /// HtmlEditorBrowser in a form. What the editor hands the page is read from the adapter's trace of the scripts it
    /// runs and evaluates; the page's answers go back on the renderer's message path.
    /// </summary>
    public class HtmlEditorTests : IDisposable
    {
        /// <summary>
        /// Reflection flags for the private Windows Forms and editor fields read below; Static is
        /// included so the same set also finds the static driver field.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly Trace trace = new Trace();
        readonly List<Timer> timers = new List<Timer>();
        /// <summary>
        /// Console.Out and the console switch are taken when the test class is constructed, before
        /// Open changes them, so Dispose can put them back.
        /// </summary>
        readonly TextWriter console = Console.Out;
        readonly bool writes = CefUtility.ShouldWriteToConsole;
        /// <summary>
        /// Set by Open and restored by Dispose.
        /// </summary>
        SynchronizationContext context;
        Form form;
        Editor editor;
        /// <summary>
        /// Length of the trace text at the latest Mark; Scripts reads only what follows it.
        /// </summary>
        int mark;

        sealed class Editor : HtmlEditorBrowser
        {
            public readonly List<KeyEventArgs> KeyDowns = new List<KeyEventArgs>();

            public bool Key(Keys keys)
            {
                // The message is a KEYDOWN on the editor's own handle with empty parameters, and
                // the return value says whether the editor took the keys.
                var msg = Message.Create(Handle, (int)WinApi.WM.KEYDOWN, IntPtr.Zero, IntPtr.Zero);
                return ProcessCmdKey(ref msg, keys);
            }

            /// <summary>
            /// Raises key-press handling directly, without a window message.
            /// </summary>
            public void Press(char c) => OnKeyPress(new KeyPressEventArgs(c));

            protected override void OnKeyDown(KeyEventArgs e)
            {
                // Each KeyDown that reaches the control is recorded with its Handled state, then
                // passed on.
                KeyDowns.Add(e);
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// The adapter's trace. An evaluation sent to the renderer is answered as it goes out with the next planned
        /// answer, so that answer arrives before the renderer's own.
        /// </summary>
        sealed class Trace : StringWriter
        {
            /// <summary>
            /// Captures the first argument of an outgoing EvaluateJavaScript message, the number
            /// the reply must carry in its name.
            /// </summary>
            static readonly Regex evaluation = new Regex(@"SendProcessMessage\(Renderer, \{ Name=EvaluateJavaScript, Args=\[(\d+)");
            /// <summary>
            /// One entry per expected evaluation, used up in the order the requests leave; each
            /// entry's items become the reply's arguments.
            /// </summary>
            public readonly Queue<object[]> Answers = new Queue<object[]>();
            /// <summary>
            /// Set only after the load, so nothing can be answered before then.
            /// </summary>
            public CefBrowser Browser;

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                // A null line is matched as empty text; with nothing queued no reply is sent, and
                // the renderer's own answer arrives alone.
                var match = evaluation.Match(value ?? "");
                if (match.Success && Answers.Count > 0)
                    Send(Browser, "EvaluateJavaScript:" + match.Groups[1].Value, Answers.Dequeue());
            }
        }

        /// <summary>
        /// Builds a message with the given name, converts each value into the argument at its index
        /// and sends it to the browser process, the direction the renderer's own messages take.
        /// </summary>
        static void Send(CefBrowser browser, string name, object[] values)
        {
            var message = CefProcessMessage.Create(name);
            for (int i = 0; i < values.Length; i++)
                message.Arguments.SetValue(i, Value(values[i]));
            browser.SendProcessMessage(CefProcessId.Browser, message);
        }

        /// <summary>
        /// Bool, int and string map directly, object[] becomes a nested list and double[] a
        /// dictionary of left, top, right and bottom from its first four items; any other value,
        /// null included, leaves the value as created.
        /// </summary>
        static CefValue Value(object value)
        {
            var v = CefValue.Create();
            if (value is bool b) v.SetBool(b);
            else if (value is int i) v.SetInt(i);
            else if (value is string s) v.SetString(s);
            else if (value is object[] items)
            {
                var list = CefListValue.Create();
                for (int n = 0; n < items.Length; n++)
                    list.SetValue(n, Value(items[n]));
                v.SetList(list);
            }
            else if (value is double[] rect)
            {
                var sides = CefDictionaryValue.Create();
                for (int n = 0; n < 4; n++)
                    sides.SetDouble(new[] { "left", "top", "right", "bottom" }[n], rect[n]);
                v.SetDictionary(sides);
            }
            return v;
        }

        /// <summary>
        /// beforeShow runs once the editor exists but before it is added and shown, so it can act
        /// on an editor that has no page yet.
        /// </summary>
        void Open(Action beforeShow = null)
        {
            TestRuntime.Ensure();
            context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // From here every trace line passes through the Trace, which is what lets planned
            // answers be sent.
            Console.SetOut(trace);
            CefUtility.ShouldWriteToConsole = true;
            form = new Form();
            editor = new Editor { Dock = DockStyle.Fill };
            beforeShow?.Invoke();
            form.Controls.Add(editor);
            form.Show();
            // "allowModify = true;" is the last of the load scripts in the load test's order, so
            // once it appears the editor is ready for commands.
            WaitFor(() => trace.ToString().Contains("allowModify = true;"));
            trace.Browser = editor.Browser;
            // The mark follows a pump, so load output does not show up in the tests' Scripts.
            Mark();
        }

        public void Dispose()
        {
            // A test that never called Open has nothing to undo.
            if (form == null)
                return;
            // Timers stop first so no OnDialog or MessageBoxes tick runs against a form being
            // disposed; Ctrl is released so a failed test cannot leave it held for the next one.
            timers.ForEach(t => t.Dispose());
            Hold(Keys.None);
            form.Dispose();
            CefUtility.ShouldWriteToConsole = writes;
            Console.SetOut(console);
            SynchronizationContext.SetSynchronizationContext(context);
        }

        static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // Polls the condition, pumping messages every 5 ms, until it holds or the time runs
            // out.
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            // A timeout fails the test only for waits of at least 1000 ms; shorter waits end
            // quietly.
            Assert.True(milliseconds < 1000 || condition());
        }

        /// <summary>
        /// The condition never holds, so this always pumps for the full 150 ms, letting queued
        /// scripts and answers through.
        /// </summary>
        static void Pump() => WaitFor(() => false, 150);

        void Mark()
        {
            // Pumping first lets output from earlier calls land before the mark rather than after
            // it.
            Pump();
            mark = trace.ToString().Length;
        }

        /// <summary>
        /// The scripts run since the mark, whitespace condensed and cut at 255 characters by the trace.
        /// </summary>
        List<string> Scripts(string prefix = "CefFrame.ExecuteJavaScript: ")
        {
            // Keeps lines after the mark that start with the prefix, strips the prefix and any "
            // Result:" tail, and trims.
            return trace.ToString().Substring(mark).Split('\n').Where(l => l.StartsWith(prefix)).Select(l => Regex.Replace(l.Substring(prefix.Length), " Result:.*$", "").Trim()).ToList();
        }

        /// <summary>
        /// The same lines for evaluations rather than executed scripts.
        /// </summary>
        List<string> Evaluated() => Scripts("CefV8Context.TryEval: ");

        /// <summary>
        /// The guard the editor wraps around scripts that call its page functions.
        /// </summary>
        static string Tested(string script) => "if (typeof(isLoaded) !== 'undefined') { " + script + " }";

        static string[] Commands(params string[] commands) => commands.Select(c => Tested($"execCommandText({c})")).ToArray();

        static string Exec(string command, string value) => $"document.execCommand('{command}', false, '{value}');";

        void Plan(params object[] answer) => trace.Answers.Enqueue(answer);

        void PageCalls(string name, params object[] data)
        {
            // Same shape as a page function call: named with the main frame's identifier, with the
            // function name first and then its data.
            Send(editor.Browser, "FunctionCallback:" + editor.Browser.GetMainFrame().Identifier, new object[] { name }.Concat(data).ToArray());
        }

        static object[] Font(string family = "Arial", string size = "3", bool bold = false, string css = "16px", string align = "",
            bool image = false, bool superscript = false, bool rtl = false)
        {
            // The font answer is a single list: family, size, bold, CSS size, alignment, image,
            // superscript and rtl sit at their slots, and the remaining slots are false.
            return new object[] { new object[] { family, size, bold, false, false, css, align, image, false, false, superscript, false, rtl } };
        }

        Timer Every(Action tick)
        {
            // Ticks every 20 ms; each timer is kept so Dispose can free it.
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) => tick();
            timer.Start();
            timers.Add(timer);
            return timer;
        }

        /// <summary>
        /// Acts on the next shown dialog of the type, inside its modal loop.
        /// </summary>
        void OnDialog<T>(Action<T> act) where T : Form
        {
            Timer timer = null;
            // A Windows Forms timer still ticks inside a modal dialog's message loop, so the
            // handler can reach a dialog shown with ShowDialog.
            timer = Every(() =>
            {
                var dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                // Stopped before act runs, because act may pump messages itself and a further tick
                // must not act on the same dialog again.
                timer.Stop();
                act(dialog);
            });
        }

        void OnDialog<T>(DialogResult result, Action<T> act) where T : Form => OnDialog<T>(dialog =>
        {
            act(dialog);
            // Setting DialogResult after act closes a modal dialog with that result.
            dialog.DialogResult = result;
        });

        /// <summary>
        /// Closes every message box shown, noting "caption: text".
        /// </summary>
        List<string> MessageBoxes()
        {
            var seen = new List<string>();
            Every(() =>
            {
                // The message box form is found by its type name, and its text is read from a
                // private field; the timer is never stopped, so boxes keep being noted and closed
                // until Dispose.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                {
                    seen.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", Private).GetValue(box));
                    box.Close();
                }
            });
            return seen;
        }

        static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            // Depth-first, with each parent before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c)));
        }

        /// <summary>
        /// Matches the text exactly, mnemonic ampersands included, and clicks the first match.
        /// </summary>
        static void Click(Control parent, string text) => All<Button>(parent).First(b => b.Text == text).PerformClick();

        /// <summary>
        /// Holds or releases Ctrl in the keyboard state that Windows Forms under Mono reads for ModifierKeys.
        /// </summary>
        static void Hold(Keys modifier)
        {
            // The keyboard held by the XplatUI driver keeps a key state table; the entry for
            // ControlKey is set to 0x80 for Control and cleared for anything else.
            var driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetField("driver", Private).GetValue(null);
            var keyboard = driver.GetType().GetField("Keyboard", Private).GetValue(driver);
            ((byte[])keyboard.GetType().GetField("key_state_table", Private).GetValue(keyboard))[(int)Keys.ControlKey] = (byte)(modifier == Keys.Control ? 0x80 : 0);
        }

        string TooltipText()
        {
            // The tooltip's window is reached through the editor's private toolTipLink; null means
            // it is hidden.
            var window = (Control)typeof(ToolTip).GetField("tooltip_window", Private).GetValue(typeof(HtmlEditorBrowser).GetField("toolTipLink", Private).GetValue(editor));
            return window.Visible ? window.Text : null;
        }

        static string ImageFile(string name, int width, int height)
        {
            // A blank bitmap saved to the temp folder, as JPEG when the name ends in .jpg and as
            // PNG otherwise; the file is left behind.
            string path = Path.Combine(Path.GetTempPath(), name);
            using (var image = new Bitmap(width, height))
                image.Save(path, name.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png);
            return path;
        }

        [Fact]
        public void LoadRunsTheEditorScriptsOnceWithEditingOnAndTypedTextInserted()
        {
            Open(() =>
            {
                // Keys are pressed before the form is shown, while no page has loaded.
                editor.Press('h');
                editor.Press('i');
            });
            // The mark is reset to zero so every script since the editor started is read, load
            // scripts included.
            mark = 0;
            var scripts = Scripts();
            string table = new StreamReader(typeof(HtmlEditorBrowser).Assembly.GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_table.js")).ReadToEnd();
            int Index(string start) => scripts.FindIndex(s => s.StartsWith(start));

            // The table script is compared by its first 200 characters with whitespace condensed,
            // as the trace writes it, and must run exactly once.
            Assert.Single(scripts, s => s.StartsWith(Regex.Replace(table, @"\s+", " ").Substring(0, 200)));
            // Each step's index in the script list; the table script's full text is looked up
            // first by its opening comment.
            var order = new[]
            {
                "allowModify = false;", scripts[Index("// Page side of HtmlEditorBrowser: the table")], "var style = document.getElementById('table_design');",
                "if (document.body) document.body.contentEditable = 'true';", "allowLinksDetect = true; capitalizeFirstLetter = false;",
                "if (document.body) { var range = document.createRange();", Exec("insertText", "hi"), "allowModify = true;",
            }.Select(Index).ToList();
            // Every step was found and the indexes rise, so the typed "hi" is inserted after
            // editing is turned on and before allowModify becomes true.
            Assert.DoesNotContain(-1, order);
            Assert.Equal(order.OrderBy(i => i), order);
            // The style script with the id table_design holds the default table style.
            Assert.Contains("style.textContent = 'table:not([border]) td", scripts[order[2]]);

            // The keys typed before the first load are not inserted into a document loaded later.
            Mark();
            editor.Load("http://example.com/second");
            WaitFor(() => Scripts().Contains("allowModify = true;"));
            // The second load runs the range script again but inserts no text.
            Assert.Contains(Scripts(), s => s.StartsWith("if (document.body) { var range = document.createRange();"));
            Assert.DoesNotContain(Scripts(), s => s.Contains("insertText"));
        }

        [Fact]
        public void FormattingCommandsHandThePageTheirScripts()
        {
            Open();
            int formatChanges = 0;
            editor.TextFormatChanged += (s, e) => formatChanges++;
            foreach (var format in new Action[]
            {
                editor.FormatBold, editor.FormatItalic, editor.FormatUnderline, editor.FormatStrikeout, editor.FormatSubscript, editor.FormatSuperscript,
                editor.FormatRemove, editor.JustifyLeft, editor.JustifyCenter, editor.JustifyRight, editor.JustifyBoth, editor.Indent, editor.Outdent,
                editor.FormatLtR, editor.FormatRtL,
            })
                format();
            editor.InsertOrderedList("lower-roman");
            editor.InsertUnorderedList("square");
            editor.SetFont("Liberation Sans");
            // Large becomes FontSize 5.
            editor.SetFontSize(HtmlFontSize.Large);
            // Worked example: 10.5 pt maps to HTML size 2, and 16 px, which is 12 pt, to size 3;
            // each is passed with its real size and unit.
            editor.SetFontSize(10.5f, GraphicsUnit.Point);
            editor.SetFontSize(16f, GraphicsUnit.Pixel);
            editor.SetFontColor(Color.FromArgb(255, 0, 0));
            // An empty colour sets a transparent highlight; that script passes the trace's 255
            // characters and ends in "...".
            editor.SetHighlightColor(Color.Empty);
            // ChangeFontSize reads the current font first, so its answer is planned: at size 7 one
            // step up stays 7, and at size 1 one step down stays 1.
            Plan(Font(size: "7"));
            editor.ChangeFontSize(1);
            Plan(Font(size: "1"));
            editor.ChangeFontSize(-1);
            Pump();
            var highlight = Tested("var targetClr = 'transparent'; var parentBack = getComputedStyle(getSelectionParentElement()).getPropertyValue('background-color'); execCommandText('HiliteColor', targetClr); if (ColorArraysEqual(ColorToColorArray(targetClr), ColorToColorArray(parentBack))) execCommandText('HiliteColor', 'transparent');");
            Assert.Equal(Commands("'bold', null", "'italic', null", "'underline', null", "'strikethrough', null", "'subscript', null", "'superscript', null")
                .Concat(new[] { Tested("removeFormatting();") })
                .Concat(new[] { "justifyLeft", "justifyCenter", "justifyRight", "justifyFull", "indent", "outdent" }.Select(c => $"document.execCommand(\"{c}\", false, null)"))
                .Concat(new[] { "formatLtr();", "formatRtl();", "insertOrderedList('lower-roman')", "insertUnorderedList('square')" }.Select(Tested))
                .Concat(Commands("'FontName', 'Liberation Sans'", "'FontSize', '5'"))
                .Concat(new[] { "setFontSize(2, 10.5, 'pt');", "setFontSize(3, 16, 'px');" }.Select(Tested))
                .Concat(Commands("'ForeColor', '#FF0000'"))
                .Concat(new[] { highlight.Substring(0, 255) + "..." })
                .Concat(Commands("'FontSize', '7'", "'FontSize', '1'")), Scripts());
            // Eight of the calls raise TextFormatChanged.
            Assert.Equal(8, formatChanges);

            // Paint format: copied now, applied to the selection of the next mouse-up only.
            int cancelled = 0;
            editor.PaintFormatCancelled += (s, e) => cancelled++;
            // PaintFormat reads the font and then the text and background colours of the current
            // selection, one answer each.
            Plan(Font(family: "Liberation Serif", bold: true, css: "13.5px"));
            Plan("rgb(255, 0, 0)", "rgb(255, 255, 0)");
            editor.PaintFormat();
            Mark();
            // The mouse-up makes one more font evaluation, answered here with the default font.
            Plan(Font());
            PageCalls("mouseUp", null, null);
            WaitFor(() => cancelled == 1);
            Pump();
            // Bold, family, size and text colour are applied, and the highlight follows as the
            // sixth script; 13.5 px maps to HTML size 2.
            Assert.Equal(new[] { Tested("setLinksCallbacks()") }.Concat(Commands("'bold', null", "'FontName', 'Liberation Serif'")).Concat(new[] { Tested("setFontSize(2, 13.5, 'px');") })
                .Concat(Commands("'ForeColor', '#FF0000'")), Scripts().Take(5));
            Assert.StartsWith("if (typeof(isLoaded) !== 'undefined') { var targetClr = '#FFFF00';", Scripts()[5]);
            Mark();
            // A second mouse-up only sets link callbacks, and PaintFormatCancelled was raised just
            // once.
            PageCalls("mouseUp", null, null);
            Pump();
            Assert.Equal(new[] { Tested("setLinksCallbacks()") }, Scripts());
            Assert.Equal(1, cancelled);
        }

        [Fact]
        public void StateAtTheCaretIsReadFromThePageAnswers()
        {
            Open();
            var fonts = new List<HtmlFontProperty>();
            Plan(Font(family: "'Liberation Serif', serif", size: "4", bold: true, css: "13.5px", align: "justifyCenter", superscript: true, rtl: true));
            editor.GetFontAttributes(fonts.Add);
            Plan(Font(family: "Arial", size: "x", bold: true, css: "10pt", align: "justifyFull", image: true));
            editor.GetFontAttributes(fonts.Add);
            Plan(Font(css: "1em"));
            editor.GetFontAttributes(fonts.Add);
            var colors = new List<Color>();
            Plan("rgb(0, 128, 0)", "rgba(0, 0, 0, 0)");
            editor.GetFontColor((text, back) => colors.AddRange(new[] { text, back }));
            Plan("", "");
            editor.GetFontColor((text, back) => colors.AddRange(new[] { text, back }));
            HtmlSelectionProperty selection = null;
            Plan(true, "word", 2);
            editor.GetSelectionAttributes(s => selection = s);
            var images = new List<HtmlImageProperty>();
            // Image answers hold two flags, four numbers, the source and the alt text; RealSize
            // takes the first two numbers.
            Plan(new object[] { new object[] { true, true, 640, 400, 1600, 1200, "file:///a.png", "A" } });
            editor.GetImageAttributes(images.Add);
            Plan(new object[] { new object[] { false, false, 300, 200, 300, 200, "file:///b.png", "" } });
            editor.GetImageAttributes(images.Add);
            Plan(new object[] { new object[] { true, false, 800, 500, 700, 600, "", "" } });
            editor.GetImageAttributes(images.Add);
            var strings = new List<string>();
            Plan("lower-roman");
            editor.GetListAttributes(strings.Add);
            Plan("P");
            editor.GetPasteContext(strings.Add);
            // Only the last answer is awaited; the answers go back in the order they were planned,
            // so the earlier requests were answered first.
            WaitFor(() => strings.Count == 2);
            // Worked example for the first answer: the first family is taken without quotes, size
            // "4" is Medium, "13.5px" becomes 13.5 pixels, justifyCenter is Center, and the rtl
            // flag gives RightToLeft.
            Assert.Equal(("Liberation Serif", HtmlFontSize.Medium, true, true, 13.5f, GraphicsUnit.Pixel, HtmlTextAlignment.Center, HtmlTextDirection.RightToLeft),
                (fonts[0].Name, fonts[0].Size, fonts[0].Bold, fonts[0].Superscript, fonts[0].RealSize, fonts[0].RealSizeUnit, fonts[0].Alignment, fonts[0].Direction));
            // An unreadable size "x" gives Default, "10pt" gives 10 points and justifyFull gives
            // Justify; bold is reported false while the image flag is set.
            Assert.Equal(("Arial", HtmlFontSize.Default, false, 10f, GraphicsUnit.Point, HtmlTextAlignment.Justify, HtmlTextDirection.Unspecified),
                (fonts[1].Name, fonts[1].Size, fonts[1].Bold, fonts[1].RealSize, fonts[1].RealSizeUnit, fonts[1].Alignment, fonts[1].Direction));
            // "1em" gives 0 in points, and an empty alignment gives Left.
            Assert.Equal((0f, GraphicsUnit.Point, HtmlTextAlignment.Left), (fonts[2].RealSize, fonts[2].RealSizeUnit, fonts[2].Alignment));
            // A fully transparent rgba is Transparent; empty answers give Black text and an empty
            // background.
            Assert.Equal(new[] { Color.FromArgb(255, 0, 128, 0), Color.Transparent, Color.Black, Color.Empty }, colors);
            Assert.Equal((true, "word", 2), (selection.TableSelected, selection.CurrentWord, selection.PositionInsideWord));
            Assert.Equal((ImageSize.Small, new Size(640, 400), ImageSize.Large, "file:///a.png", "A"),
                (images[0].SizeType, images[0].RealSize, images[0].NaturalSizeType, images[0].Source, images[0].AltText));
            Assert.Equal((ImageSize.Default, ImageSize.Custom), (images[1].SizeType, images[1].NaturalSizeType));
            Assert.Equal((ImageSize.Medium, ImageSize.Medium), (images[2].SizeType, images[2].NaturalSizeType));
            Assert.Equal(new[] { "lower-roman", "P" }, strings);
        }

        [Fact]
        public void ClipboardAndHistoryCommandsWorkAlsoThroughWindowMessages()
        {
            Open();
            var modes = new Queue<PasteMode>();
            var beforePaste = new List<string>();
            // Each PasteNeeded takes its mode from the queue and offers the handler's own HTML.
            editor.PasteNeeded += (s, e) =>
            {
                e.Mode = modes.Dequeue();
                e.PasteHtml = "<i>mine</i>";
            };
            // Cut and Copy each read the selection's HTML and text; the cut then deletes with an
            // empty insertText.
            Plan("<b>cut</b>", "cut");
            editor.Cut();
            WaitFor(() => Clipboard.ContainsText() && Clipboard.GetText() == "cut");
            Plan("<b>copied</b>", "copied");
            editor.Copy();
            WaitFor(() => Clipboard.GetText() == "copied");
            void Paste(PasteMode mode)
            {
                modes.Enqueue(mode);
                editor.Paste();
            }
            Paste(PasteMode.Cancel);
            // Before any BeforePaste handler is added, a System paste leaves only the link
            // callback script.
            Paste(PasteMode.System);
            editor.BeforePaste += (s, e) =>
            {
                beforePaste.Add(e.PasteHtml);
                e.PasteHtml = e.PasteHtml.Replace("copied", "pasted");
            };
            // ReplaceHtml pastes the handler's HTML, and System now reads the clipboard's HTML,
            // which BeforePaste changes from copied to pasted.
            Paste(PasteMode.ReplaceHtml);
            Paste(PasteMode.System);
            Clipboard.SetText("a  b");
            // Worked example: "a  b" pasted without formatting becomes "a &nbsp;b" and goes in as
            // HTML; PastePlain offers it wrapped in a span and inserts the text "a b".
            Paste(PasteMode.SystemNoFormat);
            editor.PastePlain();
            // Undo, Redo and SelectAll add no scripts.
            editor.Undo();
            editor.Redo();
            editor.SelectAll();
            Pump();
            var linked = Tested("setLinksCallbacks()");
            Assert.Equal(new[]
            {
                Exec("insertText", ""), linked, Exec("insertHTML", "\\u003ci\\u003emine\\u003c/i\\u003e"), linked,
                Exec("insertHTML", "\\u003cb\\u003epasted\\u003c/b\\u003e"), linked, Exec("insertHTML", "a \\u0026nbsp;b"), linked, Exec("insertText", "a b"),
            }, Scripts());
            Assert.Equal(new[] { "<i>mine</i>", "<b>copied</b>", "a &nbsp;b", "<span>a &nbsp;b</span>" }, beforePaste);

            // The window messages go the same ways.
            Mark();
            // Shadows the static Send; this one posts a window message to the editor.
            void Send(uint message) => WinApi.Win32.SendMessage(editor.Handle, message, IntPtr.Zero, IntPtr.Zero);
            Plan("<b>x</b>", "x");
            Send((uint)WinApi.WM.CUT);
            WaitFor(() => Clipboard.GetText() == "x");
            Plan("<b>y</b>", "y");
            Send((uint)WinApi.WM.COPY);
            WaitFor(() => Clipboard.GetText() == "y");
            modes.Enqueue(PasteMode.Cancel);
            Send((uint)WinApi.WM.PASTE);
            Send(0x0404);
            Pump();
            // The WM_PASTE used up the one queued Cancel mode; only the cut's delete and one link
            // callback script were run.
            Assert.Empty(modes);
            Assert.Equal(new[] { Exec("insertText", ""), linked }, Scripts());
        }

        [Fact]
        public void FindAndReplaceDialogOpensWithTheSelectionAndTellsWhenNothingMoreIsFound()
        {
            Open();
            var boxes = MessageBoxes();
            string initial = null;
            // The dialog opens with the selected text as its search text.
            Plan("foo");
            OnDialog<FormFindAndReplace>(dialog =>
            {
                initial = All<TextBox>(dialog).First().Text;
                // A found match shows no box; a failed Find Next reports no more occurrences, a
                // failed Replace reports all replaced, and Replace All answered with 3 reports the
                // count.
                Plan(true);
                Click(dialog, "Find Next");
                Plan(false);
                Click(dialog, "Find Next");
                WaitFor(() => boxes.Count == 1);
                Plan(false);
                Click(dialog, "Replace");
                WaitFor(() => boxes.Count == 2);
                Plan(3);
                Click(dialog, "Replace All");
                WaitFor(() => boxes.Count == 3);
                dialog.Close();
            });
            editor.ShowFindReplaceDialog(true);
            WaitFor(() => boxes.Count == 3 && !Application.OpenForms.OfType<FormFindAndReplace>().Any());
            Assert.Equal("foo", initial);
            Assert.Equal(new[] { "No more occurrences found.", "All occurrences have been replaced.", "3 occurrence(s) replaced." }.Select(m => "Find and Replace: " + m), boxes);
            var evaluated = Evaluated();
            // Evaluation 0 reads the selection; the two Find Next clicks each evaluate
            // window.find.
            Assert.Equal(new[] { "window.find('foo', false);", "window.find('foo', false);" }, evaluated.Skip(1).Take(2));
            Assert.StartsWith("var sel = document.getSelection().toString(); var findText = 'foo';", evaluated[3]);
            Assert.EndsWith("if (success) document.execCommand('InsertText', false, ''); success;", evaluated[3]);
            Assert.StartsWith("var count = 0;var replace = '';while(window.find('foo', false))", evaluated[4]);
            // Three scripts beginning with the range setup run while the dialog is used.
            Assert.Equal(3, Scripts().Count(s => s.StartsWith("if (document.body) { var range = document.createRange();")));
        }

        [Fact]
        public void InsertsLinesDatesTextHtmlAndSymbols()
        {
            Open();
            editor.InsertLine();
            editor.InsertDateTime();
            // The text dialog's result goes in as text, with its "<" escaped; the HTML dialog's
            // result goes in as HTML.
            OnDialog<FormEditHtml>(DialogResult.OK, dialog => dialog.HTML = "1 < 2");
            editor.ShowInsertTextDialog();
            OnDialog<FormEditHtml>(DialogResult.OK, dialog => dialog.HTML = "<u>u</u>");
            editor.ShowInsertHtmlDialog();
            string whole = null;
            // An empty selection means the whole document is edited: its HTML is read and the
            // result is set as the body's innerHTML.
            Plan("");
            Plan("<p>x</p>");
            OnDialog<FormEditHtml>(DialogResult.OK, dialog =>
            {
                whole = dialog.HTML;
                dialog.HTML = "<p>y</p>";
            });
            editor.EditHtml();
            WaitFor(() => whole != null);
            // With a selection, only the selected HTML is edited and inserted back.
            Plan("sel");
            Plan("<b>sel</b>");
            OnDialog<FormEditHtml>(DialogResult.OK, dialog =>
            {
                whole = dialog.HTML;
                dialog.HTML = "<i>sel</i>";
            });
            editor.EditHtml();
            WaitFor(() => whole.Contains("<b>sel</b>"));
            Pump();
            var scripts = Scripts();
            Assert.Equal("document.execCommand(\"InsertHorizontalRule\", false, null)", scripts[0]);
            // The date script contains the current year.
            Assert.Contains(DateTime.Now.Year.ToString(), scripts[1]);
            Assert.Equal(new[]
            {
                Exec("insertText", "1 \\u003c 2"), Exec("insertHTML", "\\u003cu\\u003eu\\u003c/u\\u003e"), "document.body.innerHTML = '\\u003cp\\u003ey\\u003c/p\\u003e';",
                Exec("insertHTML", "\\u003ci\\u003esel\\u003c/i\\u003e"),
            }, scripts.Skip(2));

            // The symbol dialog: one at a time; the symbol goes in the font it was picked from.
            Mark();
            string sans = FontFamily.GenericSansSerif.Name;
            Plan(Font(family: sans));
            editor.InsertSymbol();
            WaitFor(() => Application.OpenForms.OfType<FormInsertSymbol>().Any(f => f.Visible));
            // A second InsertSymbol while the dialog is open opens no second dialog.
            Plan(Font(family: sans));
            editor.InsertSymbol();
            Pump();
            var symbols = Application.OpenForms.OfType<FormInsertSymbol>().Single();
            // "20AC" selects the euro sign; because the caret font differs from the dialog's, the
            // symbol is preceded by a FontName for the dialog's font.
            All<ControlInsertSymbol>(symbols).Single().SelectSymbol("20AC");
            Plan(Font(family: "Liberation Sans"));
            Click(symbols, "&Insert");
            Pump();
            Assert.Equal(new[] { Exec("insertText", ""), Exec("FontName", sans), Exec("InsertText", "€") }, Scripts());
            symbols.Close();
            Pump();
            // A family that is not installed makes a new dialog fall back to the editor's own font
            // family.
            Plan(Font(family: "no such font"));
            editor.InsertSymbol();
            WaitFor(() => Application.OpenForms.OfType<FormInsertSymbol>().Any(f => f.Visible));
            var again = Application.OpenForms.OfType<FormInsertSymbol>().Single();
            Assert.NotSame(symbols, again);
            Assert.Equal(editor.Font.FontFamily.Name, again.FontFamily.Name);
            again.Close();
        }

        [Fact]
        public void TablesAreInsertedEditedAndChanged()
        {
            Open();
            HtmlTableProperty shown = default;
            // HtmlTableProperty is a value type, so the row count is changed on a copy and
            // assigned back.
            void Rows(FormTableProperties dialog, byte rows)
            {
                var prop = dialog.TableProperties;
                prop.TableRows = rows;
                dialog.TableProperties = prop;
            }
            // With a false answer InsertOrEditTable inserts: with 0 rows nothing is inserted, and
            // with 2 rows a 2 × 3 table is.
            Plan(false);
            OnDialog<FormTableProperties>(DialogResult.OK, dialog => Rows(dialog, 0));
            editor.InsertOrEditTable();
            Pump();
            Plan(false);
            OnDialog<FormTableProperties>(DialogResult.OK, dialog => Rows(dialog, 2));
            editor.InsertOrEditTable();
            Pump();
            editor.InsertTable(4, 1);
            Plan(true);
            // Worked example: the answer's 4 and 3 become 4 columns and 3 rows, shown in the
            // dialog and written as newColumns = 4 and newRows = 3; "2" becomes the border.
            Plan(new object[] { new object[] { "Cap", "bottom", "center", "2", 4, 3, "1", "0", "50%", "T", "S" } });
            OnDialog<FormTableProperties>(DialogResult.OK, dialog => shown = dialog.TableProperties);
            editor.InsertOrEditTable();
            WaitFor(() => shown.TableRows == 3);
            var first = shown;
            Plan(true);
            // "600px" is read as 600 pixels and an empty caption location as NotSpecified; Cancel
            // runs no script.
            Plan(new object[] { new object[] { "", "", "", "", 1, 1, "", "", "600px", "", "" } });
            OnDialog<FormTableProperties>(DialogResult.Cancel, dialog => shown = dialog.TableProperties);
            editor.InsertOrEditTable();
            WaitFor(() => shown.TableRows == 1);
            Assert.Equal((600, MeasurementOption.Pixel, VerticalAlignOption.NotSpecified), (shown.TableWidth, shown.TableWidthMeasurement, shown.CaptionLocation));
            // shown goes back to the first answer for the field checks below.
            shown = first;
            Pump();
            var scripts = Scripts();
            Assert.Equal(3, scripts.Count);
            string Table(int rows, int columns) => $"var table = document.createElement('table');table.border = 1; for (var i = 0; i < {rows}; i++){{ var row = table.insertRow(i); for (var j = 0; j < {columns}; j++)";
            Assert.StartsWith(Table(2, 3), scripts[0]);
            Assert.StartsWith(Table(4, 1), scripts[1]);
            Assert.StartsWith("var table = getTable(); table.border = 2; var newRows = 3; var newColumns = 4;", scripts[2]);
            Assert.Equal(("Cap", VerticalAlignOption.Bottom, HorizontalAlignOption.Center, (byte)2, (byte)1, (byte)0, (ushort)50, MeasurementOption.Percent, "T", "S"),
                (shown.CaptionText, shown.CaptionLocation, shown.TableAlignment, shown.BorderSize, shown.CellPadding, shown.CellSpacing, shown.TableWidth,
                shown.TableWidthMeasurement, shown.Title, shown.Summary));

            Mark();
            editor.InsertTableRow();
            editor.DeleteTableRow();
            editor.InsertTableColumn();
            editor.DeleteTableColumn();
            // Each row and column command also updates the table's resize rectangle.
            Assert.Equal(new[] { "insertTableRow", "deleteTableRow", "insertTableColumn", "deleteTableColumn" }.Select(f => Tested(f + "(); updateResizeRect(getTable());")), Scripts());
        }

        [Fact]
        public void ImagesAreInsertedLinkedAndSized()
        {
            Open();
            string big = ImageFile("big#1.png", 1600, 1200), small = ImageFile("small.jpg", 2, 2), svg = Path.Combine(Path.GetTempPath(), "x.svg");
            File.WriteAllText(svg, "<svg xmlns='http://www.w3.org/2000/svg'/>");
            // Worked example: 1600 × 1200 at the starting default size is given 640 × 480, keeping
            // 4:3, and the SVG gets the same box; the '#' in the file name becomes %23 in the URL.
            editor.InsertImage(big);
            editor.InsertImage(svg);
            // With Default no width or height is written; with Medium and base64 on, the JPEG is
            // inlined as a data URL.
            editor.DefaultImageInsertSize = ImageSize.Default;
            editor.InsertImage(big);
            editor.DefaultImageInsertSize = ImageSize.Medium;
            editor.InsertImagesAsBase64Encoded = true;
            editor.InsertImage(small);
            // A missing file inserts empty HTML, and an SVG stays a file URL even with base64 on,
            // here at 800 × 600.
            editor.InsertImage(Path.Combine(Path.GetTempPath(), "missing.png"));
            editor.InsertImage(svg);
            string Img(string src, string size) => Exec("insertHTML", $"\\u003cimg src=\\\"{src}\\\" border=\\\"0\\\" {size}/\\u003e");
            string bigUrl = "file://" + big.Replace("#", "%23"), svgUrl = "file://" + svg;
            var scripts = Scripts();
            Assert.Equal(new[]
            {
                Img(bigUrl, "width=\\\"640\\\" height=\\\"480\\\""), Img(svgUrl, "width=\\\"640\\\" height=\\\"480\\\""), Img(bigUrl, ""),
            }, scripts.Take(3));
            // Only the start of the data URL is compared.
            Assert.StartsWith(Exec("insertHTML", "\\u003cimg src=\\\"data:image/jpeg;base64,/9j/").Substring(0, 75), scripts[3]);
            Assert.Equal(new[] { Exec("insertHTML", ""), Img(svgUrl, "width=\\\"800\\\" height=\\\"600\\\"") }, scripts.Skip(4));

            Mark();
            Plan("", "");
            OnDialog<FormEnterImageAsLink>(DialogResult.Yes, dialog =>
            {
                Assert.Equal("http://", dialog.HrefLink);
                dialog.HrefLink = "http://x/y.png";
                dialog.AltText = "Y";
            });
            editor.InsertImageAsLink();
            WaitFor(() => Scripts().Count == 1);
            // With an image selected, its source and alt are shown, and Yes changes that image in
            // place.
            Plan("http://a/b.png", "B");
            OnDialog<FormEnterImageAsLink>(DialogResult.Yes, dialog =>
            {
                Assert.Equal(("http://a/b.png", "B"), (dialog.HrefLink, dialog.AltText));
                dialog.HrefLink = "http://a/c.png";
            });
            editor.InsertImageAsLink();
            WaitFor(() => Scripts().Count == 2);
            Plan(new object[] { new object[] { true, true, 320, 240, 640, 480, "", "" } });
            OnDialog<FormImageProperties>(DialogResult.OK, dialog =>
            {
                Assert.Equal((320, 240), (dialog.ImageWidth, dialog.ImageHeight));
                // The width changed to 100 keeps the height 240 in the script.
                dialog.ImageWidth = 100;
            });
            editor.ShowImageProperties();
            WaitFor(() => Scripts().Count == 3);
            editor.SetImageSrc("http://a/d.png");
            editor.SetImageAlt("D");
            // Small writes 640 × 480, Default writes -1 × -1, and Custom throws ArgumentException.
            editor.SetImageSize(ImageSize.Small);
            editor.SetImageSize(ImageSize.Default);
            Assert.Throws<ArgumentException>(() => editor.SetImageSize(ImageSize.Custom));
            Assert.Equal(new[]
            {
                Exec("insertHTML", "\\u003cIMG src=\\\"http://x/y.png\\\" border=\\\"0\\\" alt=\\\"Y\\\"/\\u003e"),
                "var newSrc = 'http://a/c.png';var newAlt = 'B';if (selectedElm != null && selectedElm.tagName == 'IMG') { selectedElm.src = newSrc; selectedElm.alt = newAlt; };",
            }.Concat(new[]
            {
                "setImageSize(img, 100, 240, true, false);", "{ img.src = 'http://a/d.png'; updateResizeRect(img); }", "{ img.alt = 'D'; }",
                "setImageSize(img, 640, 480);", "setImageSize(img, -1, -1);",
            }.Select(s => "var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) " + s)), Scripts());
        }

        [Fact]
        public void LinksAreInsertedEditedRemovedShownAndFollowed()
        {
            Open();
            string dialogValues = null;
            // The link answer holds a flag, the encoded address, the text and another flag; the
            // dialog shows the address decoded.
            Plan(true, "http://a.com/x%20y", "text", false);
            OnDialog<FormEnterHref>(DialogResult.Yes, dialog => dialogValues = dialog.HrefText + "|" + dialog.HrefLink);
            editor.InsertLink();
            WaitFor(() => Scripts().Count == 1);
            Plan(true, "http://old.com/", "old", true);
            // This call runs two scripts; the next, answered false, runs none.
            editor.InsertLink(new Uri("http://new.com/"), "New", true);
            WaitFor(() => Scripts().Count == 3);
            Plan(false);
            editor.InsertLink(new Uri("http://never.com/"));
            Pump();
            editor.RemoveLink();
            var scripts = Scripts();
            const string selected = "var imgSelected = (selectedElm != null && selectedElm.tagName.toLowerCase() == 'img');";
            Assert.Equal("text|http://a.com/x y", dialogValues);
            Assert.StartsWith("var href = 'http://a.com/x y';var text = 'text';" + selected + " if (imgSelected)", scripts[0]);
            Assert.StartsWith("var href = 'http://new.com/';var text = 'New';" + selected + "var anchor =", scripts[1]);
            Assert.Equal(new[] { Exec("insertHTML", "\\u003cbr/\\u003e\\u003cbr/\\u003e"), "removeLink();" }, scripts.Skip(2));

            // Hovering shows the address, cut at 128 characters, and Ctrl+click follows it.
            string href = "http://example.com/" + new string('a', 200);
            var needed = new List<string>();
            editor.LinkUrlNeeded += (s, e) => needed.Add(e.Url);
            var rect = new[] { 10.7, 5, 50, 20 };
            // The rect's doubles fill the dictionary; %7E is shown decoded as ~, and LinkUrlNeeded
            // gets the decoded address.
            PageCalls("linkMouseEnter", "x", "x", rect, "http://example.com/%7E");
            WaitFor(() => TooltipText() != null);
            Assert.Equal("http://example.com/~\r\nCtrl+Click to follow the link", TooltipText());
            PageCalls("linkMouseLeave", null, null);
            WaitFor(() => TooltipText() == null);
            PageCalls("linkMouseEnter", "x", "x", rect, href);
            WaitFor(() => TooltipText() != null);
            // Worked example: the 219-character address is cut to 128 characters plus an ellipsis.
            Assert.Equal(href.Substring(0, 128) + "…\r\nCtrl+Click to follow the link", TooltipText());
            // Mouse-leave and scrolling both hide the tooltip.
            PageCalls("windowScroll", null, null);
            WaitFor(() => TooltipText() == null);
            Assert.Equal(new[] { "http://example.com/~", href }, needed);

            Mark();
            // Without Ctrl a click loads nothing; with Ctrl held the address is loaded and the
            // tooltip is gone.
            PageCalls("linkClick", "x", "x", rect, "http://example.com/one");
            Pump();
            Hold(Keys.Control);
            PageCalls("linkMouseEnter", "x", "x", rect, href);
            PageCalls("linkClick", "x", "x", rect, "http://example.com/two");
            Pump();
            Hold(Keys.None);
            Assert.Null(TooltipText());
            Assert.Equal(new[] { "http://example.com/two" }, Scripts("CefFrame.LoadUrl(").Select(s => s.TrimEnd(')')));
        }

        [Fact]
        public void ShortcutKeysRunTheirCommandsUnlessTurnedOff()
        {
            Open();
            var modes = new List<PasteMode>();
            // The first handler cancels; the second notes the mode the first left.
            editor.PasteNeeded += (s, e) => e.Mode = PasteMode.Cancel;
            editor.PasteNeeded += (s, e) => modes.Add(e.Mode);
            Clipboard.SetText("plain");
            foreach (var keys in new[] { Keys.B, Keys.I, Keys.U, Keys.Space, Keys.Z, Keys.Y, Keys.V, Keys.Shift | Keys.V })
                Assert.True(editor.Key(Keys.Control | keys));
            Assert.True(editor.Key(Keys.Tab));
            // Shift+Tab asks the page; of the two KeyDowns recorded, only the second, after a true
            // answer, is a handled Shift+Tab.
            Plan(false);
            Assert.True(editor.Key(Keys.Shift | Keys.Tab));
            Plan(true);
            Assert.True(editor.Key(Keys.Shift | Keys.Tab));
            WaitFor(() => editor.KeyDowns.Count == 2);
            Assert.Equal(new[] { false, true }, editor.KeyDowns.Select(k => k.KeyData == (Keys.Shift | Keys.Tab) && k.Handled));
            Plan("<b>c</b>", "c");
            Assert.True(editor.Key(Keys.Control | Keys.C));
            WaitFor(() => Clipboard.GetText() == "c");
            Plan("<b>x</b>", "x");
            Assert.True(editor.Key(Keys.Control | Keys.X));
            WaitFor(() => Clipboard.GetText() == "x");
            Plan(false);
            // Ctrl+K answered false, Ctrl+F and Ctrl+M each evaluate before their dialog opens,
            // and each dialog is closed on the first tick.
            Assert.True(editor.Key(Keys.Control | Keys.K));
            Plan("sought");
            OnDialog<FormFindAndReplace>(dialog => dialog.Close());
            Assert.True(editor.Key(Keys.Control | Keys.F));
            WaitFor(() => Evaluated().Count == 11);
            Plan("", "");
            OnDialog<FormEnterImageAsLink>(dialog => dialog.Close());
            Assert.True(editor.Key(Keys.Control | Keys.M));
            WaitFor(() => Evaluated().Count == 13);
            Pump();
            var scripts = Scripts();
            // removeFormatting follows the three formats, and the plain text goes in as text; only
            // one PasteNeeded was raised.
            Assert.Equal(Commands("'bold', null", "'italic', null", "'underline', null").Concat(new[] { "removeFormatting();", "setLinksCallbacks()" }.Select(Tested))
                .Concat(new[] { Exec("insertText", "plain") }), scripts.Take(6));
            // The Tab script starts by checking whether the caret is in a list.
            Assert.StartsWith("if (document.queryCommandState('InsertOrderedList') || document.queryCommandState('InsertUnorderedList')) { document.execCommand('indent'", scripts[6]);
            Assert.Equal(Exec("insertText", ""), scripts[7]);
            var evaluated = Evaluated();
            Assert.StartsWith("var ret = false;", evaluated[0]);
            Assert.Equal("typeof(getLink) === 'function'", evaluated[6]);
            Assert.Equal("document.getSelection().toString();", evaluated[10]);
            Assert.StartsWith("if (selectedElm != null && selectedElm.tagName == 'IMG') { selectedElm.src; }", evaluated[11]);
            Assert.Equal(PasteMode.Cancel, Assert.Single(modes));

            // Turned off: the browser's own handling for the shortcuts, formatting only where allowed; read-only copies only.
            Mark();
            // With shortcuts off the keys are still reported handled, except Ctrl+K once
            // formatting shortcuts are off as well.
            editor.ShortcutsEnabled = false;
            Assert.True(editor.Key(Keys.Control | Keys.C));
            Assert.True(editor.Key(Keys.Control | Keys.V));
            Assert.True(editor.Key(Keys.Control | Keys.B));
            editor.ShortcutsFormattingEnabled = false;
            Assert.True(editor.Key(Keys.Control | Keys.I));
            Assert.False(editor.Key(Keys.Control | Keys.K));
            // Read-only with shortcuts on: Ctrl+B and Tab are refused, while Ctrl+C still copies.
            editor.ReadOnly = true;
            editor.ShortcutsEnabled = true;
            Assert.False(editor.Key(Keys.Control | Keys.B));
            Assert.False(editor.Key(Keys.Tab));
            Assert.True(editor.Key(Keys.Control | Keys.C));
            Pump();
            // The single bold script is the only one run, two evaluations happen, and PasteNeeded
            // is not raised again.
            Assert.Equal(Commands("'bold', null"), Scripts());
            Assert.Equal(2, Evaluated().Count);
            Assert.Single(modes);
        }

        [Fact]
        public void DraggedHtmlAndTextAreDroppedAtThePoint()
        {
            Open();
            var view = editor.Browser.GetHost().GetWebView();
            NSDraggingInfo Drag(string type, string value)
            {
                var pasteboard = NSPasteboard.CreateWithUniqueName();
                pasteboard.SetStringForType(value, type);
                // The point is 20 pixels above the bottom of the view; the page is given y = 20,
                // as the first script shows.
                return new NSDraggingInfo { DraggingPasteboard = pasteboard, DraggingLocation = new CGPoint(10, editor.Height - 20), DraggingSourceOperationMask = NSDragOperation.Copy | NSDragOperation.Move };
            }

            var html = Drag(NSPasteboard.NSPasteboardTypeHTML, "<b>x</b>");
            // Both formats are offered as Move to a source that allows Copy and Move.
            Assert.Equal(NSDragOperation.Move, view.DraggingEntered(html));
            Assert.Equal(NSDragOperation.Move, view.DraggingUpdated(html));
            view.PrepareForDragOperation(html);
            view.PerformDragOperation(html);
            var text = Drag(NSPasteboard.NSPasteboardTypeString, "it's");
            Assert.Equal(NSDragOperation.Move, view.DraggingEntered(text));
            // Leaving and then entering again is accepted.
            view.DraggingExited(text);
            Assert.Equal(NSDragOperation.Move, view.DraggingEntered(text));
            view.PrepareForDragOperation(text);
            view.PerformDragOperation(text);
            Pump();
            var scripts = Scripts();
            Assert.Equal(Tested("showDragCaretOnPosition(10, 20)"), scripts[0]);
            // Dropped HTML and text are escaped like other embedded strings, and the drag
            // selection span is removed after the first drop.
            Assert.StartsWith("var html = null, text = null, deleteSelected, x, y; html = '\\u003cb\\u003ex\\u003c/b\\u003e'; deleteSelected = false; x = 10; y = 20; id = 'dragDropSelection'; var span = document.getElementById(id);", scripts[1]);
            Assert.Equal("id = 'dragDropSelection'; var span = document.getElementById(id); if (span) span.outerHTML = '';", scripts[2]);
            Assert.StartsWith("var html = null, text = null, deleteSelected, x, y; text = 'it\\'s'; deleteSelected = false;", scripts.Last());
        }

        [Fact]
        public void FontDialogAppliesOnlyWhatChanged()
        {
            Open();
            HtmlFontProperty shown = default;
            // The dialog shows the caret font, with size "4" as Medium.
            Plan(Font(family: "Liberation Sans", size: "4", bold: true, superscript: true));
            OnDialog<FormFontAttribute>(DialogResult.OK, dialog =>
            {
                var f = shown = dialog.HtmlFont;
                dialog.HtmlFont = new HtmlFontProperty("Liberation Mono", f.Size, f.Bold, true, f.Underline, f.Strikeout, f.Subscript, f.Superscript, f.RealSize, f.RealSizeUnit, f.Alignment, f.Direction);
            });
            editor.ShowFontDialog();
            WaitFor(() => Scripts().Count == 3);
            Assert.Equal(("Liberation Sans", HtmlFontSize.Medium, true, true), (shown.Name, shown.Size, shown.Bold, shown.Superscript));
            // Only italic and the family change, yet the size is applied too; bold and superscript
            // are not sent again.
            Assert.Equal(Commands("'italic', null", "'FontName', 'Liberation Mono'", "'FontSize', '4'"), Scripts());
        }

        [Fact]
        public void SymbolDialogListsFontsSwitchesCharsetsAndRaisesOnlyChosenSymbols()
        {
            Open();
            string sans = FontFamily.GenericSansSerif.Name;
            using var form = new FormInsertSymbol(new FontFamily(sans));
            var chosen = new List<string>();
            form.SymbolSelected += (s, e) => chosen.Add(e.SelectedSymbol);
            form.Show();
            Pump();
            var combos = All<ComboBoxWithDataGrid>(form).ToList();
            var code = All<ControlTextBox>(form).Single();
            var grid = All<ControlInsertSymbol>(form).Single();
            void Right() => WinApi.Win32.SendMessage(grid.Handle, (uint)WinApi.WM.KEYDOWN, (IntPtr)Keys.Right, IntPtr.Zero);
            // The font list holds every installed family, and the dialog starts on the family it
            // was given.
            Assert.Equal(FontFamily.Families.Length, combos[0].Items.Count);
            Assert.Equal(sans, combos[0].Text);
            Assert.Equal(new[] { "Unicode (hex)", "ASCII (decimal)" }, combos[1].Items.Cast<string>());
            Assert.Equal(ControlInsertSymbol.Charset.Unicode, grid.SelectedCharset);
            Assert.True(grid.Width > 300 && grid.Height > 200);

            // Insert with nothing selected raises nothing.
            Click(form, "&Insert");
            // A typed code selects its symbol and keeps the text as typed; Right moves to the next
            // code point and writes it in upper case.
            code.Text = "20ac";
            Assert.Equal(("€", "20ac"), (grid.SelectedSymbol, code.Text));
            Click(form, "&Insert");
            Right();
            Assert.Equal(("₭", "20AD"), (grid.SelectedSymbol, code.Text));
            // Switching to ASCII clears the symbol and the code; codes there are decimal, so 65
            // then Right gives 66, B.
            combos[1].SelectedIndex = 1;
            Assert.Equal((ControlInsertSymbol.Charset.ASCII, "", ""), (grid.SelectedCharset, grid.SelectedSymbol, code.Text));
            code.Text = "65";
            Right();
            Assert.Equal(("B", "66"), (grid.SelectedSymbol, code.Text));
            // Picking another family changes the form's FontFamily.
            combos[0].SelectedItem = combos[0].Items.Cast<string>().First(n => n != sans);
            Assert.Equal(combos[0].Text, form.FontFamily.Name);
            Assert.Equal(new[] { "€" }, chosen);
            Click(form, "Close");
            // Close only hides the form.
            Assert.False(form.Visible);
        }

        [Fact]
        public void FontSizesMapToTheNearestHtmlSizeAndSpaceRunsAreKept()
        {
            // Worked example: 8.9 pt is size 1 and 9 pt is size 2; 30 and 72 pt are both 7, the
            // top size.
            Assert.Equal(new[] { 1, 1, 2, 3, 3, 4, 5, 6, 7, 7 },
                new[] { 6f, 8.9f, 9f, 11f, 12f, 14f, 18f, 24f, 30f, 72f }.Select(pt => (int)HtmlFontConversion.FontSizeToHtml(pt, GraphicsUnit.Point)));
            // 16 px, which is 12 pt, is Small.
            Assert.Equal(HtmlFontSize.Small, HtmlFontConversion.FontSizeToHtml(16, GraphicsUnit.Pixel));
            // In a run of spaces the first stays a space and the rest become &nbsp;; markup
            // characters are escaped too.
            Assert.Equal("a b &nbsp;c &nbsp;&nbsp;&nbsp;d", HtmlEditorBrowser.HtmlEscapePlain("a b  c    d"));
            Assert.Equal("&lt;x&gt; &nbsp;&amp;", HtmlEditorBrowser.HtmlEscapePlain("<x>  &"));
        }
    }
}

/*
 * Implements a WinForms HTML editor on top of a CEF browser control. Each operation builds a
 * JavaScript snippet and either fires it with ExecuteJavaScript or runs it with
 * EvaluateJavaScript. The EvaluateJavaScript callback reads results by index from a
 * CefProcessMessage and often posts back to the UI thread with BeginInvoke before it opens a
 * dialog. Page events come back by name through webBrowser_JsFunctionCallback. A load begins in
 * WebBrowser_LoadStarted, which clears loaded and suspends modify events; OnDocumentChange then
 * injects the embedded scripts, replays keys typed too early and resumes those events. Many calls
 * depend on page functions defined by those scripts, and ProcessCmdKey maps keyboard shortcuts
 * onto the edit and format methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MailClient.Common.UI;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using MailClient.HtmlOperations;
using MailClient.Utils.Text;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using MessageBox = MailClient.Common.UI.MessageBox;

namespace HtmlEditorControl;

public partial class HtmlEditorBrowser : CefWebBrowserEx
{
	/// <summary>
	/// Maps each preset ImageSize to its pixel box. SetImageSize(ImageSize) and
	/// CreateInsertImageHtml look sizes up here, and GetImageAttributes classifies images against
	/// it. Classification takes the first match in enumeration order, so the order of entries
	/// changes which preset is reported.
	/// </summary>
	private Dictionary<ImageSize, Size> imageSizes;
	/// <summary>
	/// Shows the hovered link's URL and hint near the link; it is hidden on mouse leave and on
	/// scroll, and disposed in Dispose.
	/// </summary>
	private ToolTip toolTipLink;
	private bool showLinkToolTip = true;
	/// <summary>
	/// True from the moment PaintFormat has captured both font and colors until the next mouseUp
	/// applies them and cancelPaintFormat clears it.
	/// </summary>
	private bool formatPainting;
	private bool capitalizeFirstLetter;
	private bool autoDetectURL;
	private bool readOnly;
	private bool allowModifyEvent;
	private bool shortcutsEnabled = true;
	/// <summary>
	/// False from the start of a main-frame load until OnDocumentChange has injected the editor
	/// scripts; while false, OnKeyPress buffers typed characters instead of letting them be lost.
	/// </summary>
	private bool loaded;
	/// <summary>
	/// Characters typed before the page finished loading; inserted once at the caret after load,
	/// then set back to null.
	/// </summary>
	private StringBuilder beforeLoadTextBuilder;
	/// <summary>
	/// Nesting depth of SuspendModifyEvents calls; the page flag allowModify only changes when this
	/// moves between 0 and 1, so every suspend needs a matching resume.
	/// </summary>
	private int suspendModifyCounter;
	/// <summary>
	/// Set by ProcessCmdKey when Ctrl is held with left Shift (formatLtr) or right Shift
	/// (formatRtl) and no other key; OnKeyUp consumes and clears both.
	/// </summary>
	private bool formatLtr;
	private bool formatRtl;
	private ImageSize defaultImageInsertSize = ImageSize.Small;
	/// <summary>
	/// Snapshot of font, text color and highlight taken by PaintFormat, applied to the next
	/// selection on mouse up.
	/// </summary>
	private TextFormatInfo paintFormatInfo;
	/// <summary>
	/// The single modeless symbol picker; InsertSymbol reuses it while open and
	/// InsertSymbolForm_FormClosed nulls it so the next call builds a new one.
	/// </summary>
	private FormInsertSymbol insertSymbolForm;
	/// <summary>
	/// Both style names are handed to the page script on load; TableDesignStyleName also names the
	/// style block created from tableStyle.
	/// </summary>
	public readonly string TransparentSelectionStyleName;
	public readonly string TableDesignStyleName;
	/// <summary>
	/// Passed to the page as RESIZE_BAR_CLASS when the scripts are injected.
	/// </summary>
	private const string tableResizeBarsClassName = "table_resize_bar";
	/// <summary>
	/// Id of the page element that the drag code removes on drag leave and before a drop inserts
	/// content.
	/// </summary>
	private const string dragDropSelectionId = "dragDropSelection";
	/// <summary>
	/// CSS text inserted into the page under TableDesignStyleName each time the scripts are
	/// injected.
	/// </summary>
	private string tableStyle;

	/// <summary>
	/// Returns the control itself, so calls made through WebBrowser act on this same instance.
	/// </summary>
	public CefWebBrowserEx WebBrowser => this;

	/// <summary>
	/// Read in the linkMouseEnter handler; when false, no tooltip is shown for hovered links.
	/// </summary>
	[DefaultValue(true)]
	public bool ShowLinkToolTip
	{
		get
		{
			return showLinkToolTip;
		}
		set
		{
			showLinkToolTip = value;
		}
	}

	/// <summary>
	/// Only sent to the page by refreshKeyPressEvents, which runs on document load and when
	/// AutoDetectURL changes.
	/// </summary>
	[DefaultValue(false)]
	public bool CapitalizeFirstLetter
	{
		get
		{
			return capitalizeFirstLetter;
		}
		set
		{
			capitalizeFirstLetter = value;
		}
	}

	[DefaultValue(true)]
	public bool AutoDetectURL
	{
		get
		{
			return autoDetectURL;
		}
		set
		{
			// Pushes the new value to the page only on a real change and once a browser exists;
			// before that, the load path sends it through refreshKeyPressEvents.
			if (autoDetectURL != value)
			{
				autoDetectURL = value;
				if (Browser != null)
				{
					refreshKeyPressEvents();
				}
			}
		}
	}

	/// <summary>
	/// Read immediately by IsInputKey and ProcessCmdKey; the page's editable state follows it only
	/// when refreshContentEditable runs during load.
	/// </summary>
	[DefaultValue(false)]
	public bool ReadOnly
	{
		get
		{
			return readOnly;
		}
		set
		{
			readOnly = value;
		}
	}

	[DefaultValue(true)]
	public bool ShortcutsEnabled
	{
		get
		{
			return shortcutsEnabled;
		}
		set
		{
			shortcutsEnabled = value;
		}
	}

	/// <summary>
	/// Gates Ctrl+B/I/U, the link and image shortcuts, and makes PasteInternal paste plain text
	/// instead of formatted content.
	/// </summary>
	[DefaultValue(true)]
	public bool ShortcutsFormattingEnabled { get; set; } = true;

	[DefaultValue(ImageSize.Small)]
	public ImageSize DefaultImageInsertSize
	{
		get
		{
			return defaultImageInsertSize;
		}
		set
		{
			defaultImageInsertSize = value;
		}
	}

	[DefaultValue(false)]
	public bool InsertImagesAsBase64Encoded { get; set; }

	/// <summary>
	/// PasteNeeded lets the host choose a PasteMode, and BeforePaste lets it rewrite the HTML that
	/// is about to be inserted.
	/// </summary>
	public event EventHandler<PasteNeededEventArgs>? PasteNeeded;
	public event EventHandler<PasteEventArgs>? BeforePaste;
	/// <summary>
	/// Raised through BeginInvoke when the page reports textModified.
	/// </summary>
	public event EventHandler? Modified;
	public event EventHandler? SelectionChanged;
	public event EventHandler? PaintFormatCancelled;
	public event EventHandler? TextFormatChanged;
	public event EventHandler<LinkUrlNeededEventArgs>? LinkUrlNeeded;

	protected virtual void OnTextFormatChanged(EventArgs e)
	{
		TextFormatChanged?.Invoke(this, e);
	}

	protected virtual void OnLinkUrlNeeded(LinkUrlNeededEventArgs e)
	{
		LinkUrlNeeded?.Invoke(this, e);
	}

	/// <summary>
	/// Supplies the editor-specific CEF client bound to this control.
	/// </summary>
	protected override CefWebClient CreateWebClient()
	{
		return new HtmlEditorCefClient(this);
	}

	/// <summary>
	/// Registers the page-side names that webBrowser_JsFunctionCallback switches on. It runs from
	/// OnDocumentChange before the scripts are injected. For link events the handler reads the
	/// rectangle at argument 3 and the href at argument 4.
	/// </summary>
	private void assignJSCallbacks()
	{
		RegisterFunctionCallback("selectionChange");
		RegisterFunctionCallback("textModified");
		RegisterFunctionCallback("linkMouseEnter", "innerHTML", "innerText");
		RegisterFunctionCallback("linkMouseLeave");
		RegisterFunctionCallback("linkClick", "innerHTML", "innerText");
		RegisterFunctionCallback("windowScroll");
		RegisterFunctionCallback("mouseUp");
	}

	/// <summary>
	/// The link tooltip is owned by this control, so it is released before the base browser.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			toolTipLink.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Turns every CRLF, lone CR and lone LF into CRLF. CRLF is first collapsed to LF so it is not
	/// doubled. Example: "a\rb\nc\r\nd" becomes "a\r\nb\r\nc\r\nd". Null and empty input are
	/// returned unchanged.
	/// </summary>
	private static string unifyNewLines(string str)
	{
		if (string.IsNullOrEmpty(str))
		{
			return str;
		}
		return str.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
	}

	/// <summary>
	/// HTML-escapes the text, then passes it through ReplaceMultipleSpaces; the plain-text paste
	/// paths use it to build insertable HTML.
	/// </summary>
	public static string HtmlEscapePlain(string str)
	{
		return ReplaceMultipleSpaces(MailClient.HtmlConversion.HtmlConversion.HtmlEscape(str));
	}

	public static bool IsSvgImage(string path)
	{
		return Path.GetExtension(path).ToLower() == ".svg";
	}

	/// <summary>
	/// Collapses the selection to offset 0 of the body; it does nothing while the body does not
	/// exist. Find and replace call it so window.find starts again from the top.
	/// </summary>
	public void SetCaretOnStart()
	{
		string javaScript = @"
				if (document.body)
				{
					var range = document.createRange(); 
					var selection = document.getSelection();
					range.setStart(document.body, 0); 
					range.setEnd(document.body, 0); 
					selection.removeAllRanges(); 
					selection.addRange(range);
				}";
		WebBrowser.ExecuteJavaScript(javaScript);
	}

	/// <summary>
	/// Calls back with the tag name of the parent of the selection's start node, or an empty string
	/// when there is no range or no parent.
	/// </summary>
	public void GetPasteContext(HtmlCallback callback)
	{
		string javaScript = "var selection = document.getSelection(); if (selection.rangeCount > 0 && selection.getRangeAt(0).startContainer.parentNode) selection.getRangeAt(0).startContainer.parentNode.tagName; else \"\";";

		EvaluateJavaScript(javaScript, (message) =>
		{
			using var arr = message.Arguments;
			callback(arr.GetString(0));
		});
	}

	/// <summary>
	/// The page script returns a 13-element array in a fixed order and the callback reads it by
	/// index, so both sides must change together. For bold, italic, underline and strikethrough, a
	/// true command state counts only with an even countCommands result and a false state only with
	/// an odd one.
	/// </summary>
	public void GetFontAttributes(FontAttributesCallback callback)
	{
		string javaScript = @"
				var arr = new Array();

				var selection = document.getSelection();
				var focusNode = selection.focusNode;
				var anchorNode = selection.anchorNode;

				var node = focusNode;
				if (node && node.nodeType != Node.ELEMENT_NODE)	// take the parent element if this is text node
					node = node.parentNode;


				var boldCommands = typeof(countCommands) != 'undefined' ? countCommands('bold') : 0;
				var italicCommands = typeof(countCommands) != 'undefined' ? countCommands('italic') : 0;
				var underlineCommands = typeof(countCommands) != 'undefined' ? countCommands('underline') : 0;
				var strikethroughCommands = typeof(countCommands) != 'undefined' ? countCommands('strikethrough') : 0;

				var fontName = document.queryCommandValue('fontName');

				if (typeof(trim) !== 'undefined')
					arr.push(trim(fontName, '""'));
				else
					arr.push(fontName);
				arr.push(document.queryCommandValue('fontsize'));
				arr.push(document.queryCommandState('bold') ? boldCommands % 2 == 0 : boldCommands % 2 == 1);
				arr.push(document.queryCommandState('italic') ? italicCommands % 2 == 0 : italicCommands % 2 == 1);
				arr.push(document.queryCommandState('underline') ? underlineCommands % 2 == 0 : underlineCommands % 2 == 1);
				arr.push(node != null ? window.getComputedStyle(node).getPropertyValue('font-size') : null);
				arr.push(typeof(getAlignment) != 'undefined' ? getAlignment() : '');
				arr.push(typeof(getImage) != 'undefined' ? getImage() != null : false);
				arr.push(document.queryCommandState('strikethrough') ? strikethroughCommands % 2 == 0 : strikethroughCommands % 2 == 1);
				arr.push(document.queryCommandState('subscript'));
				arr.push(document.queryCommandState('superscript'));
				arr.push(typeof(isLtr) != 'undefined' ? isLtr() : '');
				arr.push(typeof(isRtl) != 'undefined' ? isRtl() : '');

				// return
				arr;";

		EvaluateJavaScript(javaScript, message =>
		{
			using var messageArgs = message.Arguments;
			using var args = messageArgs.GetList(0)!;
			// When an image is selected, every style flag is reported as false whatever the
			// command states say.
			var imageSelected = args.GetBool(7);
			string family = args.GetString(0) ?? string.Empty;
			string sizeStr = args.GetString(1) ?? string.Empty;
			bool bold = !imageSelected && args.GetBool(2);
			bool italic = !imageSelected && args.GetBool(3);
			bool underline = !imageSelected && args.GetBool(4);
			string cssFontSize = args.GetString(5) ?? string.Empty;
			GraphicsUnit unit = GraphicsUnit.Point;
			bool strikethrough = !imageSelected && args.GetBool(8);
			bool subscript = !imageSelected && args.GetBool(9);
			bool superscript = !imageSelected && args.GetBool(10);

			float emSize = 0;
			// Parses the computed CSS size: "13.5px" gives 13.5 in Pixel units, "10pt" gives 10 in
			// Point units. Any other unit, or a parse failure, leaves emSize at 0 with the Point
			// unit.
			if (!string.IsNullOrEmpty(cssFontSize))
			{
				if (cssFontSize.EndsWith("px", StringComparison.InvariantCultureIgnoreCase))
				{
					cssFontSize = cssFontSize[..^2].Trim();
					float.TryParse(cssFontSize, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out emSize);
					unit = GraphicsUnit.Pixel;
				}
				else if (cssFontSize.EndsWith("pt", StringComparison.InvariantCultureIgnoreCase))
				{
					cssFontSize = cssFontSize[..^2].Trim();
					float.TryParse(cssFontSize, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out emSize);
					unit = GraphicsUnit.Point;
				}
			}

			// The legacy fontsize command value; if it does not parse, the size becomes 0.
			int.TryParse(sizeStr, out var sizeInt);

			// Strips one pair of single quotes from the family name. "'Segoe UI', sans" becomes
			// "Segoe UI". A lone "'" or "''" is left as is, because closingQuote must be at least 2.
			if (family.Length > 0 && family[0] == '\'')
			{
				int closingQuote = family.IndexOf('\'', 1);
				if (closingQuote > 1)
				{
					family = family.Substring(1, closingQuote - 1);
				}
			}

			// Any other value, including "justifyLeft" or an empty string, maps to Left.
			var alignment = HtmlTextAlignment.Left;
			switch (args.GetString(6))
			{
				case "justifyRight":
					alignment = HtmlTextAlignment.Right;
					break;

				case "justifyCenter":
					alignment = HtmlTextAlignment.Center;
					break;

				case "justifyFull":
					alignment = HtmlTextAlignment.Justify;
					break;
			}

			bool ltr = args.GetBool(11);
			bool rtl = args.GetBool(12);
			// Left-to-right wins when the page reports both directions; neither gives Unspecified.
			var dir = HtmlTextDirection.Unspecified;
			if (ltr)
			{
				dir = HtmlTextDirection.LeftToRight;
			}
			else if (rtl)
			{
				dir = HtmlTextDirection.RightToLeft;
			}

			HtmlFontProperty font = new(family, (HtmlFontSize)sizeInt, bold, italic, underline, strikethrough, subscript, superscript, emSize, unit, alignment, dir);

			callback(font);
		});
	}

	/// <summary>
	/// Evaluates two expressions at once. The first is the foreground command value; the second is
	/// the computed background of the focus node's parent, or of its grandparent when the parent is
	/// fully transparent ("rgba(0, 0, 0, 0)").
	/// </summary>
	public void GetFontColor(FontColorCallback callback)
	{
		EvaluateJavaScript(
			[
				"document.queryCommandValue('ForeColor')",
				@"
					var selection = document.getSelection();
					var node = selection ? selection.focusNode : null; 
					if (node)
						node = node.parentNode;
					var ret = '';
					if (node && node.nodeType == Node.ELEMENT_NODE)
					{
						ret = getComputedStyle(node).getPropertyValue('background-color');
						if (ret == 'rgba(0, 0, 0, 0)' && node.parentNode && node.parentNode.nodeType == Node.ELEMENT_NODE)
							ret = getComputedStyle(node.parentNode).getPropertyValue('background-color');
					}
					ret;"
			],
			message =>
			{
				using var args = message.Arguments;
				Color textClr = GetColorFromString(args.GetString(0));
				// An empty foreground falls back to black; the background color is passed on as is
				// and may stay empty.
				if (textClr.IsEmpty)
				{
					textClr = Color.Black;
				}

				Color backClr = GetColorFromString(args.GetString(1));

				callback(textClr, backClr);
			});
	}

	/// <summary>
	/// Returns, in one call, whether a table is under the selection, the word at the caret and the
	/// caret offset inside that word. Each word script saves the range, moves or extends the
	/// selection by words, reads the text and restores the original range, so the user's selection
	/// ends up unchanged. Example: caret after "hel" in "hello" gives word "hello" and position 3.
	/// </summary>
	public void GetSelectionAttributes(SelectionAttributesCallback callback)
	{
		// while the selection is active, determine if the table is selected
		string js1 = "typeof(getTable) !== 'undefined' ? getTable() != null : false;";

		// while the selection is active, determine the word under the selection
		string js2 = @"	
					var selection = document.getSelection();
					if (selection.rangeCount > 0)
					{
						var originalRange = selection.getRangeAt(0);
					
						selection.modify('move', 'backward', 'word');
						selection.modify('extend', 'forward', 'word');
						
						var word = selection.toString().trim();

						selection.removeAllRanges();
						selection.addRange(originalRange);

						word;
					}";

		// while the selection is active, determine the cursor position inside the word
		string js3 = @"	
					var selection = document.getSelection();
					if (selection.rangeCount > 0)
					{
						var originalRange = selection.getRangeAt(0);
					
						// determine the position inside the current word
						selection.modify('extend', 'backward', 'word');
						var position = 0;
						if (selection.toString())
							position = selection.toString().length;

						selection.removeAllRanges();
						selection.addRange(originalRange);

						position;
					}";


		EvaluateJavaScript([js1, js2, js3], message =>
		{
			using var args = message.Arguments;
			HtmlSelectionProperty selProp = new()
			{
				TableSelected = args.GetBool(0),
				CurrentWord = args.GetString(1) ?? string.Empty,
				PositionInsideWord = args.GetInt(2)
			};
			callback(selProp);
		});
	}

	/// <summary>
	/// Reads whether width and height attributes are present, the rendered size, the natural size,
	/// src and alt, then classifies both sizes against imageSizes.
	/// </summary>
	public void GetImageAttributes(ImageAttributesCallback callback)
	{
		string javaScript = @"
				var image = getImage();
				var arr = new Array();
				if (image)
				{
					arr.push(image && image.hasAttribute('width'));
					arr.push(image && image.hasAttribute('height'));
					arr.push(image ? image.width : -1);
					arr.push(image ? image.height : -1);
					arr.push(image ? image.naturalWidth : -1);
					arr.push(image ? image.naturalHeight : -1);
					arr.push(image ? image.src : '');
					arr.push(image ? image.alt : '');
				}

				// return
				arr;";

		EvaluateJavaScript(javaScript, message =>
		{
			using var messageArgs = message.Arguments;
			using var args = messageArgs.GetList(0)!;
			bool widthAttr = args.GetBool(0);
			bool heightAttr = args.GetBool(1);

			int w = args.GetInt(2);
			int h = args.GetInt(3);
			int natW = args.GetInt(4);
			int natH = args.GetInt(5);

			// Starts as Custom, or as Default when neither width nor height attribute is set; a
			// preset match below replaces either value.
			ImageSize sizeType = ImageSize.Custom;
			if (!widthAttr && !heightAttr)
			{
				sizeType = ImageSize.Default;
			}

			ImageSize naturalSizeType = ImageSize.Custom;
			// A preset matches when one rendered side equals the preset's side and the other does
			// not exceed it. Example: 320x180 against a 320x240 preset matches. The first matching
			// entry wins.
			foreach (var b in imageSizes)
			{
				if (w != b.Value.Width || h > b.Value.Height)
				{
					if (h != b.Value.Height)
					{
						continue;
					}
					if (w > b.Value.Width)
					{
						continue;
					}
				}
				sizeType = b.Key;
				break;
			}

			// The natural type is the first preset that the natural size reaches in at least one
			// side. Example: 200x100 skips a 320x240 box but matches 160x120; if none is reached,
			// it stays Custom.
			foreach (var b in imageSizes)
			{
				if (natW < b.Value.Width)
				{
					if (natH < b.Value.Height)
					{
						continue;
					}
				}
				naturalSizeType = b.Key;
				break;
			}

			HtmlImageProperty imageProp = new(sizeType, new Size(w, h), new Size(natW, natH), naturalSizeType, args.GetString(6), args.GetString(7));
			callback(imageProp);
		});
	}

	/// <summary>
	/// Calls back with the page's list type, or null when getListType is not defined.
	/// </summary>
	public void GetListAttributes(HtmlCallback callback)
	{
		string javaScript = "typeof(getListType) != 'undefined' ? getListType() : null";

		EvaluateJavaScript(javaScript, message =>
		{
			using var args = message.Arguments;
			callback(args.GetString(0));
		});
	}

	/// <summary>
	/// Suspends the modify events. Used when content is being changed, but it should not fire events.
	/// </summary>
	public void SuspendModifyEvents(CefFrame frame)
	{
		// Only the outermost call writes the page flag, into the given frame. Example: suspend,
		// suspend, resume leaves events off until a second resume.
		if (suspendModifyCounter == 0)
		{
			allowModifyEvent = false;
			string javaScript = "allowModify = false; ";
			WebBrowser.ExecuteJavaScript(javaScript, frame);
		}
		suspendModifyCounter++;
	}

	/// <summary>
	/// Resumes the modify events.
	/// </summary>
	public void ResumeModifyEvents(CefFrame frame)
	{
		// Only when the count drops back to zero is the page flag re-enabled, in the frame that is
		// passed in.
		suspendModifyCounter--;
		if (suspendModifyCounter == 0)
		{
			allowModifyEvent = true;
			string javaScript = "allowModify = true; ";
			WebBrowser.ExecuteJavaScript(javaScript, frame);
		}
	}

	/// <summary>
	/// Refreshes the contenteditable attribute of the browser element
	/// </summary>
	private void refreshContentEditable()
	{
		// The base Editable property turns page editing off while ReadOnly is set.
		WebBrowser.Editable = !readOnly;
	}

	private void refreshKeyPressEvents()
	{
		// bool.ToString gives "True"/"False", which is lowercased into valid JavaScript literals.
		string javaScript = $"allowLinksDetect = {autoDetectURL.ToString().ToLower()}; capitalizeFirstLetter = {capitalizeFirstLetter.ToString().ToLower()}; ";
		WebBrowser.ExecuteJavaScript(javaScript);
	}

	#region JS communication event handlers

	/// <summary>
	/// Dispatches page events by the name at argument 0. SelectionChanged is raised on the calling
	/// thread, while tooltip, format-paint and Modified work is posted with BeginInvoke.
	/// </summary>
	private void webBrowser_JsFunctionCallback(CefProcessMessage message, CefFrame frame)
	{
		using var args = message.Arguments;
		string eventName = args.GetString(0);

		switch (eventName)
		{
			case "selectionChange":
				if (SelectionChanged != null)
				{
					SelectionChanged(this, EventArgs.Empty);
				}
				break;

			case "linkMouseEnter":
				// The rectangle is converted before BeginInvoke because args is disposed when this
				// method returns.
				string href = args.GetString(4);
				if (string.IsNullOrEmpty(href) || !showLinkToolTip)
					return;

				Rectangle linkRect;
				using (var rect = args.GetDictionary(3)!)
				{
					linkRect = getRectFromJSRect(rect);
				}

				BeginInvoke(new MethodInvoker(() =>
				{
					// No tooltip is shown while exactly Ctrl is held. The URL is unescaped,
					// offered to LinkUrlNeeded for rewriting, and cut to 128 characters plus an
					// ellipsis, so a 200-character URL shows its first 128.
					if (ModifierKeys != Keys.Control)
					{
						try
						{
							href = Uri.UnescapeDataString(href);
						}
						catch (UriFormatException)
						{
						}

						var urlArgs = new LinkUrlNeededEventArgs(href);
						OnLinkUrlNeeded(urlArgs);
						href = urlArgs.Url;

						if (href.Length > 128)
						{
							href = href.Substring(0, 128) + "…";
						}

						string hint = Resources.htmleditorcontrol_base.CtrlClickToFollowLink;
						if (this.IsRunningOnMac())
						{
							hint = hint.Replace("Ctrl+", "Shift+");
						}

						// Page coordinates are scaled to control pixels; X is kept at 0 or more
						// and Y at most the control height, so the tip stays inside the control.
						toolTipLink.Show($"{href}\r\n{hint}", this, Math.Max(0, ScaleUtils.Scale(this, linkRect.X)), Math.Min(ScaleUtils.Scale(this, linkRect.Bottom), Height));
					}
				}));
				return;

			case "linkMouseLeave":
				BeginInvoke(new MethodInvoker(() =>
				{
					toolTipLink.Hide(this);
				}));
				return;

			case "linkClick":
				// Ctrl+click navigates this browser to the link target through Load; a plain click
				// is left to the page.
				string linkHref = args.GetString(4);
				if (ModifierKeys == Keys.Control && !string.IsNullOrEmpty(linkHref))
				{
					Load(linkHref);
				}
				break;

			case "windowScroll":
				// A scroll moves the link away from the stored position, so the tooltip is hidden.
				BeginInvoke(new MethodInvoker(() =>
				{
					toolTipLink.Hide(this);
				}));
				break;

			case "mouseUp":
				// Completes a format-paint. It reads the font at the new selection and applies
				// each toggle only where it differs from the snapshot, since those commands flip
				// state. Then it sets name, size rounded to one decimal (10.46 becomes 10.5), text
				// color unless empty, and highlight.
				BeginInvoke(new MethodInvoker(() =>
				{
					if (formatPainting && paintFormatInfo != null)
					{
						// The field is copied because cancelPaintFormat clears it right after
						// GetFontAttributes is started, before its callback can run.
						var info = paintFormatInfo;
						GetFontAttributes(prop =>
						{
							if (prop.Bold != info.FontStyle.Bold)
								FormatBold();
							if (prop.Italic != info.FontStyle.Italic)
								FormatItalic();
							if (prop.Underline != info.FontStyle.Underline)
								FormatUnderline();
							if (prop.Strikeout != info.FontStyle.Strikeout)
								FormatStrikeout();
							if (prop.Subscript != info.FontStyle.Subscript)
								FormatSubscript();
							if (prop.Superscript != info.FontStyle.Superscript)
								FormatSuperscript();
							SetFont(info.FontStyle.Name);
							SetFontSize((float)Math.Round(info.FontStyle.RealSize * 10) / 10, info.FontStyle.RealSizeUnit);
							if (!info.TextColor.IsEmpty)
								SetFontColor(info.TextColor);
							SetHighlightColor(info.BackColor);
						});
					}

					cancelPaintFormat();
				}));
				break;

			case "textModified":
				BeginInvoke(new MethodInvoker(() =>
				{
					Modified?.Invoke(this, EventArgs.Empty);
				}));
				break;
		}
	}

	/// <summary>
	/// Every frame load suspends modify events, and the not-loaded branch of OnDocumentChange
	/// resumes them. Only a main-frame load marks the editor as not loaded again.
	/// </summary>
	private void WebBrowser_LoadStarted(object sender, LoadStartEventArgs e)
	{
		if (e.Frame.IsMain)
		{
			loaded = false;
		}
		SuspendModifyEvents(e.Frame);
	}

	/// <summary>
	/// Has three paths. MessageProcessingFinished re-attaches link callbacks. Once loaded,
	/// DOMContentLoaded reapplies the editable state, key flags and page events, and returns after
	/// one base call. Otherwise it performs the first-time setup below and falls through to the
	/// base call at the end.
	/// </summary>
	protected override void OnDocumentChange(DocumentChangeEventArgs e)
	{
		if (e.ChangeType != DocumentChangeType.MessageProcessingFinished)
		{
			if (loaded)
			{
				base.OnDocumentChange(e);
				if (e.ChangeType == DocumentChangeType.DOMContentLoaded)
				{
					refreshContentEditable();
					refreshKeyPressEvents();
					WebBrowser.ExecuteJavaScript("assignEvents()");
				}
				return;
			}
			else
			{
				assignJSCallbacks();

				using (var tableStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_table.js"))
				using (var tableReader = new StreamReader(tableStream))
				using (var mainStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_main.js"))
				using (var mainReader = new StreamReader(mainStream))
				using (var imageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_image.js"))
				using (var imageReader = new StreamReader(imageStream))
				{
					string fontUnit = CommonUIUtils.UIFontUnit == GraphicsUnit.Pixel ? "px" : "pt";
					// Concatenates the table, main and image scripts from embedded resources, then
					// sets the globals they use. allowModify is seeded from allowModifyEvent
					// because a freshly loaded page lost the value set earlier by
					// SuspendModifyEvents.
					string script = tableReader.ReadToEnd() + " " +
						mainReader.ReadToEnd() + " " +
						imageReader.ReadToEnd() + " " + @"
								transparentSelectionStyleName = '" + TransparentSelectionStyleName + @"'; 
								allowModify = " + allowModifyEvent.ToString().ToLower() + @";	
								dragDropSelectionId = '" + dragDropSelectionId + @"';
								tableDesignStyleName = '" + TableDesignStyleName + @"';
								RESIZE_BAR_CLASS = '" + tableResizeBarsClassName + @"';
								regex = /" + MailClient.HtmlConversion.HtmlConversion.LinkOnlyRegularExpression.Replace("/", "\\/") + @"/i;
								fontUnits = '" + fontUnit + @"';";
					ExecuteJavaScript(script, "editor");
				}

				InsertStyle(tableStyle, TableDesignStyleName);

				refreshContentEditable();
				refreshKeyPressEvents();

				if (!loaded)
				{
					// Caret placement and the replay of buffered keys happen before
					// ResumeModifyEvents, so this setup text does not raise Modified.
					SetCaretOnStart();
					loaded = true;

					if (beforeLoadTextBuilder != null)
					{
						SetSelectedText(beforeLoadTextBuilder.ToString());
						beforeLoadTextBuilder = null;
					}
				}

				ResumeModifyEvents(e.Frame);

				// set directionality
				short keyboardLayout = CommonUIUtils.GetCurrentInputLanguage();
				try
				{
					var ci = System.Globalization.CultureInfo.GetCultureInfo(keyboardLayout);
					if (ci.TextInfo.IsRightToLeft)
					{
						FormatRtL();
					}
				}
				catch (System.Globalization.CultureNotFoundException)
				{
				}
			}
		}
		else
		{
			ExecuteJavaScriptWithTest("setLinksCallbacks()");
		}
		base.OnDocumentChange(e);
	}
	#endregion

	/// <summary>
	/// While editable, every key counts as input, so Tab and arrow keys reach the editor instead of
	/// moving dialog focus.
	/// </summary>
	protected override bool IsInputKey(Keys keyData)
	{
		if (ReadOnly)
		{
			return base.IsInputKey(keyData);
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Routes the Windows clipboard messages to this control's methods. Paste falls back to base
	/// only if PasteInternal returns false. Select-all still lets base process the message after
	/// SelectAll.
	/// </summary>
	protected override void WndProc(ref Message m)
	{
		const int WM_CUT = 0x0300;
		const int WM_COPY = 0x0301;
		const int WM_PASTE = 0x0302;
		const int WM_SELECTALL = 0x0404;

		switch (m.Msg)
		{
			case WM_CUT:
				Cut();
				return;

			case WM_COPY:
				Copy();
				return;

			case WM_PASTE:
				if (PasteInternal())
				{
					return;
				}
				break;

			case WM_SELECTALL:
				SelectAll();
				break;
		}

		base.WndProc(ref m);
	}

	/// <summary>
	/// Copy is checked before the ReadOnly test, so copying still works in read-only mode; every
	/// other key is then left to base.
	/// </summary>
	protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
	{
		// intercept clipboard operations
		KeyEventArgs keyArgs = new(keyData);

		if (keyArgs.KeyData.IsCopy())
		{
			if (!ShortcutsEnabled && keyArgs.KeyCode == Keys.C)
			{
				// send Ctrl+C to the browser
				base.ProcessCmdKey(ref msg, keyData);
				return true;
			}

			Copy();
			return true;
		}

		if (ReadOnly)
		{
			return base.ProcessCmdKey(ref msg, keyData);
		}

		if (keyArgs.Modifiers == (Keys.Shift | Keys.Control) && keyArgs.KeyCode == Keys.V)
		{
			// GetKeyState is negative while a key is down. The branch is skipped only when right
			// Shift is down and right Ctrl is not; that combination is not handled here and later
			// goes to base.
			if (WinApi.Win32.GetKeyState((int)Keys.RShiftKey) >= 0 || WinApi.Win32.GetKeyState((int)Keys.RControlKey) < 0)
			{
				// paste without formatting
				if (!ShortcutsEnabled)
				{
					// send Ctrl+Shift+V to the browser
					base.ProcessCmdKey(ref msg, keyData);
					return true;
				}

				PastePlain();
				return true;
			}
		}
		else if (keyArgs.KeyData.IsPaste())
		{
			// send paste operation to the main frame
			if (!ShortcutsEnabled && keyArgs.KeyCode == Keys.V)
			{
				// send Ctrl+V to the browser
				base.ProcessCmdKey(ref msg, keyData);
				return true;
			}

			return PasteInternal();
		}
		else if (keyArgs.Modifiers == Keys.Control && keyArgs.KeyCode == Keys.F)
		{
			if (!ShortcutsEnabled)
			{
				// send Ctrl+F to the browser
				base.ProcessCmdKey(ref msg, keyData);
				return true;
			}

			ShowFindReplaceDialog(false);
			return true;
		}
		else if (keyArgs.KeyData.IsCut())
		{
			if (!ShortcutsEnabled)
			{
				// send Ctrl+X to the browser
				base.ProcessCmdKey(ref msg, keyData);
				return true;
			}

			Cut();
			return true;
		}
		else if (keyArgs.KeyData.IsUndo())
		{
			if (!ShortcutsEnabled)
			{
				// send Ctrl+Z to the browser
				base.ProcessCmdKey(ref msg, keyData);
				return true;
			}

			Undo();
			return true;
		}
		else if (keyArgs.KeyData.IsRedo())
		{
			if (!ShortcutsEnabled)
			{
				// send Ctrl+Y to the browser
				base.ProcessCmdKey(ref msg, keyData);
				return true;
			}

			Redo();
			return true;
		}

		// Italic - use this even when default browser shortcuts are turned off
		if (keyArgs.Modifiers == Keys.Control && keyArgs.KeyCode == Keys.I)
		{
			if (ShortcutsFormattingEnabled)
			{
				FormatItalic();
			}
			return true;
		}

		// Underline - use this even when default browser shortcuts are turned off
		if (keyArgs.Modifiers == Keys.Control && keyArgs.KeyCode == Keys.U)
		{
			if (ShortcutsFormattingEnabled)
			{
				FormatUnderline();
			}
			
			return true;
		}

		// Bold - use this even when default browser shortcuts are turned off
		if (keyArgs.Modifiers == Keys.Control && keyArgs.KeyCode == Keys.B)
		{
			if (ShortcutsFormattingEnabled)
			{
				FormatBold();
			}
			return true;
		}

		// Shift+Tab
		if (keyArgs.Modifiers == Keys.Shift && keyArgs.KeyCode == Keys.Tab)
		{
			// In a list, Shift+Tab outdents. Otherwise, with a collapsed caret at offset 4 or
			// more, it deletes the four preceding characters if they are all whitespace, such as
			// the four non-breaking spaces that Tab inserts.
			string javaScript = @"
									var ret = false;
									if (document.queryCommandState('InsertOrderedList') || document.queryCommandState('InsertUnorderedList')) 
									{ 
										document.execCommand('outdent', false, null);
										ret = true;
									}
									else
									{
										var selection = document.getSelection();
										
										if (selection.toString().length == 0 && selection.rangeCount > 0)
										{
											var rng = selection.getRangeAt(0);
											if (rng.startOffset >=4)
											{
												rng.setStart(rng.startContainer, rng.startOffset - 4);
												if (rng.toString().trim() == '')
												{
													rng.deleteContents();
													ret = true;
												}
											}
										}
									}

									ret; ";

			EvaluateJavaScript(javaScript, message =>
			{
				using var args = message.Arguments;
				bool handled = args.GetBool(0);
				// The result is replayed as a synthetic KeyDown so a host can move focus when
				// nothing was outdented or deleted.
				BeginInvoke(new MethodInvoker(() =>
				{
					// handled == true means tab is processed internally, so don't do anything else
					// handled == false means we want the application to handle the tab, because it is used to change focus
					// so create a faked tab keydown event that will change focus
					var evt = new KeyEventArgs(Keys.Shift | Keys.Tab) { Handled = handled };
					OnKeyDown(evt);
				}));
			});
			return true;
		}

		// plain Tab
		if (keyArgs.KeyCode == Keys.Tab)
		{
			// Tab with any modifier other than Shift alone indents a list item, or inserts four
			// non-breaking spaces outside lists.
			string javaScript = @"if (document.queryCommandState('InsertOrderedList') || document.queryCommandState('InsertUnorderedList')) 
									{ document.execCommand('indent', false, null); }
									else
									{ document.execCommand('InsertHTML', false, '&nbsp;&nbsp;&nbsp;&nbsp;'); }";

			ExecuteJavaScript(javaScript);
			return true;
		}

		// Ctrl with Space, with or without other modifiers, removes formatting.
		if (keyArgs.KeyCode == Keys.Space && keyArgs.Control)
		{
			FormatRemove();
			return true;
		}

		if (ShortcutsEnabled && ShortcutsFormattingEnabled)
		{
			// Ctrl + K
			if (keyArgs.Modifiers == Keys.Control && keyArgs.KeyCode == Keys.K)
			{
				InsertLink();
				return true;
			}

			// Ctrl + Shift + I
			if (keyArgs.KeyData.HasCommandModifier() && keyArgs.Shift && keyArgs.KeyCode == Keys.I)
			{
				InsertImage();
				return true;
			}

			// Ctrl + M
			if (keyArgs.Modifiers == Keys.Control && keyArgs.KeyCode == Keys.M)
			{
				InsertImageAsLink();
				return true;
			}
		}

		// Ctrl + Shift pressed
		if (keyArgs.KeyData.HasCommandModifier() && (WinApi.Win32.GetKeyState((int)Keys.RShiftKey) & 0x8000) == 0x8000)
		{
			if (countPressedKeysWithoutCtrlShift() == 0)
			{
				formatRtl = true;
				return true;
			}
		}
		else if (keyArgs.KeyData.HasCommandModifier() && (WinApi.Win32.GetKeyState((int)Keys.LShiftKey) & 0x8000) == 0x8000)
		{
			if (countPressedKeysWithoutCtrlShift() == 0)
			{
				formatLtr = true;
				return true;
			}
		}

		return base.ProcessCmdKey(ref msg, keyData);
	}

	protected override void OnKeyUp(KeyEventArgs e)
	{
		// Ctrl or Shift key released
		if (e.KeyData == (Keys.Control | Keys.ShiftKey) || e.KeyData == (Keys.Shift | Keys.ControlKey))
		{
			if (formatLtr || formatRtl)
			{
				// Only actually handle text direction change if this is an RTL-specific keyboard layout
				short keyboardLayout = CommonUIUtils.GetCurrentInputLanguage();
				try
				{
					var ci = System.Globalization.CultureInfo.GetCultureInfo(keyboardLayout);
					var ranges = new List<TextRange>(RtlTextUtils.GetRtlRanges(ci.NativeName));
					if (ranges.Count > 0)
					{
						// Change text alignment only if this is an Arabic/Hebrew keyboard layout and nothing else is pressed
						if (formatRtl)
						{
							FormatRtL();
							e.Handled = true;
						}
						else if (formatLtr)
						{
							FormatLtR();
							e.Handled = true;
						}
					}
				}
				catch (System.Globalization.CultureNotFoundException)
				{
				}
			}
		}

		// Every key release clears both flags, so pressing any other key in between cancels a
		// pending direction change.
		formatRtl = formatLtr = false;

		base.OnKeyUp(e);
	}

	protected override void OnKeyPress(KeyPressEventArgs e)
	{
		base.OnKeyPress(e);

		// Characters typed before load are appended here and replayed by OnDocumentChange.
		if (!loaded)
		{
			// The browser can send key press events before it finishes loading,
			// so cache the pressed keys and add them to the initial text after loading
			if (beforeLoadTextBuilder == null)
			{
				beforeLoadTextBuilder = new StringBuilder();
			}

			beforeLoadTextBuilder.Append(e.KeyChar);
		}
	}

	#region Edit operations

	public void Cut()
	{
		if (Browser == null)
		{
			return;
		}

		var frame = Browser.GetFocusedFrame();
		// The selection is deleted only after the clipboard copy succeeds; if the clipboard throws
		// ExternalException, the content stays in place.
		this.GetSelectedHtmlAndText((selectedHtml, selectedText) =>
			{
				if (!string.IsNullOrEmpty(selectedHtml))
				{
					// cut the HTML code to the clipboard here
					try
					{
						ClipboardHelper.CopyToClipboard(selectedHtml, selectedText);
						SetSelectedText(string.Empty);
					}
					catch (ExternalException)
					{
						// do nothing in this case
					}
				}
			});
	}

	/// <summary>
	/// Returns true to mark the paste as handled; WndProc and ProcessCmdKey both depend on that
	/// value.
	/// </summary>
	protected virtual bool PasteInternal()
	{
		if (!ShortcutsFormattingEnabled)
		{
			PastePlain();
		}
		else
		{
			Paste();
		}

		return true;
	}

	public void Paste()
	{
		// Cancel inserts nothing, and ReplaceHtml inserts host-supplied HTML after BeforePaste.
		// Any other mode reads the clipboard only when a BeforePaste handler exists; otherwise the
		// browser's native paste runs and setLinksCallbacks is skipped.
		var data = new PasteNeededEventArgs();
		PasteNeeded?.Invoke(this, data);

		switch (data.Mode)
		{
			case PasteMode.Cancel:
				break;

			case PasteMode.ReplaceHtml:
				// data.PasteHtml already contains the correct content
				BeforePaste?.Invoke(this, data);
				SetSelectedHtml(data.PasteHtml);
				break;

			default:
				if (BeforePaste == null)
				{
					if (Browser != null)
					{
						Browser.GetMainFrame().Paste();
					}
					return;
				}

				try
				{
					PasteEventArgs args = default;
					// SystemNoFormat skips HTML even when present. The handler receives the whole
					// "Html Format" text read from the stream, or escaped plain text otherwise.
					if (data.Mode != PasteMode.SystemNoFormat && Clipboard.GetDataObject().GetDataPresent(DataFormats.Html))
					{
						MemoryStream hdata = Clipboard.GetData("Html Format") as MemoryStream;
						if (hdata != null)
						{
							using (var sr = new StreamReader(hdata))
							{
								var html = sr.ReadToEnd();

								args = new PasteEventArgs
								{
									PasteHtml = html,
								};
							}
						}
					}
					else if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
					{
						args = new PasteEventArgs
						{
							PasteHtml = HtmlEscapePlain(Clipboard.GetText()),
						};
					}

					if (args != null)
					{
						BeforePaste(this, args);
						SetSelectedHtml(args.PasteHtml);
						ExecuteJavaScriptWithTest("setLinksCallbacks()");
						return;
					}
				}
				catch (ExternalException)
				{
					// do nothing in this case
				}

				// Reached when the clipboard has neither format or throws; the browser's native
				// paste is used instead.
				if (Browser != null)
				{
					Browser.GetMainFrame().Paste();
				}

				break;
		}

		ExecuteJavaScriptWithTest("setLinksCallbacks()");
	}

	public void PastePlain()
	{
		try
		{
			if (Clipboard.ContainsText())
			{
				string text = Clipboard.GetText();

				if (BeforePaste != null)
				{
					// The escaped text in a span acts as a marker. If BeforePaste leaves PasteHtml
					// equal to it, the raw text is inserted; any change inserts the handler's
					// HTML.
					var html = $"<span>{HtmlEscapePlain(text)}</span>";

					PasteEventArgs args = new PasteEventArgs
					{
						PasteHtml = html,
					};
					BeforePaste(this, args);
					if (args.PasteHtml == html)
					{
						SetSelectedText(text);
					}
					else
					{
						SetSelectedHtml(args.PasteHtml);
					}
				}
				else
				{
					SetSelectedText(text);
				}
			}
		}
		catch (ExternalException)
		{
			// A clipboard failure is reported to the user instead of being ignored as in Cut and
			// Paste.
			MessageBox.Show(Resources.htmleditorcontrol_base.PasteOperationFailed, Resources.htmleditorcontrol_base.PasteFailed,
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	public void Undo()
	{
		if (Browser != null)
		{
			Browser.GetMainFrame().Undo();
		}
	}

	public void Redo()
	{
		if (Browser != null)
		{
			Browser.GetMainFrame().Redo();
		}
	}

	public void SelectAll()
	{
		Browser.GetMainFrame().SelectAll();
	}

	public void InsertLine()
	{
		// Inserts a horizontal rule at the caret.
		execCommand("InsertHorizontalRule");
	}
	#endregion

	#region Format operations

	public void InsertSymbol()
	{
		// Opens the picker with the font at the caret; a name that FontFamily rejects falls back
		// to the control's own font. Creation is posted to the current SynchronizationContext, and
		// if there is none, nothing opens.
		GetFontAttributes(prop =>
		{
			BeginInvoke(new MethodInvoker(() =>
			{
				FontFamily? family = null;
				try
				{
					family = new FontFamily(prop.Name);
				}
				catch (ArgumentException)
				{
					// do nothing - font name is invalid
					family = this.Font.FontFamily;
				}

				SynchronizationContext.Current?.Post(e =>
				{
					if (insertSymbolForm == null)
					{
						insertSymbolForm = new FormInsertSymbol(family);
						insertSymbolForm.SymbolSelected += FormInsertSymbol_SymbolSelected;
						insertSymbolForm.FormClosed += InsertSymbolForm_FormClosed;
						insertSymbolForm.Show(this);
					}
					else
					{
						CommonUIUtils.Restore(insertSymbolForm);
					}
				}, null);
			}));
		});
	}

	public void ShowFindReplaceDialog(bool replace)
	{
		// The modal dialog is seeded with the selected text and drives the four find and replace
		// methods through delegates.
		GetSelectedText(text =>
		{
			BeginInvoke(new MethodInvoker(() =>
			{
				using var dialog = new FormFindAndReplace(text, FindReplaceReset, FindNext, FindReplaceOne, FindReplaceAll, replace);
				dialog.ShowDialog(this);
			}));
		});
	}

	public void FindReplaceReset()
	{
		SetCaretOnStart();
	}

	public void FindNext(string findText, bool matchCase)
	{
		// window.find searches from the current selection. On a miss, the caret is reset to the
		// start so the next search begins from the top.
		string javaScript = "window.find('" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(findText, false) + "', " + matchCase.ToString().ToLower() + "); ";

		EvaluateJavaScript(javaScript, message =>
		{
			using var args = message.Arguments;
			bool val = args.GetBool(0);
			if (!val)
			{
				BeginInvoke(new MethodInvoker(() =>
				{
					MessageBox.Show(Resources.htmleditorcontrol_base.NoMoreOccurrencesFound, Resources.htmleditorcontrol_base.FindAndReplace3);
					FindReplaceReset();
				}));
			}
		});
	}

	public void FindReplaceOne(string findText, string replaceText, bool matchCase)
	{
		// If the selection already equals the search text (exact comparison), it is replaced
		// directly; otherwise the next match is found and replaced. A false result means nothing
		// was left to replace.
		string javaScript = "var sel = document.getSelection().toString(); var findText = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(findText, false) + "'; var success = false;" +
			"if (sel == findText)\tsuccess = true;" +
			"else\tsuccess = window.find(findText, " + matchCase.ToString().ToLower() + "); " +
			"if (success)\tdocument.execCommand('InsertText', false, '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(replaceText, false) + "'); success;";

		EvaluateJavaScript(javaScript, message =>
		{
			using var args = message.Arguments;
			bool success = args.GetBool(0);
			if (!success)
			{
				BeginInvoke(new MethodInvoker(() =>
				{
					MessageBox.Show(Resources.htmleditorcontrol_base.AllOccurrencesHaveBeen, Resources.htmleditorcontrol_base.FindAndReplace);
					FindReplaceReset();
				}));
			}
		});
	}

	public void FindReplaceAll(string findText, string replaceText, bool matchCase)
	{
		// Repeats find and InsertText until no match remains, counting the replacements, then
		// reports the count and resets the caret.
		string javaScript = "var count = 0;" +
			"var replace = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncode(replaceText) + "';" +
			"while(window.find('" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncode(findText) + "', " + matchCase.ToString().ToLower() + ")) {" +
			"\tcount++;" +
			"\tdocument.execCommand('InsertText', false, replace); }" +
			"count;";

		EvaluateJavaScript(javaScript, message =>
		{
			using var args = message.Arguments;
			int found = args.GetInt(0);
			BeginInvoke(new MethodInvoker(() =>
			{
				MessageBox.Show(string.Format(Resources.htmleditorcontrol_base.OccurrencesReplaced, found), Resources.htmleditorcontrol_base.FindAndReplace2);
				FindReplaceReset();
			}));
		});
	}

	/// <summary>
	/// The dialog's HTML property is inserted as plain text here and as markup in
	/// ShowInsertHtmlDialog.
	/// </summary>
	public void ShowInsertTextDialog()
	{
		using var dlg = new FormEditHtml();
		dlg.HTML = "";
		dlg.ReadOnly = false;
		dlg.SetCaption(Resources.htmleditorcontrol_base.EnterText);
		if (dlg.ShowDialog(this) == DialogResult.OK)
		{
			SetSelectedText(dlg.HTML);
		}
	}

	public void ShowInsertHtmlDialog()
	{
		using var dlg = new FormEditHtml();
		dlg.HTML = "";
		dlg.ReadOnly = false;
		dlg.SetCaption(Resources.htmleditorcontrol_base.EnterHtml);
		if (dlg.ShowDialog(this) == DialogResult.OK)
		{
			SetSelectedHtml(dlg.HTML);
		}
	}

	/// <summary>
	/// An empty selection edits the whole document; otherwise only the selected HTML is edited.
	/// </summary>
	public void EditHtml()
	{
		GetSelectedText(text =>
		{
			if (string.IsNullOrEmpty(text))
			{
				HtmlContentsEdit();
			}
			else
			{
				HtmlSelectedContentsEdit();
			}
		});
	}

	public void HtmlContentsEdit()
	{
		GetCleanedInnerHtml(html =>
		{
			BeginInvoke(new MethodInvoker(() =>
			{
				using var dlg = new FormEditHtml();
				// The HTML is reformatted for display; on OK the edited text replaces the entire
				// body content.
				dlg.HTML = MailClient.HtmlOperations.HtmlUtils.FormatHtml(html);
				dlg.ReadOnly = false;
				dlg.SetCaption(Resources.htmleditorcontrol_base.EditHtml);
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					SetInnerHtml(dlg.HTML);
				}
			}));
		});
	}

	public void HtmlSelectedContentsEdit()
	{
		GetCleanedSelectedHtml(html =>
		{
			BeginInvoke(new MethodInvoker(() =>
			{
				using var dlg = new FormEditHtml();
				dlg.HTML = MailClient.HtmlOperations.HtmlUtils.FormatHtml(html);
				dlg.ReadOnly = false;
				dlg.SetCaption(Resources.htmleditorcontrol_base.EditHtml);
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					SetSelectedHtml(dlg.HTML);
				}
			}));
		});
	}

	public void InsertDateTime()
	{
		DateTime date = DateTime.Now;
		SetSelectedText(DateTimeUtils.ToLongDateString(date) + " " + DateTimeUtils.ToLongTimeString(date));
	}

	#region Tables
	public void InsertOrEditTable()
	{
		// while the selection is active, determine if the table is selected
		string javaScript = "typeof(getTable) !== 'undefined' ? getTable() != null : false;";

		EvaluateJavaScript(javaScript, message =>
		{
			using var args = message.Arguments;
			if (args.GetBool(0))
			{
				TableEdit();
			}
			else
			{
				InsertTablePrompt();
			}
		});
	}

	private void TableEdit()
	{
		// Reads 11 table values by index into a dialog model; the column count comes from the
		// first row only.
		string javaScript = @"
				var table = getTable();
				var arr = new Array();
				if (table)
				{
					arr.push(table.caption != null ? table.caption.innerText : '');
					arr.push(table.caption != null ? table.caption.align : '');
					arr.push(table.align);
					arr.push(table.border);
					arr.push(table.rows[0].cells.length);
					arr.push(table.rows.length);
					arr.push(table.cellPadding);
					arr.push(table.cellSpacing);
					arr.push(table.width ? table.width : window.getComputedStyle(table).width);
					arr.push(table.title);
					arr.push(table.summary);
				}

				// return
				arr;";

		EvaluateJavaScript(javaScript, message =>
		{
			var prop = new HtmlTableProperty(true);

			using (var messageArgs = message.Arguments)
			using (var args = messageArgs.GetList(0)!)
			{
				// caption text
				prop.CaptionText = args.GetString(0) ?? string.Empty;

				// caption alignment
				switch ((args.GetString(1) ?? string.Empty).ToLower())
				{
					case "left":
						prop.CaptionAlignment = HorizontalAlignOption.Left;
						break;

					case "right":
						prop.CaptionAlignment = HorizontalAlignOption.Right;
						break;

					case "center":
						prop.CaptionAlignment = HorizontalAlignOption.Center;
						break;

					case "top":
						prop.CaptionLocation = VerticalAlignOption.Top;
						break;

					case "bottom":
						prop.CaptionLocation = VerticalAlignOption.Bottom;
						break;
				}

				// table alignment
				switch ((args.GetString(2) ?? string.Empty).ToLower())
				{
					case "left":
						prop.TableAlignment = HorizontalAlignOption.Left;
						break;

					case "right":
						prop.TableAlignment = HorizontalAlignOption.Right;
						break;

					case "center":
						prop.TableAlignment = HorizontalAlignOption.Center;
						break;
				}

				// table border
				if (byte.TryParse(args.GetString(3) ?? string.Empty, out byte borderSize))
				{
					prop.BorderSize = borderSize;
				}

				// table columns
				prop.TableColumns = (byte)args.GetInt(4);

				// table rows
				prop.TableRows = (byte)args.GetInt(5);

				// cell padding
				if (byte.TryParse(args.GetString(6) ?? string.Empty, out byte cellPadding))
				{
					prop.CellPadding = cellPadding;
				}

				// cell spacing
				if (byte.TryParse(args.GetString(7) ?? string.Empty, out byte cellSpacing))
				{
					prop.CellSpacing = cellSpacing;
				}

				// table width
				string widthString = args.GetString(8);
				// "50%" gives 50 percent. "640px", or a computed width such as "640px", gives 640
				// pixels. A fractional computed width fails the parse and keeps the default width
				// in pixels. An empty value gives 0 pixels.
				if (!string.IsNullOrEmpty(widthString))
				{
					if (widthString.TrimEnd().EndsWith("%"))
					{
						if (ushort.TryParse(widthString.Remove(widthString.LastIndexOf("%"), 1), out ushort val))
						{
							prop.TableWidth = val;
						}
						prop.TableWidthMeasurement = MeasurementOption.Percent;
					}
					else
					{
						if (ushort.TryParse(widthString.Replace("px", "").Trim(), out ushort val))
						{
							prop.TableWidth = val;
						}
						prop.TableWidthMeasurement = MeasurementOption.Pixel;
					}
				}
				else
				{
					prop.TableWidth = 0;
					prop.TableWidthMeasurement = MeasurementOption.Pixel;
				}

				// other properties
				prop.Title = args.GetString(9) ?? string.Empty;
				prop.Summary = args.GetString(10) ?? string.Empty;
			}

			BeginInvoke(new MethodInvoker(() =>
			{
				using var dlg = new FormTableProperties();
				dlg.TableProperties = prop;

				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					// table width
					string widthString = string.Empty;
					// A width is written only when positive, and the inline style width is cleared
					// so the attribute takes effect.
					if (dlg.TableProperties.TableWidth > 0)
					{
						string widthEnd = dlg.TableProperties.TableWidthMeasurement == MeasurementOption.Percent ? "%" : string.Empty;
						widthString = string.Format("table.width = \"{0}{1}\"; table.style.width = ''; ", dlg.TableProperties.TableWidth, widthEnd);
					}

					// caption properties
					string captionString = string.Empty;
					// The caption is reused or created when there is text or a location, and
					// deleted when there is neither.
					if (!string.IsNullOrEmpty(dlg.TableProperties.CaptionText) ||
						dlg.TableProperties.CaptionLocation != VerticalAlignOption.NotSpecified)
					{
						captionString = "var caption = (table.caption != null) ? table.caption : table.createCaption(); " +
							"caption.innerText = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(dlg.TableProperties.CaptionText, false) + "'; ";

						if (dlg.TableProperties.CaptionLocation != VerticalAlignOption.NotSpecified)
						{
							captionString += "caption.align = \"" + dlg.TableProperties.CaptionLocation.ToString() + "\"; ";
						}
					}
					else
					{
						captionString = "if (table.caption != null) table.deleteCaption();";
					}

					// Adds rows filled with empty cells, deletes rows from the end, then pads or
					// trims each row's cells. Example: a 3x2 table set to 2 rows and 4 columns
					// loses row 2, and each row gains cells 2 and 3. The resize handles are
					// refreshed afterwards.
					string js = "var table = getTable(); " +
						"table.border = " + dlg.TableProperties.BorderSize.ToString() +
						"; var newRows = " + dlg.TableProperties.TableRows.ToString() +
						"; var newColumns = " + dlg.TableProperties.TableColumns.ToString() +
						@"; 
							for (var i = table.rows.length; i < newRows; i++)	// add new rows
							{
								var row = table.insertRow(i); 
								for (var j = 0; j < newColumns; j++) 
								{
									var cell = row.insertCell(j); 
									cell.innerHTML = '<br/>';
								}
							} 
							for (var i = table.rows.length - 1; i >= newRows; i--) 	// delete rows if there are more of them
							{
								table.deleteRow(i);
							}
							for (var i = 0; i < table.rows.length; i++) 
							{
								for (var j = table.rows[i].cells.length; j < newColumns; j++)	// add new columns
								{	
									var cell = table.rows[i].insertCell(j);
									cell.innerHTML = '<br/>';
								}
								for (var j = table.rows[i].cells.length - 1; j >= newColumns; j--) 
								{
									table.rows[i].deleteCell(j); 
								}
							}" +
						"table.align = \"" + dlg.TableProperties.TableAlignment.ToString().ToLower() + "\"" +
						";table.cellPadding = " + dlg.TableProperties.CellPadding.ToString() +
						"; table.cellSpacing = " + dlg.TableProperties.CellSpacing.ToString() +
						"; table.title = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(dlg.TableProperties.Title, false) + "'" +
						"; table.summary = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(dlg.TableProperties.Summary, false) + "'; " +
						widthString + captionString +
						"updateResizeRect(table);";
					ExecuteJavaScript(js);
				}
			}));
		});
	}

	public void InsertTable(int rowCount, int columnCount)
	{
		// Counts are cast to byte, so values above 255 wrap.
		HtmlTableProperty newTableProp = new HtmlTableProperty(true);
		newTableProp.TableRows = (byte)rowCount;
		newTableProp.TableColumns = (byte)columnCount;
		InsertTable(newTableProp);
	}
	#endregion

	private void InsertTable(HtmlTableProperty tableProp)
	{
		// table width
		string widthString = string.Empty;
		if (tableProp.TableWidth > 0)
		{
			widthString = "table.width = \"" + (tableProp.TableWidthMeasurement == MeasurementOption.Pixel ? string.Format("{0}", tableProp.TableWidth) : string.Format("{0}%", tableProp.TableWidth)) + "\"; ";
		}

		// caption properties
		string captionString = string.Empty;
		if (!string.IsNullOrEmpty(tableProp.CaptionText) ||
			tableProp.CaptionLocation != VerticalAlignOption.NotSpecified)
		{
			captionString = "var caption = table.createCaption(); caption.innerText = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.CaptionText, false) + "'; ";

			if (tableProp.CaptionLocation != VerticalAlignOption.NotSpecified)
			{
				captionString += "caption.align = \"" + tableProp.CaptionLocation.ToString() + "\"; ";
			}
		}

		// Builds a detached table with empty cells and an empty tfoot, then inserts its outerHTML
		// at the caret through InsertHTML.
		string js = "var table = document.createElement('table');" +
			"table.border = " + tableProp.BorderSize.ToString() +
			"; for (var i = 0; i < " + tableProp.TableRows.ToString() + "; i++){ var row = table.insertRow(i); " +
			"  for (var j = 0; j < " + tableProp.TableColumns.ToString() + "; j++)" +
			"  {" +
			"     var cell = row.insertCell(j); " +
			"     cell.innerHTML = '<br/>'" +
			"   }} table.align = \"" + tableProp.TableAlignment.ToString().ToLower() + "\"" +
			";table.cellPadding = " + tableProp.CellPadding.ToString() +
			"; table.cellSpacing = " + tableProp.CellSpacing.ToString() +
			"; table.title = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.Title, false) + "'" +
			"; table.summary = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.Summary, false) + "'; " +
			widthString + captionString + "table.createTFoot();" +
			"document.execCommand('InsertHTML', false, table.outerHTML);";

		ExecuteJavaScript(js);
	}

	public void InsertTablePrompt()
	{
		BeginInvoke(new MethodInvoker(() =>
		{
			using FormTableProperties dlg = new FormTableProperties();
			dlg.TableProperties = new HtmlTableProperty(true);

			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				// A table is inserted only when both rows and columns are greater than zero.
				if (dlg.TableProperties.TableRows > 0 && dlg.TableProperties.TableColumns > 0)
				{
					InsertTable(dlg.TableProperties);
				}
			}
		}));
	}

	public void InsertTableRow()
	{
		ExecuteJavaScriptWithTest("insertTableRow(); updateResizeRect(getTable()); ");
	}

	public void DeleteTableRow()
	{
		ExecuteJavaScriptWithTest("deleteTableRow(); updateResizeRect(getTable()); ");
	}

	public void InsertTableColumn()
	{
		ExecuteJavaScriptWithTest("insertTableColumn(); updateResizeRect(getTable()); ");
	}

	public void DeleteTableColumn()
	{
		ExecuteJavaScriptWithTest("deleteTableColumn(); updateResizeRect(getTable()); ");
	}

	public void InsertImage()
	{
		// Each chosen file becomes one img tag on its own line. Files that produce no markup add
		// only a line break, and nothing is inserted when the builder stays empty.
		using (var dlg = new OpenFileDialog())
		{
			dlg.RestoreDirectory = true;
			dlg.Filter = CommonUIUtils.ImageFilter(dlg, Resources.htmleditorcontrol_base.DocumentsJPGGIFBMPPNG);
			dlg.Multiselect = true;

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				var sb = MailClient.Utils.Text.StringBuilderCache.Acquire();
				foreach (var path in dlg.FileNames)
				{
					CreateInsertImageHtml(sb, path);
					sb.AppendLine();
				}

				if (sb.Length > 0)
				{
					SetSelectedHtml(sb.ToString());
				}

				MailClient.Utils.Text.StringBuilderCache.Release(sb);
			}
		}
	}

	public void InsertImage(string location)
	{
		var sb = StringBuilderCache.Acquire();
		CreateInsertImageHtml(sb, location);
		SetSelectedHtml(StringBuilderCache.GetStringAndRelease(sb));
	}

	/// <summary>
	/// Aborts when getLink is not defined. hrefLink is the existing anchor's href, unescaped and
	/// offered to LinkUrlNeeded. The link is edited in place only when there is an href and the
	/// anchor is fully selected; otherwise a new link is created.
	/// </summary>
	public void InsertLink(Uri? link = null, string? text = null, bool newLineAfter = false)
	{
		// determine if the selection is inside a link and get the link properties
		string js0 = "typeof(getLink) === 'function'";
		string jsBase = "var anchor = typeof(getLink) === 'function' ? getLink(true) : null;";

		string js1 = jsBase + "anchor ? anchor.getAttribute('href') : '';";
		string js2 = jsBase + "document.getSelection().toString();";
		string js3 = jsBase + "anchor ? isFullySelected(anchor) : false;";

		EvaluateJavaScript([js0, js1, js2, js3], message =>
		{
			using var args = message.Arguments;
			if (!args.GetBool(0))
				return;

			string hrefLink = args.GetString(1) ?? string.Empty;
			string hrefText = args.GetString(2) ?? string.Empty;
			bool fullySelected = args.GetBool(3);

			try
			{
				hrefLink = Uri.UnescapeDataString(hrefLink);
			}
			catch (UriFormatException)
			{
			}

			var urlArgs = new LinkUrlNeededEventArgs(hrefLink);
			OnLinkUrlNeeded(urlArgs);
			hrefLink = urlArgs.Url;

			bool insideLink = !string.IsNullOrEmpty(hrefLink) & fullySelected;

			// With no usable href, the selected text is offered as the link target.
			if (string.IsNullOrWhiteSpace(hrefLink))
			{
				hrefLink = hrefText;
			}

			BeginInvoke(new MethodInvoker(() =>
			{
				bool ok = false;
				// A supplied link skips the dialog; text defaults to the link itself.
				if (link != null)
				{
					hrefLink = link.ToString();
					hrefText = text ?? hrefLink;
					ok = true;
				}
				else
				{
					using var dlg = new FormEnterHref(hrefText, hrefLink);
					if (dlg.ShowDialog(this) == DialogResult.Yes)
					{
						hrefLink = dlg.HrefLink;
						hrefText = dlg.HrefText;
						ok = true;
					}
				}

				if (ok)
				{
					string js = "var href = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(hrefLink, false) + "';" +
						"var text = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(hrefText, false) + "';" +
						"var imgSelected = (selectedElm != null && selectedElm.tagName.toLowerCase() == 'img');";

					if (!insideLink)
					{
						if (!string.IsNullOrEmpty(hrefLink))
						{
							// createLink wraps the selection in a new anchor. Then the anchor's
							// text is set unless an image is selected, page events are attached,
							// and the caret is collapsed after the link.
							js += @"	
								if (imgSelected)
								{
									var rng = document.createRange();
									rng.selectNode(selectedElm);
								}

								document.execCommand('createLink', false, href);";

							js +=
								jsBase + @"
								if (!imgSelected && text && anchor)
									anchor.textContent = text;
								else if (imgSelected)
									resetResizeRectOnSelectionChange = true;
								
								setEventsToLink(anchor);

								//set the selection
								var range = document.createRange();
								range.selectNode(anchor);
								range.collapse();
								selection.removeAllRanges();
								selection.addRange(range);
								";

							ExecuteJavaScript(js);

							// Two line breaks are inserted after the link when newLineAfter is
							// set.
							if (newLineAfter)
							{
								SetSelectedHtml("<br/><br/>");
							}
						}
					}
					else
					{
						// Editing an existing link updates its text unless an image is selected.
						// An empty href unwraps the anchor, keeping its contents; any other href
						// replaces the old one.
						js +=
							jsBase + @"
							if (anchor) {
								if (!imgSelected)
									anchor.textContent = text;
								if (!href)
								{
									// remove the link
									anchor.outerHTML = anchor.innerHTML;
								}
								else
								{
									anchor.href = href;
								}
							}
							";
						ExecuteJavaScript(js);

						if (newLineAfter)
						{
							SetSelectedHtml("<br/><br/>");
						}
					}
				}
			}));
		});
	}

	public void InsertImageAsLink()
	{
		string javascript = "if (selectedElm != null && selectedElm.tagName == 'IMG') { selectedElm.src; } else { '' };";

		string js2;
		js2 = "if (selectedElm != null && selectedElm.tagName == 'IMG') { selectedElm.alt; } else { '' };";

		EvaluateJavaScript([javascript, js2], message =>
		{
			using var args = message.Arguments;
			string imageHref = args.GetString(0) ?? string.Empty;
			string imageAlt = args.GetString(1) ?? string.Empty;

			bool imageSelected = false;
			string hrefLink = "http://";
			if (!string.IsNullOrEmpty(imageHref))
			{
				hrefLink = imageHref;
				imageSelected = true;
			}

			BeginInvoke(new MethodInvoker(() =>
			{
				using var dlg = new FormEnterImageAsLink();
				dlg.HrefLink = hrefLink;
				dlg.AltText = imageAlt;

				if (dlg.ShowDialog(this) == DialogResult.Yes)
				{
					if (!imageSelected)
					{
						var altText = string.IsNullOrEmpty(dlg.AltText) ? "" : "alt=\"" +
							MailClient.HtmlConversion.HtmlConversion.HtmlAttributeValueEscape(dlg.AltText) + "\"";
						SetSelectedHtml("<IMG src=\"" + MailClient.HtmlConversion.HtmlConversion.HtmlAttributeValueEscape(dlg.HrefLink) + "\" border=\"0\" " + altText + "/>");
					}
					else
					{
						javascript =
							"var newSrc = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(dlg.HrefLink, false) + "';" +
							"var newAlt = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(dlg.AltText, false) + "';" +
							"if (selectedElm != null && selectedElm.tagName == 'IMG') {" +
							"	selectedElm.src = newSrc; selectedElm.alt = newAlt; };";
						ExecuteJavaScript(javascript);
					}
				}
			}));
		});
	}

	public void RemoveLink()
	{
		ExecuteJavaScript("removeLink();");
	}

	public void ShowImageProperties()
	{
		// The dialog opens with the rendered size; on OK the page resizes the image, passing the
		// proportion and enlarge options.
		GetImageAttributes(imageProp => BeginInvoke(new MethodInvoker(() =>
		{
			var props = new FormImageProperties()
			{
				ImageWidth = imageProp.RealSize.Width,
				ImageHeight = imageProp.RealSize.Height
			};
			try
			{
				if (props.ShowDialog(this) == DialogResult.OK)
				{
					SetImageSize(new Size(props.ImageWidth, props.ImageHeight), props.PreserveProportions, props.EnlargeSmaller);
				}
			}
			finally
			{
				props?.Dispose();
			}
		})));
	}

	public void SetImageSrc(string src)
	{
		string js = "var img = typeof(getImage) != 'undefined' ? getImage() : null; " +
			"if (img) { img.src = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(src, false) + "'; updateResizeRect(img); }";

		ExecuteJavaScript(js);
	}

	/// <summary>
	/// The callback writes directly into a single-quoted JavaScript string, so what it appends must
	/// already be valid there.
	/// </summary>
	public void SetImageSrcNoValidation(Action<StringBuilder> srcCallback)
	{
		var sb = StringBuilderCache.Acquire();
		sb.Append("var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) { img.src = '");
		srcCallback(sb);
		sb.Append("'; updateResizeRect(img); }");

		ExecuteJavaScript(StringBuilderCache.GetStringAndRelease(sb));
	}

	public void SetImageAlt(string alt)
	{
		string js = "var img = typeof(getImage) != 'undefined' ? getImage() : null; " +
			"if (img) { img.alt = '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(alt, false) + "'; }";

		ExecuteJavaScript(js);
	}

	public void SetImageSize(ImageSize size)
	{
		// Custom has no fixed size and throws. Default passes -1, -1 so the page resets the image
		// to its natural size. Other presets throw KeyNotFoundException if missing from
		// imageSizes.
		if (size == ImageSize.Custom)
		{
			throw new ArgumentException();
		}

		if (size == ImageSize.Default)
		{
			string js = "var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, -1, -1);";
			ExecuteJavaScript(js);
			return;
		}

		SetImageSize(imageSizes[size]);
	}

	public void SetImageSize(Size size)
	{
		string js = string.Format("var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, {0}, {1});",
			size.Width, size.Height);
		ExecuteJavaScript(js);
	}

	public void SetImageSize(Size size, bool keepProportions, bool enlargeSmall)
	{
		string js = string.Format("var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, {0}, {1}, {2}, {3});",
			size.Width, size.Height, keepProportions.ToString().ToLower(), enlargeSmall.ToString().ToLower());
		ExecuteJavaScript(js);
	}

	public void FormatBold()
	{
		// Each format method toggles its command through the page and then raises
		// TextFormatChanged so toolbars can refresh.
		execCommandText("bold");
		OnTextFormatChanged(EventArgs.Empty);
	}

	public void FormatItalic()
	{
		execCommandText("italic");
		OnTextFormatChanged(EventArgs.Empty);
	}

	public void FormatUnderline()
	{
		execCommandText("underline");
		OnTextFormatChanged(EventArgs.Empty);
	}

	public void FormatStrikeout()
	{
		execCommandText("strikethrough");
		OnTextFormatChanged(EventArgs.Empty);
	}

	public void FormatSubscript()
	{
		execCommandText("subscript");
		OnTextFormatChanged(EventArgs.Empty);
	}

	public void FormatSuperscript()
	{
		execCommandText("superscript");
		OnTextFormatChanged(EventArgs.Empty);
	}

	public void FormatRemove()
	{
		ExecuteJavaScriptWithTest("removeFormatting();");
	}

	public void JustifyLeft()
	{
		execCommand("justifyLeft");
	}

	public void JustifyRight()
	{
		execCommand("justifyRight");
	}

	public void JustifyCenter()
	{
		execCommand("justifyCenter");
	}

	public void JustifyBoth()
	{
		execCommand("justifyFull");
	}

	public void InsertOrderedList(string type)
	{
		ExecuteJavaScriptWithTest("insertOrderedList('" + type + "')");
	}

	public void InsertUnorderedList(string type)
	{
		ExecuteJavaScriptWithTest("insertUnorderedList('" + type + "')");
	}

	public void Outdent()
	{
		execCommand("outdent");
	}

	public void Indent()
	{
		execCommand("indent");
	}

	public void FormatLtR()
	{
		ExecuteJavaScriptWithTest("formatLtr();");
		OnTextFormatChanged(EventArgs.Empty);
	}

	public void FormatRtL()
	{
		ExecuteJavaScriptWithTest("formatRtl();");
		OnTextFormatChanged(EventArgs.Empty);
	}

	public void PaintFormat()
	{
		// Format painting is armed only after both async reads have returned; the next mouseUp
		// applies and clears it.
		GetFontAttributes(prop =>
		{
			GetFontColor((textClr, backClr) =>
			{
				paintFormatInfo = new TextFormatInfo(prop, textClr, backClr);
				formatPainting = true;
			});
		});
	}

	public void SetFont(string fontName)
	{
		// The name is encoded here because execCommandText places data inside quotes unchanged.
		execCommandText("FontName", MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(fontName, false));
	}

	public void SetFontSize(HtmlFontSize size)
	{
		execCommandText("FontSize", (int)size);
	}

	public void SetFontSize(float emSize, GraphicsUnit unit)
	{
		var size = HtmlFontConversion.FontSizeToHtml(emSize, unit);
		// Invariant formatting keeps a dot decimal, so 10.5 stays "10.5" in the script under any
		// culture.
		string js = string.Format(NumberFormatInfo.InvariantInfo, "setFontSize({0}, {1}, '{2}'); ", (int)size, emSize, unit == GraphicsUnit.Pixel ? "px" : "pt");
		ExecuteJavaScriptWithTest(js);
	}

	public Color SetFontColor(Color color)
	{
		string html = string.Empty;
		// Color.Empty is sent as an empty value; the input color is returned unchanged.
		if (color != Color.Empty)
		{
			html = ColorTranslator.ToHtml(color);
		}

		execCommandText("ForeColor", html);
		return color;
	}

	public Color SetHighlightColor(Color color)
	{
		// Empty means no highlight. If the applied color equals the parent's computed background,
		// the highlight is set back to transparent.
		string html = string.Empty;
		if (color != Color.Empty)
		{
			html = ColorTranslator.ToHtml(color);
		}
		else
		{
			html = "transparent";
		}

		string javaScript = @"
				var targetClr =  '" + html + @"';
				var parentBack = getComputedStyle(getSelectionParentElement()).getPropertyValue('background-color');

				execCommandText('HiliteColor', targetClr);

				if (ColorArraysEqual(ColorToColorArray(targetClr), ColorToColorArray(parentBack)))
					execCommandText('HiliteColor', 'transparent');";

		ExecuteJavaScriptWithTest(javaScript);
		return color;
	}

	public void ChangeFontSize(int increment)
	{
		GetFontAttributes(font =>
		{
			// Clamps the result to the legacy range 1–7: size 6 plus 3 gives 7, and size 1 minus 1
			// stays 1.
			SetFontSize((HtmlFontSize)Math.Min(Math.Max((int)font.Size + increment, 1), 7));
		});
	}

	public void ShowFontDialog()
	{
		GetFontAttributes(font =>
		{
			BeginInvoke(new MethodInvoker(() =>
			{
				using var dlg = new FormFontAttribute();
				dlg.HtmlFont = font;

				// Toggles only the flags that changed and sets the name only when it differs; the
				// legacy size is always applied.
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					HtmlFontProperty fn = dlg.HtmlFont;
					if (font.Bold != fn.Bold)
						FormatBold();
					if (font.Italic != fn.Italic)
						FormatItalic();
					if (font.Underline != fn.Underline)
						FormatUnderline();
					if (font.Strikeout != fn.Strikeout)
						FormatStrikeout();
					if (font.Subscript != fn.Subscript)
						FormatSubscript();
					if (font.Superscript != fn.Superscript)
						FormatSuperscript();
					if (font.Name != fn.Name)
						SetFont(fn.Name);
					SetFontSize(fn.Size);
				}
			}));
		});
	}
	#endregion

	#region Helper methods
	private void cancelPaintFormat()
	{
		// PaintFormatCancelled is raised only when a paint was actually pending.
		if (formatPainting)
		{
			paintFormatInfo = null;
			formatPainting = false;
			if (PaintFormatCancelled != null)
			{
				PaintFormatCancelled(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Example: "C:/img/a b#1.png" becomes "C:/img/a%20b%231.png".
	/// </summary>
	private string encodePath(string path)
	{
		// replace # which is already interpreted as link separator by browsers
		return Uri.EscapeUriString(path).Replace("#", "%23");
	}

	public static void GetBase64EncodedImageSource(StringBuilder sb, Image img, string location, long fileSize)
	{
		// ".jpg" or names ending in "jpeg" give JPEG, ".gif" gives GIF, and anything else is
		// encoded as PNG.
		ImageFormat format = ImageFormat.Png;
		if (location.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
			location.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase))
		{
			format = ImageFormat.Jpeg;
		}
		else if (location.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
		{
			format = ImageFormat.Gif;
		}

		if (format == ImageFormat.Jpeg)
		{
			sb.Append("data:image/jpeg;base64,");
		}
		else if (format == ImageFormat.Gif)
		{
			sb.Append("data:image/gif;base64,");
		}
		else
		{
			sb.Append("data:image/png;base64,");
		}

		// The size of the Base64-encoded string will be: (Length of original string in bytes / 3) * 4 + 3.
		// Best way to estimate the base64 string size seems to be: (file size / 3) * 4 + 3.
		// There is no point to estimate base64 string length from Pixel.BitsPerPixel, because at that point
		// the image data is likely already compressed to jpeg/png/gif format and without extra information,
		// assuming the size would heavily increase the required StringBuilder capacity unnecessarily.
		if (fileSize > 0 && fileSize < int.MaxValue)
		{
			// Example: a 30000-byte file is estimated at 40003 characters; with 1000 free,
			// capacity grows by 39003. Files of 0 bytes or 2 GB and more skip the estimate.
			int maxLength = sb.Capacity - sb.Length;
			long estimatedLength = (fileSize / 3) * 4 + 3;
			if (estimatedLength > maxLength)
			{
				// just increment capacity to make sure there will be no jumps when appending a large base64 string
				sb.Capacity += (int)(estimatedLength - maxLength);
			}
		}

		img.SaveAsBase64(sb, format);
	}

	private void CreateInsertImageHtml(StringBuilder sb, string location)
	{
		Image? img = null;
		Size imgResize = Size.Empty;
		if (InsertImagesAsBase64Encoded && !IsSvgImage(location))
		{
			if (!File.Exists(location))
			{
				return;
			}

			long byteSize = new FileInfo(location).Length;
			try
			{
				img = Image.FromFile(location);
			}
			catch (Exception ex)
			{
				// GDI+ reports unreadable formats as OutOfMemoryException. The large object heap
				// is compacted once, and the user sees an unknown-image message instead.
				if (ex is OutOfMemoryException)
				{
					GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
					GC.Collect();
					ex = new Exception(string.Format(Resources.htmleditorcontrol_base.UnknownImage, location));
				}

				MessageBox.Show(ex.Message, Resources.htmleditorcontrol_base.ImageError, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			sb.Append("<img src=\"");
			GetBase64EncodedImageSource(sb, img, location, byteSize);
		}
		else
		{
			sb.Append("<img src=\"file://");
			sb.Append(encodePath(location.Replace("\\", "/")));
		}

		if (defaultImageInsertSize != ImageSize.Custom && defaultImageInsertSize != ImageSize.Default)
		{
			// SVG sizes are not read; the preset box is used as is.
			if (IsSvgImage(location))
			{
				imgResize = imageSizes[defaultImageInsertSize];
			}
			else
			{
				try
				{
					if (img == null)
					{
						img = Image.FromFile(location);
					}

					// The size is scaled into the preset box after applying EXIF rotation; any
					// failure leaves the tag without size attributes.
					Size imgSize = CommonPaintUtils.GetScaledImageSize(CommonPaintUtils.GetImageSizeWithExifRotation(img), imageSizes[defaultImageInsertSize]);
					if (imgSize != img.Size)
					{
						imgResize = imgSize;
					}
				}
				catch
				{
					// do nothing
				}
			}
		}

		if (img != null)
		{
			img.Dispose();
		}

		if (!imgResize.IsEmpty)
		{
			sb.Append("\" border=\"0\" width=\"");
			sb.Append(imgResize.Width);
			sb.Append("\" height=\"");
			sb.Append(imgResize.Height);
			sb.Append("\"/>");
		}
		else
		{
			sb.Append("\" border=\"0\" />");
		}
	}

	private int countPressedKeysWithoutCtrlShift()
	{
		// Reads all 256 key states, clears every Shift and Ctrl entry and counts entries with the
		// high bit set, which is the number of other keys held down.
		var kbState = new byte[256];
		WinApi.Win32.GetKeyboardState(kbState);
		kbState[(int)Keys.ShiftKey] = 0;
		kbState[(int)Keys.ControlKey] = 0;
		kbState[(int)Keys.LShiftKey] = 0;
		kbState[(int)Keys.RShiftKey] = 0;
		kbState[(int)Keys.LControlKey] = 0;
		kbState[(int)Keys.RControlKey] = 0;

		return kbState.Count(state => (state & 0x80) == 0x80);
	}

	private void FormInsertSymbol_SymbolSelected(object sender, FormInsertSymbol.SymbolSelectedEventArgs e)
	{
		// The symbol is inserted as text in the picker's font; the font name is changed first only
		// when it differs, compared case-insensitively, from the font at the caret.
		if ((sender as FormInsertSymbol)?.FontFamily is not FontFamily family)
			return;

		GetFontAttributes(font =>
		{
			SetSelectedText("");
			string fontName = family.Name;
			if (!font.Name.Equals(fontName, StringComparison.CurrentCultureIgnoreCase))
			{
				this.ExecuteJavaScript("document.execCommand('FontName', false, '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(fontName, false) + "');");
			}

			this.ExecuteJavaScript("document.execCommand('InsertText', false, '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(e.SelectedSymbol, false) + "');");
		});
	}

	/// <summary>
	/// Clearing the field lets the next InsertSymbol create a fresh picker.
	/// </summary>
	private void InsertSymbolForm_FormClosed(object sender, FormClosedEventArgs e)
	{
		insertSymbolForm?.Dispose();
		insertSymbolForm = null;
	}

	/// <summary>
	/// Page coordinates are doubles truncated toward zero: left 10.7 and right 50.2 give X 10 and
	/// width 40.
	/// </summary>
	private Rectangle getRectFromJSRect(CefDictionaryValue rectDictionary)
	{
		int left = (int)rectDictionary.GetDouble("left");
		int top = (int)rectDictionary.GetDouble("top");
		int right = (int)rectDictionary.GetDouble("right");
		int bottom = (int)rectDictionary.GetDouble("bottom");
		return new Rectangle(left, top, right - left, bottom - top);
	}

	private void execCommand(string command)
	{
		// Runs a native command with no value; the command name goes inside double quotes as is.
		string js = "document.execCommand(\"" + command + "\", false, null)";
		ExecuteJavaScript(js);
	}

	private void execCommand(string command, object data)
	{
		string js = "document.execCommand(\"" + command + "\", false, '" + MailClient.HtmlOperations.JsUtils.JavaScriptStringEncodeNoXmlEmbed(data.ToString(), false) + "')";
		ExecuteJavaScript(js);
	}

	private void execCommandText(string command)
	{
		execCommandText(command, null);
	}

	/// <summary>
	/// Goes through the page's execCommandText and only runs once the page defines isLoaded; data
	/// is quoted but not encoded here.
	/// </summary>
	private void execCommandText(string command, object data)
	{
		ExecuteJavaScriptWithTest(string.Format("execCommandText('{0}', {1})", command, data == null ? "null" : "'" + data.ToString() + "'"));
	}

	#endregion

	#region Drag and drop overrides
	/// <summary>
	/// Removes the drag placeholder when dragged content leaves without being dropped.
	/// </summary>
	protected override void OnDragLeave(EventArgs e)
	{
		base.OnDragLeave(e);

		// remove the drag drop selection if text was dragged and then just moved away without dropping
		string js = "id = '" + dragDropSelectionId + "'; ";
		js += @"
					var span = document.getElementById(id);

					if (span) 
						span.outerHTML = '';
					";
		ExecuteJavaScript(js);
	}

	protected override void OnDragDrop(DragEventArgs drgevent)
	{
		base.OnDragDrop(drgevent);

		// Builds one script that removes the placeholder, optionally deletes the dragged
		// selection, places the caret at the drop point and inserts the HTML or text.
		if (drgevent.Effect == DragDropEffects.Copy || drgevent.Effect == DragDropEffects.Move)
		{
			var sb = StringBuilderCache.Acquire();
			bool ignoreData = false;
			sb.Append("var html = null, text = null, deleteSelected, x, y; ");

			if (drgevent.Data.GetDataPresent(DataFormats.Bitmap) && this.IsRunningOnMac())
			{
				var img = drgevent.Data.GetData(DataFormats.Bitmap) as Image;
				// if the data is an image on Mac, like that from an inline attachment dragged from an Outlook messages,
				// create an html img element from the image and insert it
				if (img?.SaveToTemporaryFile() is string location && !string.IsNullOrEmpty(location))
				{
					var sbImgHtml = new StringBuilder();
					CreateInsertImageHtml(sbImgHtml, location);
					sb.Append("html = '", JsUtils.JavaScriptStringEncodeNoXmlEmbed(sbImgHtml.ToString(), false), "'; ");
				}
			}
			else if (drgevent.Data.GetDataPresent(DataFormats.Html))
			{
				var html = ClipboardHelper.GetHtmlFromDataObject(drgevent.Data);
				sb.Append("html = '", JsUtils.JavaScriptStringEncodeNoXmlEmbed(html, false), "'; ");
			}
			else if (drgevent.Data.GetDataPresent(DataFormats.Text))
			{
				string text = drgevent.Data.GetData(DataFormats.Text) as string ?? string.Empty;
				sb.Append("text = '", JsUtils.JavaScriptStringEncodeNoXmlEmbed(text, false), "'; ");
			}
			else
			{
				ignoreData = true;
			}

			if (!ignoreData)
			{
				// Converts screen coordinates to page pixels: client point 300,150 at scale 1.5
				// becomes 200,100.
				var loc = PointToClient(new Point(drgevent.X, drgevent.Y));
				var zoom = ScaleUtils.GetScaleFactor(this).Width;
				loc = new Point((int)(loc.X / zoom), (int)(loc.Y / zoom));
				// The source selection is deleted only for a move that started inside this editor.
				sb.Append("deleteSelected = ", IsDragging && drgevent.Effect == DragDropEffects.Move ? "true" : "false", "; ");
				sb.Append("x = ", loc.X.ToString(), "; ");
				sb.Append("y = ", loc.Y.ToString(), "; ");
				sb.Append("id = '", dragDropSelectionId, "'; ");

				sb.Append(@"
					var span = document.getElementById(id);

					if (span) 
						span.outerHTML = '';

					var rng = document.caretRangeFromPoint(x, y);

					if (rng) {

						if (deleteSelected)
							document.execCommand('InsertText', false, '');

						var selection = document.getSelection();
						selection.removeAllRanges();
						selection.addRange(rng);
}
						if (html)
							document.execCommand('InsertHTML', false, html);
						else
							document.execCommand('InsertText', false, text);
					");

				ExecuteJavaScript(sb.ToString());
			}

			StringBuilderCache.Release(sb);
			// Reports no effect back to the drag source once the drop has been handled here.
			drgevent.Effect = DragDropEffects.None;
		}
	}

	protected override void OnDragEnter(DragEventArgs drgevent)
	{
		if (drgevent.Data.GetDataPresent(DataFormats.Html))
		{
			// KeyState bit 8 is Ctrl: Ctrl during an internal drag copies, and everything else
			// moves.
			drgevent.Effect = (drgevent.KeyState & 8) != 0 && IsDragging ? DragDropEffects.Copy : DragDropEffects.Move;
		}
		else if (drgevent.Data.GetDataPresent(DataFormats.Text))
		{
			drgevent.Effect = DragDropEffects.Move;
		}

		base.OnDragEnter(drgevent);
	}

	protected override void OnDragOver(DragEventArgs drgevent)
	{
		if (drgevent.Data.GetDataPresent(DataFormats.Html) || drgevent.Data.GetDataPresent(DataFormats.Text))
		{
			drgevent.Effect = (drgevent.KeyState & 8) != 0 && IsDragging ? DragDropEffects.Copy : DragDropEffects.Move;

			var loc = PointToClient(new Point(drgevent.X, drgevent.Y));
			var zoom = ScaleUtils.GetScaleFactor(this).Width;
			loc = new Point((int)(loc.X / zoom), (int)(loc.Y / zoom));

			// Also asks the page to draw the drop caret at the converted position.
			ExecuteJavaScriptWithTest(string.Format("showDragCaretOnPosition({0}, {1})", loc.X.ToString(), loc.Y.ToString()));
		}

		base.OnDragOver(drgevent);
	}
	#endregion

	private void ExecuteJavaScriptWithTest(string javaScript)
	{
		// Wraps the script in a check for isLoaded so it does nothing before the editor scripts
		// exist; the braces are doubled for string.Format.
		base.ExecuteJavaScript(string.Format("if (typeof(isLoaded) !== 'undefined') {{ {0} }}", javaScript));
	}

	#region Helper classes
	/// <summary>
	/// Immutable snapshot of the font and colors captured by PaintFormat.
	/// </summary>
	private class TextFormatInfo
	{
		private HtmlFontProperty fontStyle;
		private Color textColor;
		private Color backColor;

		public HtmlFontProperty FontStyle => fontStyle;

		public Color TextColor => textColor;

		public Color BackColor => backColor;

		public TextFormatInfo(HtmlFontProperty fontStyle, Color textColor, Color backColor)
		{
			this.fontStyle = fontStyle;
			this.textColor = textColor;
			this.backColor = backColor;
		}
	}
	#endregion

	#region Callback delegates
	/// <summary>
	/// A callback for attributes of text at current cursor position
	/// </summary>
	public delegate void FontAttributesCallback(HtmlFontProperty font);

	/// <summary>
	/// A callback for attributes of table at current cursor position
	/// </summary>
	public delegate void SelectionAttributesCallback(HtmlSelectionProperty selection);

	/// <summary>
	/// A callback for font colors at current cursor position
	/// </summary>
	public delegate void FontColorCallback(Color textClr, Color backClr);

	/// <summary>
	/// A callback for attributes of image at current cursor position
	/// </summary>
	public delegate void ImageAttributesCallback(HtmlImageProperty imageProp);
	#endregion
}

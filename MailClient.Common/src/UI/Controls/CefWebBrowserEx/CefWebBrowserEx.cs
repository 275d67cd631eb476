using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using MailClient.HtmlOperations;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx;

/// <summary>
/// Gets a string read from the page: text, HTML or a tag name.
/// </summary>
public delegate void HtmlCallback(string html);

/// <summary>
/// Gets the selection as HTML and as plain text.
/// </summary>
public delegate void HtmlAndTextCallback(string html, string text);

/// <summary>
/// Gets the message of a registered page function's call and the frame it came from.
/// </summary>
public delegate void JsFunctionCallbackHandler(CefProcessMessage message, CefFrame frame);

/// <summary>
/// Browser control with a script bridge to its renderer side (MailClientRenderProcessHandler): scripts are evaluated
/// there and their results come back in one process message, and the calls of page functions registered here come
/// back through JsFunctionCallback.
/// </summary>
public class CefWebBrowserEx : CefWebBrowser
{
	internal const string EvaluateMessage = "EvaluateJavaScript";
	internal const string RegisterFunctionMessage = "RegisterFunctionCallback";
	internal const string FunctionCallbackMessage = "FunctionCallback";
	internal const string DomContentLoadedMessage = "DOMContentLoaded";

	private static readonly Regex rgbRegex = new(@"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*(?:,\s*([\d.]+)\s*)?\)$", RegexOptions.IgnoreCase);

	private readonly Dictionary<int, Action<CefProcessMessage>> evaluateCallbacks = new();
	private int lastEvaluateId;
	private bool editable;

	public CefWebBrowserEx()
	{
		LoadEnd += (sender, e) => OnDocumentChange(new DocumentChangeEventArgs(DocumentChangeType.LoadEnd, e.Frame));
	}

	/// <summary>
	/// Occurs when the page calls a function registered with RegisterFunctionCallback.
	/// </summary>
	public event JsFunctionCallbackHandler JsFunctionCallback;

	/// <summary>
	/// Whether the page's body can be edited.
	/// </summary>
	public bool Editable
	{
		get => editable;
		set
		{
			editable = value;
			ExecuteJavaScript("if (document.body) document.body.contentEditable = " + (value ? "'true'" : "'false'") + ";");
		}
	}

	/// <summary>
	/// Whether the drag being handled was started in this control.
	/// </summary>
	public bool IsDragging => DragStartedHere;

	/// <summary>
	/// Called when a frame has finished loading, on the page's DOMContentLoaded, and after a page function's call has
	/// been handled.
	/// </summary>
	protected virtual void OnDocumentChange(DocumentChangeEventArgs e)
	{
	}

	public void Load(string url)
	{
		Browser?.GetMainFrame().LoadUrl(url);
	}

	/// <summary>
	/// Runs a script in the main frame; the name is the script's source name in error reports.
	/// </summary>
	public void ExecuteJavaScript(string code, string scriptName = null)
	{
		Browser?.GetMainFrame().ExecuteJavaScript(code, scriptName ?? string.Empty, 0);
	}

	public void ExecuteJavaScript(string code, CefFrame frame)
	{
		frame.ExecuteJavaScript(code, frame.Url, 0);
	}

	public void EvaluateJavaScript(string script, Action<CefProcessMessage> callback)
	{
		EvaluateJavaScript(new[] { script }, callback);
	}

	/// <summary>
	/// Evaluates the scripts in the main frame on the renderer side. The callback gets one message whose Arguments hold
	/// the results in script order, each a bool, int, double, string, list, dictionary or null.
	/// </summary>
	public void EvaluateJavaScript(string[] scripts, Action<CefProcessMessage> callback)
	{
		if (Browser == null)
			return;

		int id;
		lock (evaluateCallbacks)
		{
			id = ++lastEvaluateId;
			evaluateCallbacks[id] = callback;
		}
		var message = CefProcessMessage.Create(EvaluateMessage);
		message.Arguments.SetInt(0, id);
		for (int i = 0; i < scripts.Length; i++)
			message.Arguments.SetString(i + 1, scripts[i]);
		Browser.SendProcessMessage(CefProcessId.Renderer, message);
	}

	/// <summary>
	/// Defines the page function name. A call from the page with an element raises JsFunctionCallback with the message
	/// [name, each named property of the element, its bounding rect (left, top, right, bottom), its href].
	/// </summary>
	public void RegisterFunctionCallback(string name, params string[] propertyNames)
	{
		var message = CefProcessMessage.Create(RegisterFunctionMessage);
		message.Arguments.SetString(0, name);
		for (int i = 0; i < propertyNames.Length; i++)
			message.Arguments.SetString(i + 1, propertyNames[i]);
		Browser?.SendProcessMessage(CefProcessId.Renderer, message);
	}

	protected override void OnProcessMessageReceived(CefProcessMessage message)
	{
		// The renderer side names its messages "kind:key", the key being the evaluation id or the frame id.
		int separator = message.Name.IndexOf(':');
		if (separator < 0)
			return;
		string key = message.Name.Substring(separator + 1);
		switch (message.Name.Substring(0, separator))
		{
			case EvaluateMessage:
				int id = int.Parse(key);
				Action<CefProcessMessage> callback;
				lock (evaluateCallbacks)
				{
					if (evaluateCallbacks.TryGetValue(id, out callback))
						evaluateCallbacks.Remove(id);
				}
				callback?.Invoke(message);
				break;

			case FunctionCallbackMessage:
				var frame = Browser.GetFrame(long.Parse(key));
				JsFunctionCallback?.Invoke(message, frame);
				OnDocumentChange(new DocumentChangeEventArgs(DocumentChangeType.MessageProcessingFinished, frame));
				break;

			case DomContentLoadedMessage:
				OnDocumentChange(new DocumentChangeEventArgs(DocumentChangeType.DOMContentLoaded, Browser.GetFrame(long.Parse(key))));
				break;
		}
	}

	/// <summary>
	/// Puts a style element of the given id with the CSS into the page's head, replacing the CSS of an earlier one.
	/// </summary>
	public void InsertStyle(string css, string id)
	{
		ExecuteJavaScript("var style = document.getElementById('" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(id, false) + "'); " +
			"if (!style) { style = document.createElement('style'); style.id = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(id, false) + "'; " +
			"(document.head || document.documentElement).appendChild(style); } " +
			"style.textContent = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(css, false) + "';");
	}

	/// <summary>
	/// Replaces the selection with the text; an empty text deletes the selection.
	/// </summary>
	public void SetSelectedText(string text)
	{
		ExecuteJavaScript("document.execCommand('insertText', false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(text, false) + "');");
	}

	public void SetSelectedHtml(string html)
	{
		ExecuteJavaScript("document.execCommand('insertHTML', false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(html, false) + "');");
	}

	public void SetInnerHtml(string html)
	{
		ExecuteJavaScript("document.body.innerHTML = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(html, false) + "';");
	}

	public void GetSelectedText(HtmlCallback callback)
	{
		EvaluateJavaScript("document.getSelection().toString();", message => callback(message.Arguments.GetString(0)));
	}

	public void GetSelectedHtmlAndText(HtmlAndTextCallback callback)
	{
		EvaluateJavaScript(new[] { SelectedHtmlScript(false), "document.getSelection().toString();" },
			message => callback(message.Arguments.GetString(0), message.Arguments.GetString(1)));
	}

	/// <summary>
	/// Gets the body's HTML without script elements.
	/// </summary>
	public void GetCleanedInnerHtml(HtmlCallback callback)
	{
		EvaluateJavaScript("(function() { var div = document.body.cloneNode(true); " + RemoveScripts + " return div.innerHTML; })();",
			message => callback(message.Arguments.GetString(0)));
	}

	/// <summary>
	/// Gets the selection's HTML without script elements.
	/// </summary>
	public void GetCleanedSelectedHtml(HtmlCallback callback)
	{
		EvaluateJavaScript(SelectedHtmlScript(true), message => callback(message.Arguments.GetString(0)));
	}

	private const string RemoveScripts = "var scripts = div.getElementsByTagName('script'); while (scripts.length > 0) scripts[0].parentNode.removeChild(scripts[0]);";

	private static string SelectedHtmlScript(bool cleaned)
	{
		return "(function() { var selection = document.getSelection(); var div = document.createElement('div'); " +
			"for (var i = 0; i < selection.rangeCount; i++) div.appendChild(selection.getRangeAt(i).cloneContents()); " +
			(cleaned ? RemoveScripts : "") + " return div.innerHTML; })();";
	}

	/// <summary>
	/// Copies the selection to the clipboard as HTML and text; an empty selection leaves the clipboard as it is.
	/// </summary>
	public void Copy()
	{
		GetSelectedHtmlAndText((html, text) =>
		{
			if (!string.IsNullOrEmpty(html))
				ClipboardHelper.CopyToClipboard(html, text);
		});
	}

	/// <summary>
	/// Reads a CSS colour: "rgb(255, 0, 0)", "rgba(255, 0, 0, 0.5)", "#ff0000", "#f00" or a name such as "red". A fully
	/// transparent rgba gives Color.Transparent; an empty or unreadable value gives Color.Empty.
	/// </summary>
	public static Color GetColorFromString(string value)
	{
		value = value?.Trim();
		if (string.IsNullOrEmpty(value))
			return Color.Empty;

		var match = rgbRegex.Match(value);
		if (match.Success)
		{
			int alpha = 255;
			if (match.Groups[4].Success)
			{
				if (!double.TryParse(match.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double a))
					return Color.Empty;
				alpha = (int)Math.Round(Math.Min(1, a) * 255);
				if (alpha == 0)
					return Color.Transparent;
			}
			return Color.FromArgb(alpha, Channel(match.Groups[1].Value), Channel(match.Groups[2].Value), Channel(match.Groups[3].Value));
		}

		if (value[0] == '#')
		{
			string hex = value.Substring(1);
			if (hex.Length == 3)
				hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
			if (hex.Length == 6 && int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int rgb))
				return Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
			return Color.Empty;
		}

		var named = Color.FromName(value);
		return named.IsKnownColor ? named : Color.Empty;
	}

	private static int Channel(string value)
	{
		return int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out int channel) ? Math.Min(255, channel) : 255;
	}
}

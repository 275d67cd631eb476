using System.Collections.Generic;
using Xilium.CefGlue;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx;

/// <summary>
/// The renderer side of the script bridge of CefWebBrowserEx: evaluates scripts in a frame's script context and sends
/// their results back, defines the page functions registered by name in every script context, and reports the page's
/// DOMContentLoaded. One instance serves one browser.
/// </summary>
public class MailClientRenderProcessHandler : CefRenderProcessHandler
{
	private const string DomContentLoadedFunction = "__cefDomContentLoaded";
	private static readonly string[] rectSides = { "left", "top", "right", "bottom" };

	/// <summary>
	/// Property names to report, by page function name.
	/// </summary>
	private readonly Dictionary<string, string[]> functions = new();

	/// <summary>
	/// Handles the messages CefWebBrowserEx sends. EvaluateJavaScript [id, script…] is answered by
	/// "EvaluateJavaScript:id" whose arguments are the results in script order; RegisterFunctionCallback [name,
	/// property…] defines the page function in every frame now and in every script context made later.
	/// </summary>
	protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
	{
		var args = message.Arguments;
		switch (message.Name)
		{
			case CefWebBrowserEx.EvaluateMessage:
				var reply = CefProcessMessage.Create(CefWebBrowserEx.EvaluateMessage + ":" + args.GetInt(0));
				var context = browser.GetMainFrame().V8Context;
				for (int i = 1; i < args.Count; i++)
				{
					// A script that fails gives null in its place, so the other results keep their indexes.
					reply.Arguments.SetValue(i - 1, ToCefValue(context.TryEval(args.GetString(i), out var value, out _) ? value : null));
				}
				browser.SendProcessMessage(CefProcessId.Browser, reply);
				return true;

			case CefWebBrowserEx.RegisterFunctionMessage:
				var propertyNames = new string[args.Count - 1];
				for (int i = 0; i < propertyNames.Length; i++)
					propertyNames[i] = args.GetString(i + 1);
				string name = args.GetString(0);
				functions[name] = propertyNames;
				foreach (var id in browser.GetFrameIdentifiers())
				{
					var frame = browser.GetFrame(id);
					DefineFunction(frame, frame.V8Context, name, propertyNames);
				}
				return true;
		}
		return false;
	}

	protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
	{
		DefineFunction(frame, context, DomContentLoadedFunction, null);
		context.TryEval("document.addEventListener('DOMContentLoaded', function() { " + DomContentLoadedFunction + "(); });", out _, out _);
		foreach (var function in functions)
			DefineFunction(frame, context, function.Key, function.Value);
	}

	private static void DefineFunction(CefFrame frame, CefV8Context context, string name, string[] propertyNames)
	{
		context.GetGlobal().SetValue(name, CefV8Value.CreateFunction(name, new FunctionHandler(frame, propertyNames)), CefV8PropertyAttribute.None);
	}

	/// <summary>
	/// Converts a script value for a message: bool, int, double, string, array as list, other objects as dictionary;
	/// null, undefined and functions give null. Whole numbers beyond int give double.
	/// </summary>
	private static CefValue ToCefValue(CefV8Value v)
	{
		var value = CefValue.Create();
		if (v == null || v.IsNull || v.IsUndefined || v.IsFunction)
			value.SetNull();
		else if (v.IsBool)
			value.SetBool(v.GetBoolValue());
		else if (v.IsInt)
			value.SetInt(v.GetIntValue());
		else if (v.IsDouble)
			value.SetDouble(v.GetDoubleValue());
		else if (v.IsString)
			value.SetString(v.GetStringValue());
		else if (v.IsArray)
		{
			var list = CefListValue.Create();
			int length = v.GetArrayLength();
			for (int i = 0; i < length; i++)
				list.SetValue(i, ToCefValue(v.GetValue(i)));
			value.SetList(list);
		}
		else if (v.IsObject)
		{
			var dictionary = CefDictionaryValue.Create();
			foreach (var key in v.GetKeys())
				dictionary.SetValue(key, ToCefValue(v.GetValue(key)));
			value.SetDictionary(dictionary);
		}
		else
			value.SetNull();
		return value;
	}

	/// <summary>
	/// Runs a page function's calls. A registered function sends "FunctionCallback:frameId" with [name, each named
	/// property of the element passed, its bounding rect (left, top, right, bottom), its href], null where there is no
	/// element or value; the DOMContentLoaded function (no property names) sends "DOMContentLoaded:frameId".
	/// </summary>
	private sealed class FunctionHandler : CefV8Handler
	{
		private readonly CefFrame frame;
		private readonly string[] propertyNames;

		public FunctionHandler(CefFrame frame, string[] propertyNames)
		{
			this.frame = frame;
			this.propertyNames = propertyNames;
		}

		protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
		{
			var message = CefProcessMessage.Create((propertyNames == null ? CefWebBrowserEx.DomContentLoadedMessage : CefWebBrowserEx.FunctionCallbackMessage) + ":" + frame.Identifier);
			if (propertyNames != null)
			{
				var args = message.Arguments;
				var element = arguments.Length > 0 && arguments[0].IsObject ? arguments[0] : null;
				args.SetString(0, name);
				for (int i = 0; i < propertyNames.Length; i++)
					args.SetValue(i + 1, ToCefValue(element?.GetValue(propertyNames[i])));

				var rect = CefValue.Create();
				var getRect = element?.GetValue("getBoundingClientRect");
				var rectValue = getRect != null && getRect.IsFunction ? getRect.ExecuteFunction(element, new CefV8Value[0]) : null;
				if (rectValue != null && rectValue.IsObject)
				{
					var dictionary = CefDictionaryValue.Create();
					foreach (var side in rectSides)
						dictionary.SetDouble(side, rectValue.GetValue(side).GetDoubleValue());
					rect.SetDictionary(dictionary);
				}
				else
					rect.SetNull();
				args.SetValue(propertyNames.Length + 1, rect);
				args.SetValue(propertyNames.Length + 2, ToCefValue(element?.GetValue("href")));
			}
			frame.Browser.SendProcessMessage(CefProcessId.Browser, message);
			returnValue = CefV8Value.CreateUndefined();
			exception = null;
			return true;
		}
	}
}

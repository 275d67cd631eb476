/*
 * Wraps a macOS WebKit WebView in a CEF-style browser object and forwards WebKit's resource,
 * frame, policy, UI and editing callbacks to the handlers exposed by a CefClient. Per-resource
 * events share two dictionaries keyed by the identifier WebKit hands back from the initial-request
 * callback. That identifier carries the request and response from send through response to finish
 * or failure. Frames are found by walking the WebFrame tree depth-first from the main frame.
 * Process messages are queued on the main thread instead of crossing a real process boundary.
 * Editing commands are turned into scrolling, script calls or Win32-style messages sent to the
 * view's superview handle.
 */
using System;
using System.Collections.Generic;
using WebKit;
using Foundation;
using AppKit;
using ObjCRuntime;

using DomNodeType = WebKit.DomNodeType;
using WinApi;

namespace Xilium.CefGlue
{
	public sealed class CefBrowser : IDisposable
	{
		/// <summary>
		/// Created in the constructor and used by every navigation, frame and event member, so it
		/// is never null after construction.
		/// </summary>
		internal CefWebView webView;
		internal CefBrowserHost host;
		internal CefClient client;
		internal CefWindowInfo windowInfo;
		internal CefBrowserSettings settings;
		internal CefRequestContext requestContext;
		/// <summary>
		/// Keyed by a WebFrame native handle; frame-level events are forwarded only to frames
		/// present here.
		/// </summary>
		internal Dictionary<long, CefFrame> frames;
		private CefRenderProcessHandler renderProcessHandler;

		/// <summary>
		/// Runs before any instance exists, so every WebView created later sees the
		/// developer-extras default off and web security on; Synchronize persists both values
		/// immediately.
		/// </summary>
		static CefBrowser()
		{
			NSUserDefaults.StandardUserDefaults.SetBool(false, "WebKitDeveloperExtras");
			NSUserDefaults.StandardUserDefaults.SetBool(true, "WebKitWebSecurityEnabled");
			NSUserDefaults.StandardUserDefaults.Synchronize();
		}

		internal CefBrowser(CefBrowserHost host, CefClient client, CefWindowInfo windowInfo,
				CefBrowserSettings settings, CefRequestContext requestContext)
		{
			this.host = host;
			this.client = client;
			this.windowInfo = windowInfo;
			this.settings = settings;
			this.requestContext = requestContext;

			frames = new Dictionary<long, CefFrame>();

			// Layer-backed view; handlers are attached before settings are applied, and both
			// happen before any load can start.
			webView = new CefWebView();
			webView.WantsLayer = true;

			RegisterWebViewEventHandlers();

			ApplySettings(webView, settings);
		}
		/// <summary>
		/// Entries are added when the initial request is assigned an identifier, replaced in
		/// OnSendRequest, and removed in OnFinishedLoading or OnFailedLoading.
		/// </summary>
		Dictionary<NSObject, NSUrlRequest> requestsByIdentifier = new Dictionary<NSObject, NSUrlRequest>();
		/// <summary>
		/// Filled in OnReceivedResponse and removed together with the matching request entry when
		/// the resource finishes or fails.
		/// </summary>
		Dictionary<NSObject, NSUrlResponse> responsesByIdentifier = new Dictionary<NSObject, NSUrlResponse>();

		/// <summary>
		/// Mixes += subscriptions with direct assignments; OnSendRequest is assigned because it
		/// returns a value, so only one handler can own it.
		/// </summary>
		internal void RegisterWebViewEventHandlers()
		{
			webView.OnIdentifierForInitialRequest += OnIdentifierForInitialRequest;
			webView.OnSendRequest = OnSendRequest;
			webView.OnReceivedResponse += OnReceivedResponse;
			webView.OnFailedLoading += OnFailedLoading;
			webView.OnFinishedLoading += OnFinishedLoading;
			webView.OnReceivedContentLength += (sender, e) => {
				CefUtility.WriteLine(string.Format("OnReceivedContentLength({0})", e.Identifier));

			};

			// Each delegate holds a reference back to this browser and calls its internal methods.
			webView.PolicyDelegate = new PolicyDelegate(this);

			webView.StartedProvisionalLoad += WebViewStartedProvisionalLoad;
			webView.CommitedLoad += WebViewCommitedLoad;
			webView.FinishedLoad += WebViewFinishedLoad;
			webView.FailedLoadWithError += WebViewFailedLoadWithError;
			webView.WillCloseFrame += WebViewWillCloseFrame;

			webView.DidCreateJavaScriptContext += WebViewDidCreateJavaScriptContext;
			webView.ReceivedTitle += WebViewReceivedTitle;

			webView.UIDelegate = new CefWebViewUIDelegate(this);
			webView.EditingDelegate = new CefWebViewEditingDelegate(this);
		}

		/// <summary>
		/// Undoes the subscriptions and clears the delegates, detaching the WebView from this
		/// browser's callbacks.
		/// </summary>
		internal void UnregisterWebViewEventHandlers()
		{
			webView.OnIdentifierForInitialRequest -= OnIdentifierForInitialRequest;
			webView.OnSendRequest = null;
			webView.OnReceivedResponse -= OnReceivedResponse;
			webView.OnFailedLoading -= OnFailedLoading;
				webView.OnFinishedLoading -= OnFinishedLoading;


			webView.PolicyDelegate = null;

			webView.StartedProvisionalLoad -= WebViewStartedProvisionalLoad;
			webView.CommitedLoad -= WebViewCommitedLoad;
			webView.FinishedLoad -= WebViewFinishedLoad;
			webView.FailedLoadWithError -= WebViewFailedLoadWithError;
			webView.WillCloseFrame -= WebViewWillCloseFrame;

			webView.DidCreateJavaScriptContext -= WebViewDidCreateJavaScriptContext;
			webView.ReceivedTitle -= WebViewReceivedTitle;

			webView.UIDelegate = null;
			webView.DownloadDelegate = null;
			webView.ResourceLoadDelegate = null;
		}
		/// <summary>
		/// Adapter that turns WebKit's policy delegate calls into event-args objects and passes
		/// them to the browser's private decision methods.
		/// </summary>
		class PolicyDelegate : WebPolicyDelegate
		{
			CefBrowser browser;
			public PolicyDelegate (CefBrowser browser)
			{
				this.browser = browser;
			}
			/// <summary>
			/// Reports true for the two policy selectors so the Objective-C side routes them to the
			/// overrides below; any other selector uses the base answer.
			/// </summary>
			public override bool RespondsToSelector(Selector sel)
			{
				switch(sel.Name){
				case "webView:decidePolicyForNewWindowAction:request:newFrameName:decisionListener:":
				case "webView:decidePolicyForNavigationAction:request:frame:decisionListener:":
					return true;
				default:
					return base.RespondsToSelector(sel);
				}
			}
			public override void DecidePolicyForNavigation (WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
			{
				browser.DecidePolicyForNavigation(webView, new WebKit.WebNavigationPolicyEventArgs(actionInformation, request, frame, decisionToken));
			}
			public override void DecidePolicyForNewWindow (WebView webView, NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken)
			{
				browser.DecidePolicyForNewWindow(webView, new WebKit.WebNewWindowPolicyEventArgs(actionInformation, request, newFrameName, decisionToken));
			}
		}

		/// <summary>
		/// Zero sizes and null or empty strings count as "not set" and leave WebKit's existing
		/// preference untouched.
		/// </summary>
		private void ApplySettings(CefWebView webView, CefBrowserSettings settings)
		{
			var preferences = webView.Preferences;

			if (settings.DefaultFontSize != 0)
			{
				preferences.DefaultFontSize = settings.DefaultFontSize;
			}

			if (settings.DefaultFixedFontSize != 0)
			{
				preferences.DefaultFixedFontSize = settings.DefaultFixedFontSize;
			}

			if (!string.IsNullOrEmpty(settings.StandardFontFamily))
			{
				preferences.StandardFontFamily = settings.StandardFontFamily;
			}

			if (!string.IsNullOrEmpty(settings.FixedFontFamily))
			{
				preferences.FixedFontFamily = settings.FixedFontFamily;
			}

			if (!string.IsNullOrEmpty(settings.DefaultEncoding))
			{
				preferences.DefaultTextEncodingName = settings.DefaultEncoding;
			}
		}

		/// <summary>
		/// Returns a fresh CefBrowserHost wrapping this browser on each call, not the host passed
		/// to the constructor.
		/// </summary>
		public CefBrowserHost GetHost()
		{
			return new CefBrowserHost(this);
		}

		public bool CanGoBack { get { return webView.CanGoBack(); } }

		public void GoBack()
		{
			webView.GoBack();
		}

		public bool CanGoForward { get { return webView.CanGoForward(); } }

		public void GoForward()
		{
			webView.GoForward();
		}

		public bool IsLoading { get { return webView.IsLoading; } }

		public void Reload()
		{
			webView.Reload(null);
		}

		public void ReloadIgnoreCache()
		{
			webView.ReloadFromOrigin(null);
		}

		public void StopLoad()
		{
			// The view passes itself as the sender argument of the stop action.
			webView.StopLoading(webView);
		}

		/// <summary>
		/// Truncates the 64-bit native handle to its low 32 bits; for example, a handle of
		/// 0x100000010 gives 16.
		/// </summary>
		public int Identifier { get { return unchecked((int)webView.Handle.ToInt64()); } }

		/// <summary>
		/// Two wrappers count as the same browser when they share one WebView instance; null never
		/// matches.
		/// </summary>
		public bool IsSame(CefBrowser that)
		{
			if (that == null) return false;
			return that.webView == webView;
		}

		public bool IsPopup { get { return false; } }

		public bool HasDocument { get { return webView.MainFrameDocument != null; } }

		/// <summary>
		/// Wraps the native main frame on each call through CefFrame.FromNative.
		/// </summary>
		public CefFrame GetMainFrame()
		{
			return CefFrame.FromNative(webView.MainFrame, this);
		}

		public CefFrame GetFocusedFrame()
		{
			// Falls back to the main frame when no frame is selected.
			return CefFrame.FromNative(webView.SelectedFrame ?? webView.MainFrame, this);
		}

		/// <summary>
		/// The walk does not stop at a match, so the last matching frame in depth-first order wins;
		/// FromNativeOrNull handles the no-match case.
		/// </summary>
		public CefFrame GetFrame(long identifier)
		{
			WebFrame frame = null;
			Iterate(webView.MainFrame, child => {
				if(identifier == child.Handle.ToInt64()) frame = child;
			});
			return CefFrame.FromNativeOrNull(frame, this);
		}

		/// <summary>
		/// As with the id lookup, duplicate names resolve to the last one visited.
		/// </summary>
		public CefFrame GetFrame(string name)
		{
			WebFrame frame = null;
			Iterate(webView.MainFrame, child => {
				if(name == child.Name) frame = child;
			});
			return CefFrame.FromNativeOrNull(frame, this);
		}

		/// <summary>
		/// Counts the main frame too, so a page without subframes gives 1.
		/// </summary>
		public int FrameCount
		{
			get {
				var n = 0;
				Iterate(webView.MainFrame, child => {
					n++;
				});
				return n;
			}
		}

		public long[] GetFrameIdentifiers()
		{
			var identifiers = new List<long>();
			Iterate(webView.MainFrame, child =>
			        {
				identifiers.Add(child.Handle.ToInt64());
			});
			return identifiers.ToArray();
		}

		/// <summary>
		/// Pre-order recursion: the callback sees a parent before its children, and children in
		/// ChildFrames order.
		/// </summary>
		internal void Iterate(WebFrame frame, Action<WebFrame> dlg)
		{
			dlg(frame);
			foreach(WebFrame child in frame.ChildFrames){
				Iterate(child, dlg);
			}
		}
		public string[] GetFrameNames()
		{
			var names = new List<string>();
			Iterate(webView.MainFrame, child => {
				names.Add(child.Name);
			});
			return names.ToArray();
		}

		/// <summary>
		/// Message delivery stays in-process: both targets post the message to the main thread and
		/// report success before it is handled.
		/// </summary>
		public bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
		{
			CefUtility.WriteLine("CefBrowser.SendProcessMessage(" + target + ", " + CefUtility.ToString(message) + ")");

			switch (target)
			{
				case CefProcessId.Browser:
					return SendMessageToBrowser(message);

				case CefProcessId.Renderer:
					return SendMessageToRenderer(message);

				default:
					return false;
			}
		}

		/// <summary>
		/// The queued callback gets the result of Copy() rather than the caller's instance, and the
		/// handler is told the message came from the browser side. Any exception inside the handler
		/// is swallowed, so true means queued, not handled.
		/// </summary>
		private bool SendMessageToRenderer(CefProcessMessage message)
		{
			message = message.Copy();

			NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
				try { GetRenderProcessHandler()?.onProcessMessageReceived(this, CefProcessId.Browser, message); } catch (Exception) { }
			});

			return true;
		}

		/// <summary>
		/// Mirror of SendMessageToRenderer: the client sees the message as coming from the
		/// renderer, and errors are discarded.
		/// </summary>
		private bool SendMessageToBrowser(CefProcessMessage message)
		{
			message = message.Copy();

			NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
				try { client?.HandleProcessMessageReceived(this, CefProcessId.Renderer, message); } catch (Exception) { }
			});

			return true;
		}

		// ----- WebView Event Handlers -------------------------------------

		// fire off before webconnection is even created
		NSObject OnIdentifierForInitialRequest(NSObject sender, NSUrlRequest request, WebDataSource dataSource)
		{
			// The identifier returned here is the key WebKit passes to all later resource
			// callbacks for this load.
			var identifier = CefUtility.ToIdentifier(request);
			requestsByIdentifier[identifier] = request;

			return identifier;
		}

		// request has been made
		private NSUrlRequest OnSendRequest
		(
			WebView sender,
			NSObject identifier,
			NSUrlRequest request,
			NSUrlResponse redirectResponse,
			WebDataSource dataSource
		)
		{
			// Lets the request handler rewrite a redirect target or cancel the load. Returning
			// null tells WebKit not to send the request.
			CefUtility.WriteLine(string.Format("CefBrowser.OnSendRequest({0}, {1})",
				FrameIdent(dataSource.WebFrame),
				request.Url));

			if (client.RequestHandler != null)
			{
				var frame = CefFrame.FromNativeOrNull(dataSource.WebFrame, this);
				var req = CefRequest.FromNative(request, frame);
				var callback = default(CefRequestCallback);

				// Only redirects consult HandleResourceRedirect; the handler edits newUrl by
				// reference. A changed, parseable URL replaces the request URL in a mutable copy.
				// A URL that does not parse keeps the original request, and null cancels it.
				if(redirectResponse != null){
					var oldUrl = request.Url?.AbsoluteString;
					var newUrl = (string)oldUrl.Clone();
					client.RequestHandler.HandleResourceRedirect(this, frame, req, ref newUrl);
					// String inequality is by value, so a handler that leaves the text unchanged
					// causes no copy.
					if (newUrl != oldUrl){
						if (newUrl != null){
							var url = NSUrl.FromString(newUrl);
							if(url != null){
								var mutableRequest = (NSMutableUrlRequest)request.MutableCopy();
								mutableRequest.Url = url;
								request = mutableRequest;
							}
						}else{
							request = null;
						}
					}
				}

				// A Cancel result drops the request even after a redirect rewrite. The callback
				// passed is always null.
				if (client.RequestHandler.HandleBeforeResourceLoad(this, frame, req, callback) == CefReturnValue.Cancel)
				{
					request = null;
				}

			}

			// Stores a mutable copy so later callbacks for this identifier see the request WebKit
			// actually sends.
			if(request != null){
				if(!(request is NSMutableUrlRequest)) {
					request = (NSMutableUrlRequest)request.MutableCopy();
				}
				requestsByIdentifier[identifier] = request;
			}
			return request;
		}

		private void OnReceivedResponse(object sender, WebResourceReceivedResponseEventArgs e)
		{
			CefUtility.WriteLine(string.Format("OnReceivedResponse({0}, {1})",
				e.Identifier,
				Url(e.DataSource.WebFrame)));

			// Stored before the handler check, so the failure and finish handlers can report it
			// even without a request handler.
			responsesByIdentifier[e.Identifier] = e.ResponseReceived;

			if (client.RequestHandler != null) {
				var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);
				NSUrlRequest nsRequest;
				// No response notification is sent when the identifier's request was not recorded.
				if(!requestsByIdentifier.TryGetValue(e.Identifier, out nsRequest)) return;
				var request = CefRequest.FromNative(nsRequest, frame);
				var response = CefResponse.FromNative(e.ResponseReceived as NSHttpUrlResponse);

				client.RequestHandler.HandleResourceResponse(this, frame, request, response);
			}
		}

		private void OnFailedLoading(object sender, WebResourceErrorEventArgs e)
		{
			CefUtility.WriteLine(string.Format("OnFailedLoading({0})",
				e.Identifier));

			if (client.RequestHandler != null) {
				requestsByIdentifier.TryGetValue(e.Identifier, out var req);
				responsesByIdentifier.TryGetValue(e.Identifier, out var resp);

				var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);
				var request = CefRequest.FromNative(req, frame);
				var response = CefResponse.FromNative(resp as NSHttpUrlResponse);

				// Reports status Failed and the expected length, or -1 when no response was
				// stored.
				client.RequestHandler.HandleResourceLoadComplete(this, frame, request, response, CefUrlRequestStatus.Failed, resp?.ExpectedContentLength ?? -1);
			}

			// Clearing both maps here and in OnFinishedLoading is what keeps them from growing
			// across loads.
			responsesByIdentifier.Remove(e.Identifier);
			requestsByIdentifier.Remove(e.Identifier);
		}

		private void OnFinishedLoading(object sender, WebResourceCompletedEventArgs e)
		{
			CefUtility.WriteLine(string.Format("OnFinishedLoading({0})", e.Identifier));
			// The view's own finished-loading logic runs before the client hears about it.
			webView.OnFinishedLoadingInternal(e);

			if (client.RequestHandler != null) {
				requestsByIdentifier.TryGetValue(e.Identifier, out var req);
				responsesByIdentifier.TryGetValue(e.Identifier, out var resp);

				var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);
				var request = CefRequest.FromNative(req, frame);
				var response = CefResponse.FromNative(resp as NSHttpUrlResponse);

				client.RequestHandler.HandleResourceLoadComplete(this, frame, request, response, CefUrlRequestStatus.Success, resp?.ExpectedContentLength ?? -1);
			}

			responsesByIdentifier.Remove(e.Identifier);
			requestsByIdentifier.Remove(e.Identifier);
		}

		/// <summary>
		/// Cancellation sources are checked in order and later ones are skipped once one cancels:
		/// editable-view link clicks, then the render process handler, then the request handler.
		/// </summary>
		private void DecidePolicyForNavigation(object sender, WebNavigationPolicyEventArgs e)
		{
			var frame = CefFrame.FromNative(e.Frame, this);

			var request = new CefRequest(e.Request);
			var navigationType = e.GetNavigationType();
			request.TransitionType = navigationType.ToCefTransitionType();

			// A redirect is assumed when the original URL in the action info differs from the
			// request URL; both null counts as equal.
			var isRedirect = !Equals(e.ActionInformation["WebActionOriginalURLKey"] as NSUrl, e.Request?.Url);

			// Keeps only the high 16 device-independent modifier bits, so a Shift press that also
			// sets a low device-specific bit still equals ShiftKeyMask exactly.
			long keyMask = 0xFFFF0000;
			var modifiers = (long?)(e.ActionInformation["WebActionModifierFlagsKey"] as NSNumber)?.UInt64Value;
			var eventFlags = (NSEventModifierMask)(keyMask & (modifiers ?? 0));

			var cancel = false;


			// In an editable view, clicking a link does not navigate unless the only modifier held
			// is Shift.
			cancel |= webView.Editable && navigationType == WebNavigationType.LinkClicked && (eventFlags != NSEventModifierMask.ShiftKeyMask);
			var rph = GetRenderProcessHandler();
			if (!cancel && rph != null)
			{
				cancel |= rph.onBeforeNavigation(this, frame, request, e.GetCefNavigationType(), isRedirect);
			}

			if (!cancel && client.RequestHandler != null)
			{
				cancel |= client.RequestHandler.HandleBeforeBrowse(this, frame, request, navigationType == WebNavigationType.LinkClicked, isRedirect);
			}

			if (cancel)
			{
				WebPolicyDelegate.DecideIgnore(e.DecisionToken);
				return;
			}
			WebPolicyDelegate.DecideUse(e.DecisionToken);
		}

		/// <summary>
		/// Only the life-span handler can veto the new window; with no handler the policy is always
		/// Use.
		/// </summary>
		private void DecidePolicyForNewWindow(WebView webView, WebNewWindowPolicyEventArgs e)
		{
			// fired if a link specifies a target window that doesn't exist
			var cancel = false;

			if (!cancel && client.LifeSpanHandler != null)
			{
				cancel |= client.LifeSpanHandler.HandleBeforePopup(this, e);
			}

			if(cancel){
				WebPolicyDelegate.DecideIgnore(e.DecisionToken);
			}else{
				WebPolicyDelegate.DecideUse(e.DecisionToken);
			}
		}

		/// <summary>
		/// Forwards only to frames registered in the frames dictionary; other frames are ignored.
		/// </summary>
		private void WebViewClearedWindowObject(object sender, WebFrameScriptFrameEventArgs e)
		{
			CefUtility.WriteLine("CefBrowser.WebViewClearedWindowObject(" + Url(e.ForFrame) + ")");

			var frameId = e.ForFrame.Handle.ToInt64();
			CefFrame frame;
			if (frames.TryGetValue(frameId, out frame))
			{
				frame.WebViewClearedWindowObject(sender, e);
			}
		}

		internal void WebViewDidCreateJavaScriptContext(object sender, WebFrameJavaScriptContextEventArgs e)
		{
						// Treats creation of a JavaScript context like a cleared window object,
						// passing the frame's window script object.
						WebViewClearedWindowObject(sender, new WebFrameScriptFrameEventArgs(e.Frame.WindowObject, e.Frame));
		}

		private void WebViewStartedProvisionalLoad(object sender, WebFrameEventArgs e)
		{
			CefUtility.WriteLine("CefBrowser.WebViewStartedProvisionalLoad(" + Url(e.ForFrame) + ")");

			var frameId = e.ForFrame.Handle.ToInt64();
			CefFrame frame;
			if (frames.TryGetValue(frameId, out frame))
			{
				frame.WebViewStartedProvisionalLoad(sender, e);
			}
		}

		private void WebViewCommitedLoad(object sender, WebFrameEventArgs e)
		{
			CefUtility.WriteLine("CefBrowser.WebViewCommitedLoad(" + Url(e.ForFrame) + ")");
			webView.OnCommittedLoadInternal(e);
			if (client.LoadHandler != null)
			{
				// Load start is reported when the frame commits, not when provisional loading
				// begins, and always as an explicit transition.
				client.LoadHandler.HandleLoadStart(this, webView, e.ForFrame, CefTransitionType.Explicit);
			}
		}

		internal void WebViewFinishedLoad(object sender, WebFrameEventArgs e)
		{
			CefUtility.WriteLine("# CefBrowser.WebViewFinishedLoad(" + FrameIdent(e.ForFrame) + "," + Url(e.ForFrame) + ")");
			webView.OnFinishedLoadInternal(e);
			if (client.LoadHandler != null)
			{
				client.LoadHandler.HandleLoadEnd(this, webView, e.ForFrame);
			}
		}

		private void WebViewFailedLoadWithError(object sender, WebFrameErrorEventArgs e)
		{
			CefUtility.WriteLine("# CefBrowser.WebViewFailedLoadWithError(" + FrameIdent(e.ForFrame) + ", " + Url(e.ForFrame) + ")");

			if (client.LoadHandler != null)
			{
				// The client gets the error first and then HandleLoadEnd, the same end
				// notification as a successful load.
				client.LoadHandler.HandleLoadError(this, webView, e.ForFrame, (int)e.Error.Code);
			}

			if (client.LoadHandler != null)
			{
				client.LoadHandler.HandleLoadEnd(this, webView, e.ForFrame);
			}
		}

		private void WebViewWillCloseFrame(object sender, WebFrameEventArgs e)
		{
			CefUtility.WriteLine("# CefBrowser.WebViewWillCloseFrame(" + FrameIdent(e.ForFrame) + ", Url(" + Url(e.ForFrame) +  ")");

			CefFrame frame;
			var frameId = e.ForFrame.Handle.ToInt64();
			frames.TryGetValue(frameId, out frame);
		}


		private void WebViewReceivedTitle(object sender, WebFrameTitleEventArgs e)
		{
			if(client.DisplayHandler != null){
				client.DisplayHandler.onTitleChange(this, e.Title);
			}
		}

		DateTime UIGetContextMenuItemsLastInvoked = DateTime.MinValue;

		/// <summary>
		/// Returning null when called within 0.3 s of the previous call drops repeated menu
		/// requests. With no context-menu handler the default items are used unchanged. Otherwise
		/// the handler fills an empty model that becomes the menu.
		/// </summary>
		internal NSMenuItem[] WebViewUIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
		{
			if(InvokedTooEarly(ref UIGetContextMenuItemsLastInvoked))
return null;

			var handler = client.ContextMenuHandler;
			if(handler == null) {
				return defaultMenuItems;
			}

			var model = new CefMenuModel();
			// The clicked element's frame is read from the element dictionary under the
			// WebElementFrame key.
			var frame = CefFrame.FromNative((WebFrame)forElement[(NSString)"WebElementFrame"], this);
			var parms = new CefContextMenuParams(sender, frame, forElement);

			handler.OnBeforeContextMenuInternal(this, frame, parms, model);


			return model.ToNSMenuItems();
		}

		/// <summary>
		/// The timestamp updates even when the call is too early. Calls at 0 s, 0.2 s and 0.6 s
		/// return false, true and false, because 0.6 − 0.2 is 0.4 s.
		/// </summary>
		bool InvokedTooEarly(ref DateTime lastInvoked, double minimumDelay = 0.3)
		{
			var now = DateTime.Now;
			var result = (now - lastInvoked) < TimeSpan.FromSeconds(minimumDelay);
			lastInvoked = now;
			return result;
		}

		/// <summary>
		/// Created lazily, once per browser, as a new instance of the same runtime type as the
		/// app's handler; that type needs a public parameterless constructor.
		/// </summary>
		internal CefRenderProcessHandler GetRenderProcessHandler()
		{
			if (renderProcessHandler == null)
			{
				var handlerType = CefApp.Instance.RenderProcessHandler.GetType();
				renderProcessHandler = (CefRenderProcessHandler)Activator.CreateInstance(handlerType);
			}

			return renderProcessHandler;
		}

		// ----- Utility Methods --------------------------------------------

		private static string FrameIdent(WebFrame f)
		{
			return f.Handle.ToInt64().ToString();
		}

		private static string Url(WebFrame f)
		{
			// Any missing link in the frame-to-URL chain gives an empty string, so log lines never
			// fail on null.
			return (f?.DataSource?.Request?.Url?.AbsoluteString) ?? "";
		}

		#region IDisposable Support
		private bool disposedValue = false;

		void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion
	}

	/// <summary>
	/// Routes WebKit's context-menu request to the browser that owns this delegate.
	/// </summary>
	internal class CefWebViewUIDelegate : WebUIDelegate
	{
		CefBrowser browser;
		public CefWebViewUIDelegate (CefBrowser browser) : base ()
		{
			this.browser = browser;
		}

		public override NSMenuItem[] UIGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
		{
			return browser.WebViewUIGetContextMenuItems (sender, forElement, defaultMenuItems);
		}
	}

	/// <summary>
	/// Implements WebKit editing-delegate selectors through Export attributes. Returning true from
	/// a command means it was handled here, and false lets the WebView run its default action.
	/// </summary>
	internal class CefWebViewEditingDelegate : NSObject
	{
		CefBrowser browser;
		public CefWebViewEditingDelegate (CefBrowser browser) : base ()
		{
			this.browser = browser;
		}
		/// <summary>
		/// Tab indents list items, Backtab and Escape become key presses sent to the superview
		/// handle, and arrows scroll read-only views. Cut, copy and non-RTF paste become WM_CUT,
		/// WM_COPY and WM_PASTE messages. An RTF paste, or any exception, falls through to false
		/// and the default behaviour.
		/// </summary>
		[Export ("webView:doCommandBySelector:")]
		public virtual bool DoCommandBySelector(WebView webView, Selector selector)
		{
			try {
				switch(selector.Name){
				case "insertTab:":
					return InsertIndent();
				case "insertBacktab:":
					SendWmKey(GetHostHandle(), VirtualKeyShort.TAB, (IntPtr)0);
					return true;
				case "cancelOperation:":
					SendWmKey(GetHostHandle(), VirtualKeyShort.ESCAPE, (IntPtr)0);
					return true;
				case "moveDown:":
					return MoveDown();
				case "moveUp:":
					return MoveUp();
				case "moveLeft:":
					return MoveLeft();
				case "moveRight:":
					return MoveRight();
				case "cut:":
					Win32.SendMessage(GetHostHandle(), (uint)WM.CUT, IntPtr.Zero, IntPtr.Zero);
					return true;
				case "copy:":
					Win32.SendMessage(GetHostHandle(), (uint)WM.COPY, IntPtr.Zero, IntPtr.Zero);
					return true;
				case "paste:":
					if (!IsPastingRtf()){
						Win32.SendMessage(GetHostHandle(), (uint)WM.PASTE, IntPtr.Zero, IntPtr.Zero);
						return true;
					}
					break;
				}
			} catch(Exception ex) {
				CefUtility.WriteLine(string.Format("Exception in CefWebViewEditingDelegate.DoCommandBySelector({0}): {1}", selector.Name, ex));
			}
			return false;
		}
		bool IsPastingRtf()
		{
			return System.Windows.Forms.Clipboard.GetDataObject()?.GetDataPresent("Rich Text Format") ?? false;
		}
		/// <summary>
		/// Blocks selection changes while the button in bit 1 of the pressed-button mask is down; a
		/// mask of 3 gives 3 &amp; 2 = 2, so false.
		/// </summary>
		[Export ("webView:shouldChangeSelectedDOMRange:toDOMRange:affinity:stillSelecting:")]
		public virtual bool WebViewShouldChangeSelectedDOMRange (WebView webView, DomRange range, DomRange proposedRange, NSSelectionAffinity affinity, bool stillSelecting)
		{
			// If holding scroll wheel, no data is actually dragged or changed
			return (nuint)0 == ((nuint)2 & NSEvent.CurrentPressedMouseButtons);
		}
		/// <summary>
		/// In editable views the arrow keeps its default caret behaviour; otherwise the view
		/// scrolls up one line.
		/// </summary>
		public virtual bool MoveUp()
		{
			if (browser.webView.Editable) return false;
			browser.webView.TryToPerformwith(new ObjCRuntime.Selector("scrollLineUp:"), null);
			return true;
		}
		public virtual bool MoveDown()
		{
			if (browser.webView.Editable) return false;
			browser.webView.TryToPerformwith(new ObjCRuntime.Selector("scrollLineDown:"), null);
			return true;
		}
		/// <summary>
		/// Sends a synthetic horizontal scroll-wheel event with delta 1 to the window's first
		/// responder; if there is no window or responder, nothing scrolls but true is still
		/// returned.
		/// </summary>
		public virtual bool MoveLeft()
		{
			if (browser.webView.Editable) return false;
			var evt = new ScrollWheelEvent(browser.webView, 1, 0);
			browser.webView.Window?.FirstResponder?.ScrollWheel(evt);
			return true;
		}
		public virtual bool MoveRight()
		{
			if (browser.webView.Editable) return false;
			var evt = new ScrollWheelEvent(browser.webView, -1, 0);
			browser.webView.Window?.FirstResponder?.ScrollWheel(evt);
			return true;
		}
		/// <summary>
		/// Sends a key-down and key-up pair so the receiver sees one complete key press.
		/// </summary>
		public virtual void SendWmKey(nint handle, VirtualKeyShort key, nint lParam)
		{
			Win32.SendMessage(handle, (uint)WM.KEYDOWN, (IntPtr)key, lParam);
			Win32.SendMessage(handle, (uint)WM.KEYUP, (IntPtr)key, lParam);
		}
		/// <summary>
		/// The script climbs from the selection anchor to the nearest LI ancestor and indents it.
		/// Without one the function returns undefined, the result is not an NSNumber, and false
		/// lets the Tab keep its default behaviour.
		/// </summary>
		public virtual bool InsertIndent()
		{
			var script = @"(function() { var node = document.getSelection().anchorNode; while (node) { if (node.nodeName == 'LI') { document.execCommand('indent'); return true; } node = node.parentNode; } })()";
			var result = browser.webView.WindowScriptObject.EvaluateWebScript(script) as NSNumber;
			return result?.BoolValue ?? false;
		}
		/// <summary>
		/// The superview's native handle is the target of the Win32 messages; with no superview it
		/// is zero.
		/// </summary>
		public virtual nint GetHostHandle()
		{
			var superview = browser.webView.Superview;
			return superview?.Handle ?? default(nint);
		}
	}
}

/*
 * Hosts a browser built on a web view on macOS behind a browser-host API. Static CreateBrowser
 * builds a host and a CefBrowser, then defers the lifespan callback and the first page load to the
 * main thread. Zoom runs JavaScript against document.body.style.zoom, and find and spell-check
 * drive the web view's selection. Printing configures NSPrintInfo, adds an accessory panel and
 * replaces drawPageBorderWithSize: on the frame's document view so a header and date are drawn on
 * each page. Print options travel from the callback's Options dictionary into the print info
 * dictionary, where the accessory controller reads and toggles them.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using WebKit;
using System.IO;
using ObjCRuntime;
using System.Globalization;
using System.Collections.Generic;
using PrintCore;
using MacApi.PrintCore;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Xilium.CefGlue {

    /// <summary>
    /// Holds the page layout settings used when printing, alongside the browser. A host made with
    /// the parameterless constructor has no browser until CreateBrowser assigns one.
    /// </summary>
    public sealed unsafe class CefBrowserHost : IDisposable {
        internal CefBrowser browser;
        /// <summary>
        /// Only stored and returned by the windowless frame-rate accessors; defaults to 25.
        /// </summary>
        internal int frameRate = 25;
        /// <summary>
        /// True runs the print panel as a modal dialog through RunOperation. False attaches it as a
        /// sheet to the key window and reports the result through PrintDelegate.
        /// </summary>
        internal bool usePrintDialogInsteadOfSheet = true;
        /// <summary>
        /// Point size of the system font used for the printed title and date.
        /// </summary>
        internal int headerFontSize = 8;
        /// <summary>
        /// Insets from the paper edge that bound the header area; they are multiplied by the same
        /// fixed scale as contentMargin before use.
        /// </summary>
        internal Padding outerMargin = new Padding(5,5,5,5);
        /// <summary>
        /// Page margins for printed content; each side is multiplied by a fixed scale, so Left 10
        /// becomes about 29.4 and Top 15 about 44.1.
        /// </summary>
        internal Padding contentMargin = new Padding(10, 15, 10, 15);
        /// <summary>
        /// Selection start recorded on the first alt-key spell-check pass; RecheckAsync stops once
        /// the selection comes back to it.
        /// </summary>
        DomRange firstRange;

        #region Ctors

        public CefBrowserHost() {
        }

        /// <summary>
        /// Used when the browser already exists; the other constructor leaves browser null until
        /// CreateBrowser sets it.
        /// </summary>
        internal CefBrowserHost(CefBrowser browser) {
            this.browser = browser;
        }

        #endregion Ctors

        #region CreateBrowser

        #region string url

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url) {
            CreateBrowser(windowInfo, client, settings, url, null);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefRequestContext requestContext) {
            var host = new CefBrowserHost();
            // Substituting an empty client means client.LifeSpanHandler below, and later client
            // lookups, never see a null client.
            client = client ?? new DummyClient();

            var browser = new CefBrowser(host, client, windowInfo, settings, requestContext);
            // The browser gets the host in its constructor and the host gets the browser here,
            // linking them both ways.
            host.browser = browser;

            var lifeSpanHandler = client.LifeSpanHandler;
            if (lifeSpanHandler != null) {
                // Queued on the main thread rather than run inline; the first page load below is
                // queued after it.
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
                    lifeSpanHandler.HandleAfterCreated(browser);
                });
            }
            // Only null skips loading; the overloads without a url pass String.Empty, which still
            // queues LoadUrl with an empty string.
            if (url != null) {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
                    browser.GetMainFrame().LoadUrl(url);
                });
            }
        }

        #endregion string url

        #region Uri

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url) {
            CreateBrowser(windowInfo, client, settings, url, null);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url, CefRequestContext requestContext) {
					// A null Uri throws here on ToString before any browser is created.
					CreateBrowser(windowInfo, client, settings, url.ToString (), requestContext);
        }

        #endregion Uri

        #region empty string url

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings) {
            CreateBrowser(windowInfo, client, settings, String.Empty, null);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, CefRequestContext requestContext) {
            CreateBrowser(windowInfo, client, settings, String.Empty, requestContext);
        }

        #endregion empty string url

        #endregion CreateBrowser

        #region CreateBrowserSync

        #region string url

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url) {
            return CreateBrowserSync(windowInfo, client, settings, url, null);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefRequestContext requestContext) {
            return null;
        }

        #endregion string url

        #region Uri

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url) {
            return CreateBrowserSync(windowInfo, client, settings, url, null);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url, CefRequestContext requestContext) {
					return CreateBrowserSync(windowInfo, client, settings, url.ToString (), requestContext);
        }

        #endregion Uri

        #region empty string url

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings) {
            return CreateBrowserSync(windowInfo, client, settings, String.Empty);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, CefRequestContext requestContext) {
            return CreateBrowserSync(windowInfo, client, settings, String.Empty, requestContext);
        }

        #endregion empty string url

        #endregion CreateBrowserSync

        #region CefBrowser stuff

        public CefBrowser GetBrowser() {
            return browser;
        }

        /// <summary>
        /// Calls HandleDoClose and then HandleBeforeClose before any teardown, so handlers still
        /// see a live web view. A second call finds browser null and returns.
        /// </summary>
        public void CloseBrowser(bool forceClose = false) {
            if (browser == null) return;

            var lifeSpanHandler = browser.client.LifeSpanHandler;
            if (lifeSpanHandler != null) {
                lifeSpanHandler.HandleDoClose(browser);
                lifeSpanHandler.HandleBeforeClose(browser);
            }
            // Swapping in a client with no handlers means any callback that arrives during
            // teardown finds nothing to call.
            browser.client = new DummyClient();
            browser.UnregisterWebViewEventHandlers();
            browser.webView?.RemoveFromSuperview();
            browser.StopLoad();
            // After this, GetBrowser returns null and a repeated CloseBrowser does nothing.
            browser = null;
        }

        #endregion CefBrowser stuff

        #region Child window stuff

        public void SetFocus(bool focus) {
        }

        public void SetWindowVisibility(bool visible) {
        }

        public IntPtr GetWindowHandle() {
            return IntPtr.Zero;
        }

        public IntPtr GetOpenerWindowHandle() {
            return IntPtr.Zero;
        }

        #endregion Child window stuff

        #region Client

        public CefClient GetClient() {
            return browser.client;
        }

        #endregion Client

        #region RequestContext

        public CefRequestContext GetRequestContext() {
            return browser.requestContext;
        }

        #endregion RequestContext

        #region Zoom

        public double GetZoomLevel() {
            const string script = "document.body.style.zoom";
            var stringValue = browser.webView?.StringByEvaluatingJavaScriptFromString(script);
            var zoomLevel = 0.0;
            // A zoom factor f maps back to level log base 1.2 of f: "1.44" gives 2 and "1" gives
            // 0. Unparsable, empty or non-positive values fall through to 0.
            if (!String.IsNullOrEmpty(stringValue) && Double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out zoomLevel) && zoomLevel > 0) {
                return Math.Log(zoomLevel, 1.2);
            }
            // A page with no zoom set reports level 0.
            return 0;
        }

        public void SetZoomLevel(double value) {
            // Using http://www.w3schools.com/jsref/prop_style_zoom.asp for zooming, which is not the same as page zooming (making everything larger), this only makes the text larger.
            var zoomLevel = Math.Pow(1.2, value);
            // Level n becomes factor 1.2^n, formatted with the invariant culture so the script
            // keeps a dot as the decimal point. Level 2 writes zoom = 1.44, and level -1 writes
            // about 0.833.
            var script = "document.body.style.zoom = " + zoomLevel.ToString(CultureInfo.InvariantCulture) + ";";
            browser.webView?.StringByEvaluatingJavaScriptFromString(script);
        }

        #endregion Zoom

        #region File dialogs

        public void RunFileDialog(CefFileDialogMode mode, string title, string defaultFilePath, string[] acceptFilters, int selectedAcceptFilter, CefRunFileDialogCallback callback) {
        }

        public void StartDownload(string url) {
        }

        #endregion File dialogs

        #region Print

        public void Print() {
			// One copy and no callback, so every option comes from an empty dictionary and uses
			// its default.
			PrintWithSettings (null, null, 1, false, null);
        }

		public void Print(CefPrintCallback callback) {
			PrintWithSettings (null, null, 1, false, callback);
		}

		// NOTE: Both printer name and print-ranges are ignored for now.
		public void PrintWithSettings(string printerName, CefRange[] ranges, int copies, bool collate, CefPrintCallback callback) {
			try {
			
				// Options are read from the callback's Options property via reflection; with no
				// callback, every key below uses its default.
				var opts = callback?.GetOptions() ?? new Dictionary<string, object>();
				// Backgrounds default to off. This writes the web view's own preferences, so the
				// choice stays after printing.
				browser.webView.Preferences.ShouldPrintBackgrounds = opts.GetBool(PrintKeys.PrintBackgrounds, false);

				// SharedPrintInfo is changed directly, unlike the copy PrintToPdf makes, so
				// orientation, margins and dictionary entries set here remain on the application's
				// shared print info.
				var printInfo = NSPrintInfo.SharedPrintInfo;
				printInfo.Orientation = NSPrintingOrientation.Portrait;
				// Stores the preferences object where AccessoryViewController.PrintBackgrounds
				// looks it up to read and toggle backgrounds from the panel.
				printInfo.Dictionary [(NSString) PrintKeys.WebPreferences] = browser.webView.Preferences;

				// Headers default to on; DrawHeaderAndFooter reads this flag back from the running
				// operation's print info.
				printInfo.Dictionary.SetBool(PrintKeys.PrintHeadersAndFooters, opts.GetBool(PrintKeys.PrintHeadersAndFooters, true));

				// Same fixed scale that DrawHeaderAndFooter applies to outerMargin.
				nfloat scale = (nfloat)2.938775510204082;
				printInfo.LeftMargin = contentMargin.Left * scale;
				printInfo.TopMargin = contentMargin.Top * scale;
				printInfo.RightMargin = contentMargin.Right * scale;
				printInfo.BottomMargin = contentMargin.Bottom * scale;

				// Prints the main frame's frame view; its DocumentView is the view whose
				// page-border drawing is replaced below.
				var v = browser.GetMainFrame ().frame.FrameView;
				var op = v.GetPrintOperation(printInfo);
				var pp = op.PrintPanel;
				// Adds paper size, orientation and scaling controls to whatever options the panel
				// already shows.
				pp.Options = pp.Options
					| NSPrintPanelOptions.ShowsPaperSize
					| NSPrintPanelOptions.ShowsOrientation
					| NSPrintPanelOptions.ShowsScaling;

				// The controller shows the two checkboxes and writes their changes into the print
				// info the panel binds to it, which is how they reach the preview.
				var controller = new AccessoryViewController( opts );
				pp.AddAccessoryController( controller );

				// Captured before printing so key status can be handed back afterwards; falls back
				// to the frame view's window.
				var window = (NSApplication.SharedApplication.KeyWindow ?? v.Window);

				// Declared before the lambda and assigned in a branch below. The lambda reads it
				// only when a page border is drawn, and by then it is set.
				Swizzle<DrawPageBorderDelegate> swizzle = null;
				// Replacement for drawPageBorderWithSize:. It first calls the original
				// implementation, obtained through swizzle.Restore(), and then draws the title and
				// date over the page.
				DrawPageBorderDelegate drawPageBorder = (IntPtr instance, IntPtr selector, CGSize size) => {
					using (var unswizzle= swizzle.Restore()) {
						unswizzle.Delegate(instance, selector, size);
					}
					DrawHeaderAndFooter(size);
				};


				// Hack because NSPrintPanel does not update PDFPageView if page settings are changed. This forces an update of print options, triggering PDFPageView. :-(
				// See this thread for more discussion: https://forums.developer.apple.com/thread/16315
				controller.ForceUpdatePrintedViewAfter(1000);

				if (usePrintDialogInsteadOfSheet) {
					// In dialog mode the swizzle lives only for the synchronous RunOperation call;
					// leaving the using block disposes it once the dialog closes.
					using (swizzle = new Swizzle<DrawPageBorderDelegate>(v.DocumentView, "drawPageBorderWithSize:", drawPageBorder, false)) {
						var result = op.RunOperation();
						// Running the dialog can move key status, so the previously key window
						// takes it back before the callback is told the result.
						if (window != null) window.MakeKeyWindow();
						callback?.BeginInvoke(result);
					}
				} else {
					// In sheet mode RunOperationModal returns at once, so a using block cannot
					// scope the swizzle; PrintDelegate disposes it when the sheet finishes.
					swizzle = new Swizzle<DrawPageBorderDelegate>(v.DocumentView, "drawPageBorderWithSize:", drawPageBorder, false);

					var printDelegate = new PrintDelegate(callback, () => swizzle.Dispose());
					// Completion arrives on printOperationDidRun:success:contextInfo:, which
					// PrintDelegate exports; no context pointer is passed.
					op.RunOperationModal(window, printDelegate, new Selector(PrintDelegate.CallbackSelector), IntPtr.Zero);
				}
			} catch {
				// Any exception during setup or printing reports failure to the callback. That
				// includes a callback type without an Options property.
				callback?.BeginInvoke(false);
			}
		}

		/// <summary>
		/// Runs from the replaced border method for each page while an operation is running, so
		/// CurrentOperation is that operation.
		/// </summary>
		void DrawHeaderAndFooter(CGSize size) {
			var printOp = NSPrintOperation.CurrentOperation;
			// PrintWithSettings always sets this flag, so the default of true applies only when
			// the key is absent.
			if (printOp.PrintInfo.Dictionary.GetBool(PrintKeys.PrintHeadersAndFooters, true)) {
				string title = browser.webView.MainFrameTitle ?? String.Empty;

				CGRect imageable = printOp.PrintInfo.ImageablePageBounds;
				nfloat scale = (nfloat)2.938775510204082;
				var fullSize = printOp.PrintInfo.PaperSize;
				// The paper rectangle is shrunk by outerMargin times the scale; a margin of 5
				// becomes about 14.69 on each side.
				var fullFrame = CGRect.FromLTRB(outerMargin.Left * scale, outerMargin.Top * scale, fullSize.Width - outerMargin.Right * scale, fullSize.Height - outerMargin.Bottom * scale);
				// The text area is the part of the imageable bounds that also lies inside that
				// shrunk paper frame.
				imageable.Intersect (fullFrame);
				var fmt = (NSMutableParagraphStyle) NSParagraphStyle.Default.MutableCopy();
				fmt.Alignment = NSTextAlignment.Center;
				var strAttr = new NSDictionary(NSStringAttributeKey.ParagraphStyle, fmt, NSStringAttributeKey.Font, NSFont.SystemFontOfSize(headerFontSize));
				var r = new CGRect(imageable.Location, imageable.Size);

				// The title is drawn centred in r. The date is then drawn in the same rectangle
				// after fmt's alignment is changed to left.
				title.DrawInRect (r, strAttr);

				var t = DateTimeUtility.ToString(DateTime.Now, "d");

				fmt.Alignment = NSTextAlignment.Left;
				t.DrawInRect (r, strAttr);
			}
		}

		/// <summary>
		/// Keys shared by the callback's option dictionary and the NSPrintInfo dictionary, so one
		/// name addresses the same setting in both.
		/// </summary>
		internal static class PrintKeys {
			public const string WebPreferences = "WebPreferences";
			public const string PrintBackgrounds = "PrintBackgrounds";
			public const string PrintHeadersAndFooters = "PrintHeadersAndFooters";
		}

		/// <summary>
		/// Signature of the native drawPageBorderWithSize: implementation: the receiver, the
		/// selector, then the page size.
		/// </summary>
		delegate void DrawPageBorderDelegate(IntPtr instance, IntPtr selector, CGSize size);

		/// <summary>
		/// Receives the sheet-mode print completion, forwards success to the callback, then runs
		/// the completion action, which disposes the swizzle.
		/// </summary>
		internal class PrintDelegate : NSObject {
			CefPrintCallback callback;
			Action completionHandler;
			public PrintDelegate(CefPrintCallback callback, Action completionHandler) {
				this.callback = callback;
				this.completionHandler = completionHandler;
				// The static list holds a managed reference to each delegate while its sheet is
				// open; the completion method removes it.
				instances.Add(this);
			}

			public const string CallbackSelector = "printOperationDidRun:success:contextInfo:";

			[Export(CallbackSelector)]
			public void PrintDidRunWithContext(IntPtr printOperation, bool success, IntPtr contextInfo) {
				callback?.HandlePrintFinished(success);
				instances.Remove(this);
				completionHandler?.Invoke();
			}
			static List<PrintDelegate> instances = new List<PrintDelegate>();
		}

		/// <summary>
		/// Print panel accessory with two checkboxes tied to the print info. The panel watches the
		/// key paths the controller lists and refreshes its preview when they change.
		/// </summary>
		class AccessoryViewController : NSViewController, INSPrintPanelAccessorizing {
			static readonly CGSize defaultViewSize = new CGSize(200, 80);
			/// <summary>
			/// Evaluated on every access. When RepresentedObject is an NSPrintInfo, its dictionary
			/// is used; otherwise each access returns a new empty dictionary, so writes made then
			/// are not kept.
			/// </summary>
			NSDictionary d => (this.RepresentedObject as NSPrintInfo)?.Dictionary ?? new NSMutableDictionary();
			Dictionary<string, object> options;
			NSButton headers;
			NSButton backgrounds;

			public AccessoryViewController(NSCoder coder) : base(coder) {
			}

			public AccessoryViewController(Dictionary<string, object> options) : base((string) null, (NSBundle) null) {
				// The accessory title is the bundle name, with a fixed fallback when the bundle or
				// its name entry is missing.
				this.Title = (NSBundle.MainBundle?.InfoDictionary["CFBundleName"] as NSString)?.ToString() ?? "Sample Mail";
				this.options = options;
			}

			public override void LoadView() {
				// Vertical stack, 200 by 80, holding the two switches aligned to the leading edge.
				var view = new NSStackView(new CGRect(CGPoint.Empty, defaultViewSize));
				view.Orientation = NSUserInterfaceLayoutOrientation.Vertical;
				view.Alignment = NSLayoutAttribute.Leading;

				view.Distribution = NSStackViewDistribution.GravityAreas;

				var headers = new NSButton();
				headers.SetButtonType(NSButtonType.Switch);
				// Labels come from the options under the LocalizedLabel keys, with English
				// defaults.
				headers.Title = options.GetString("PrintHeadersAndFootersLocalizedLabel", "Print Headers and Footers");
				// Initial state comes from the callback options, not from the print info.
				headers.State = options.GetBool(PrintKeys.PrintHeadersAndFooters, true) ? NSCellStateValue.On : NSCellStateValue.Off;
				headers.Action = new Selector(printHeadersAndFootersDidChangeSel);
				headers.Target = this;
				// Kept in a field so the action handler can read the button's state.
				view.AddView(this.headers = headers, NSStackViewGravity.Leading);

				var backgrounds = new NSButton();
				backgrounds.SetButtonType(NSButtonType.Switch);
				backgrounds.Title = options.GetString("PrintBackgroundsLocalizedLabel", "Print Backgrounds");
				// Defaults to off, as PrintWithSettings does for the real background setting.
				backgrounds.State = options.GetBool(PrintKeys.PrintBackgrounds, false) ? NSCellStateValue.On : NSCellStateValue.Off;
				backgrounds.Action = new Selector(printBackgroundsDidChangeSel);
				backgrounds.Target = this;
				view.AddView(this.backgrounds = backgrounds, NSStackViewGravity.Leading);

				this.View = view;
			}

			// Hack because NSPrintPanel does not update PDFPageView if page settings are changed. This forces an update of print options, triggering PDFPageView. :-(
			// See this thread for more discussion: https://forums.developer.apple.com/thread/16315
			public void ForceUpdatePrintedViewAfter(int delay) {
				// The continuation can run off the main thread after delay milliseconds, which is
				// why ForceUpdatePrintedViewSafe hops to the main thread.
				Task.Delay( delay ).ContinueWith( _ => ForceUpdatePrintedViewSafe() );
			}

			void ForceUpdatePrintedViewSafe() {
				NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
					// Two toggles leave the value as it was but send two change notifications for
					// a key the panel watches, which prompts a preview refresh.
					this.PrintHeadersAndFooters = !this.PrintHeadersAndFooters;
					this.PrintHeadersAndFooters = !this.PrintHeadersAndFooters;
				});
			}


			/// <summary>
			/// Adds no entries to the panel's summary.
			/// </summary>
			public NSDictionary[] LocalizedSummaryItems() => new NSDictionary[0];

			NSSet INSPrintPanelAccessorizing.KeyPathsForValuesAffectingPreview() {
				// Lists both property key paths, so a change from either checkbox updates the
				// preview.
				return new NSSet<NSString>((NSString)printHeadersAndFootersSel, (NSString)printBackgroundsSel);
			}

			const string printBackgroundsDidChangeSel = "printBackgroundsDidChange:";
			[Export(printBackgroundsDidChangeSel)]
			public void PrintBackgroundsDidChange(NSObject sender) {
				// A checked box maps to true, and the setter writes it through to the
				// WebPreferences in the print info.
				this.PrintBackgrounds = backgrounds.State == NSCellStateValue.On;
			}

			const string printHeadersAndFootersDidChangeSel = "printHeadersAndFootersDidChange:";
			[Export(printHeadersAndFootersDidChangeSel)]
			public void PrintHeadersAndFootersDidChange(NSObject sender) {
				// A checked box maps to true, and the setter stores it in the print info
				// dictionary.
				this.PrintHeadersAndFooters = headers.State == NSCellStateValue.On;
			}

			const string printHeadersAndFootersSel = "printHeadersAndFooters";
			[Export(printHeadersAndFootersSel)]
			public virtual bool PrintHeadersAndFooters {
				get {
					// Reads the flag that PrintWithSettings stored in the print info. The default
					// here is false, while DrawHeaderAndFooter defaults to true.
					return d.GetBool(PrintKeys.PrintHeadersAndFooters, false);
				}
				set {
					// WillChangeValue and DidChangeValue bracket the write so key-value observers,
					// including the panel, see the change.
					this.WillChangeValue(printHeadersAndFootersSel);
					d.SetBool(PrintKeys.PrintHeadersAndFooters, value);
					this.DidChangeValue(printHeadersAndFootersSel);
				}
			}

			const string printBackgroundsSel = "printBackgrounds";
			[Export(printBackgroundsSel)]
			public  virtual bool PrintBackgrounds {
				get {
					// Backgrounds are kept on the WebPreferences that PrintWithSettings stored in
					// the dictionary, not as a separate flag; with no such entry, the getter
					// returns false.
					if (d.TryGetValue((NSString) PrintKeys.WebPreferences, out var value)) {
						var v = value as WebPreferences;
						if (v != null) return v.ShouldPrintBackgrounds;
					}
					return false;
				}
				set {
					this.WillChangeValue(printBackgroundsSel);
					// Without a WebPreferences entry the write is dropped, but observers are still
					// notified.
					if (d.TryGetValue((NSString) PrintKeys.WebPreferences, out var entry)) {
						var v = entry as WebPreferences;
						if (v != null) v.ShouldPrintBackgrounds = value;
					}
					this.DidChangeValue(printBackgroundsSel);
				}
			}
		}
		#endregion Print

		/// <summary>
		/// Print the current browser contents.
		/// </summary>
		public void PrintWithSettings(string printerName, CefRange[] ranges) {
			try {
				// Prints with Print()'s defaults; exceptions are swallowed, so the caller gets no
				// signal of failure.
				Print();
			} catch(Exception) {
			}
		}

		public void PrintToPdf(string path, CefPdfPrintSettings settings, CefPdfPrintCallback callback) {
			// Starts true and is replaced by RunOperation's result, or set to false if any step
			// throws.
			bool success = true;
			try {
				// http://trac.wxwidgets.org/ticket/16788
				// http://stackoverflow.com/questions/3823957/silent-printing-in-os-x?lq=1
				// http://stackoverflow.com/questions/10036648/in-cocoa-how-can-i-print-nsview-with-out-displaying-print-panel
				// http://stackoverflow.com/questions/6675801/create-a-pdf-file-from-nsstring
				// http://developer.apple.com/library/mac/#documentation/cocoa/conceptual/osx2ios/GraphicsDrawing/GraphicsDrawing.html
				// http://stackoverflow.com/questions/14279084/generate-pdf-file-from-nsview
				// https://developer.apple.com/library/mac/#documentation/graphicsimaging/conceptual/drawingwithquartz2d/dq_fonts/dq_fonts.html

				var printInfo = (NSPrintInfo)NSPrintInfo.SharedPrintInfo.Copy();
				// Works on a copy of the shared print info, so these settings do not carry over
				// into later print operations.
				printInfo.Orientation = settings.Landscape ? NSPrintingOrientation.Landscape : NSPrintingOrientation.Portrait;
				// Margins are taken from settings as given, cast to float, without the scale used
				// by PrintWithSettings.
				printInfo.TopMargin = (float)settings.MarginTop;
				printInfo.BottomMargin = (float)settings.MarginBottom;
				printInfo.LeftMargin = (float)settings.MarginLeft;
				printInfo.RightMargin = (float)settings.MarginRight;
				
				var v = browser.GetMainFrame().frame.FrameView;
				
				var session = printInfo.GetPrintSession();
				var ppsettings = printInfo.GetPrintSettings();
				// Builds a file URL for path; false marks it as not a directory.
				var url = new Foundation.NSUrl(path, false);


				// Routes the output to the file at url as PDF instead of to a printer.
				session.SetDestination(ppsettings, MacApi.PrintCore.PMDestinationType.File, "application/pdf", url);

				var window = (NSApplication.SharedApplication.KeyWindow ?? v.Window);

				var op = v.GetPrintOperation(printInfo);
				// No print panel is shown; only the progress panel appears while the PDF is
				// written.
				op.ShowsPrintPanel = false;
				op.ShowsProgressPanel = true;
				success = op.RunOperation();

				if (window != null) window.MakeKeyWindow();
			} catch(Exception) {
				success = false;
			}


			if (callback != null) {
				// The callback always runs later on the main thread, with success false if any
				// step threw or the print operation failed.
				NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
					callback.HandlePdfPrintFinished( path, success);
				});
			}
		}

        internal void ClearSelection() {
 			// Sends setSelectedDOMRange:affinity: straight to the web view's native object with a
 			// nil range and affinity 0, which clears the selection.
 			IntPtr sel = Selector.GetHandle ("setSelectedDOMRange:affinity:");
					Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr (browser.webView.Handle, sel, IntPtr.Zero, IntPtr.Zero);
        }

        public void Find(int identifier, string searchText, bool forward, bool matchCase, bool findNext) {
			// A new search (findNext false) drops the current selection so matching starts over
			// instead of continuing from the last match.
			if (!findNext) ClearSelection ();
	        // Null text is searched as empty; the final true lets the search wrap around the
	        // document.
	        browser.webView.Search (searchText??String.Empty, forward, matchCase, true);
        }

        public void StopFinding(bool clearSelection) {
			// With clearSelection false, nothing happens.
			if (clearSelection) ClearSelection ();
        }

        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt) {
        }

        public void CloseDevTools() {
        }

        public void GetNavigationEntries(CefNavigationEntryVisitor visitor, bool currentOnly) {
        }

        public void SetMouseCursorChangeDisabled(bool disabled) {
        }

        public bool IsMouseCursorChangeDisabled {
            get {
                return false;
            }
        }

        public void ReplaceMisspelling(string word) {
        }

        public void AddWordToDictionary(string word) {
        }

        public void Recheck() {
            // There is nothing to check without a loaded document or with continuous spell-check
            // turned off.
            if (browser?.webView?.MainFrameDocument == null) {
                return;
            }

            if (!browser.webView.ContinuousSpellCheckingEnabled) {
                return;
            }

            // Brute-force: Disable and re-enable continuous spell-check if alt-key is pressed.
            if ((NSEvent.CurrentModifierFlags & NSEventModifierMask.AlternateKeyMask) != 0) {
                browser.webView.ContinuousSpellCheckingEnabled = false;
                browser.webView.ContinuousSpellCheckingEnabled = true;

                // Clearing firstRange makes the first queued pass record its selection as the
                // loop's stopping point.
                firstRange = null;
                RecheckAsync();
            } else {
                // Without the modifier, a single call moves to the next misspelling and selects
                // it.
                browser.webView.CheckSpelling(browser.webView);
            }
        }

        /// <summary>
        /// Steps through misspellings one main-thread pass at a time until the selection comes back
        /// to where it started, or until there is no selection. When firstRange is null, a second
        /// pass is also queued after it is set.
        /// </summary>
        void RecheckAsync() {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
                browser.webView.CheckSpelling(browser.webView);
                var curRange = browser.webView.SelectedDomRange;
                // No selection means no misspelling was found, which ends the loop.
                if (curRange == null) return;
                if (firstRange == null) {
                    firstRange = curRange;
                    RecheckAsync();
                }
                // Trace: pass one sets firstRange to selection A and queues pass two, and here A
                // matches A, so nothing more is queued. Pass two selects B, which differs, so it
                // queues pass three. The loop ends on the pass whose selection starts where A did.
                if (firstRange.StartContainer != curRange.StartContainer || firstRange.StartOffset != curRange.StartOffset) {
                    RecheckAsync();
                }
            });
        }

        public int GetMisspelledCount() {
            return 0;
        }

        public bool IsWindowRenderingDisabled {
            get {
                return false;
            }
        }

        public void WasResized() {
        }

        public void WasHidden(bool hidden) {
        }

        public void NotifyScreenInfoChanged() {
        }

        public void Invalidate(CefPaintElementType type) {
        }

        public void SendKeyEvent(CefKeyEvent keyEvent) {
        }

        public void SendMouseClickEvent(CefMouseEvent @event, CefMouseButtonType type, bool mouseUp, int clickCount) {
        }

        public void SendMouseMoveEvent(CefMouseEvent @event, bool mouseLeave) {
        }

        public void SendMouseWheelEvent(CefMouseEvent @event, int deltaX, int deltaY) {
        }

        public void SendFocusEvent(bool setFocus) {
        }

        public void SendCaptureLostEvent() {
        }

        public void NotifyMoveOrResizeStarted() {
        }

        public int GetWindowlessFrameRate() {
            return frameRate;
        }

        public void SetWindowlessFrameRate(int frameRate) {
            this.frameRate = frameRate;
        }

        public IntPtr GetNSTextInputContext() {
            return IntPtr.Zero;
        }

        public void HandleKeyEventBeforeTextInputClient(IntPtr keyEvent) {
        }

        public void HandleKeyEventAfterTextInputClient(IntPtr keyEvent) {
        }

        public void DragTargetDragEnter(CefDragData dragData, CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps) {
        }

        public void DragTargetDragOver(CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps) {
        }

        public void DragTargetDragLeave() {
        }

        public void DragTargetDrop(CefMouseEvent mouseEvent) {
        }

        public void DragSourceEndedAt(int x, int y, CefDragOperationsMask op) {
        }

        public void DragSourceSystemDragEnded() {
        }

        public void AddVisitedUrl(string url) {
        }

        public CefWebView GetWebView() {
            return browser.webView;
        }

        #region Dispose

        bool disposedValue = false;
        void Dispose(bool disposing) {
            if (!disposedValue) {
                disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(true);
        }

        #endregion Dispose

        /// <summary>
        /// Client with no overrides, used when none is supplied and after CloseBrowser.
        /// </summary>
        private class DummyClient: CefClient {
        }
	}

	/// <summary>
	/// Helpers for the print code that read the callback's options and typed values from managed
	/// and native dictionaries.
	/// </summary>
	internal static class Extension {
		public static Dictionary<string, object> GetOptions(this CefPrintCallback callback) {
			// Uses reflection on the callback's runtime type. A missing Options property makes
			// GetProperty return null and the GetValue call throw; a value that is not a
			// dictionary gives an empty dictionary.
			var d = callback.GetType().GetProperty("Options").GetValue(callback, null) as Dictionary<string, object>;
			return d ?? new Dictionary<string, object>();
		}

		public static bool GetBool(this Dictionary<string, object> d, string key, bool defaultValue) {
			// Only a boxed bool counts; a string "true" or a number yields the default.
			if (d.TryGetValue(key, out object value) && value is bool) {
				return (bool) value;
			} else {
				return defaultValue;
			}
		}

		public static string GetString(this Dictionary<string, object> d, string key, string defaultValue) {
			if (d.TryGetValue(key, out object value)) {
				// Values that are not strings fall back to the default, as does a missing key.
				var v = value as string;
				if (v != null) return v;
			}
			return defaultValue;
		}

		public static bool GetBool(this NSDictionary d, string key, bool defaultValue) {
			if (d.TryGetValue((NSString) key, out var value)) {
				// Values are expected as NSNumber, which is how SetBool writes them; anything else
				// gives the default.
				var v = value as NSNumber;
				if (v != null) return v.BoolValue;
			}
			return defaultValue;
		}

		public static void SetBool(this NSDictionary d, string key, bool value) {
			// Stores the flag as an NSNumber through key-value coding on the dictionary.
			d.SetValueForKey(NSNumber.FromBoolean(value), (NSString) key);
		}
	}
}

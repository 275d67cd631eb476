/*
 * AppKit helpers for WebKit views. Two of them send Objective-C messages only when the receiver
 * responds to the selector, and one pushes a scroller size down a view tree. Another fakes a short
 * precise-scroll gesture by feeding synthesized scroll-wheel events through the window on a timer;
 * because that timer is a single static field, only one emulated scroll runs at a time across all
 * views.
 */
using AppKit;
using Foundation;
using System;
using ObjCRuntime;
using WebKit;
using System.Collections.Generic;
using CoreGraphics;
using MacApi;

namespace Xilium.CefGlue
{
	public static class WebViewExtensions
	{
		public static void SetEditableLinkBehavior(this WebPreferences preferences, WebKitEditableLinkBehavior behavior)
		{
			var selector = new Selector ("setEditableLinkBehavior:");
			if (preferences.RespondsToSelector(selector))
				LibObjc.void_objc_msgSend_Int(preferences.Handle, selector.Handle, (Int32)behavior);
		}

		public static void StopLoading (this WebView webView, NSObject sender)
		{
			var selector = new Selector ("stopLoading:");
			if (webView.RespondsToSelector(selector))
				LibObjc.void_objc_msgSend_IntPtr (webView.Handle, selector.Handle, sender != null ? sender.Handle : IntPtr.Zero);
		}

		/// <summary>
		/// Recurses through every subview; a scroll view with no scroller gets a new NSScroller
		/// first, so afterward each scroll view has both scrollers at the given size.
		/// </summary>
		public static void ApplyScrollerSize (this NSView view, NSControlSize value)
		{
			var scrollView = view as NSScrollView;
			if (scrollView != null)
			{
				(scrollView.VerticalScroller 	?? (scrollView.VerticalScroller 	= new NSScroller())).ControlSize = value;
				(scrollView.HorizontalScroller	?? (scrollView.HorizontalScroller 	= new NSScroller())).ControlSize = value;
			}
			if (view != null)
			foreach (var v in view.Subviews)
			{
				if (v == null) continue;
				ApplyScrollerSize (v, value);
			}
		}

		static NSTimer smoothScrollTimer;

		public static void EmulateSmoothScroll(this WebView view, bool up, double speed = 1)
		{
			// A call made while a scroll is still running is ignored, not queued.
			if (smoothScrollTimer != null)
				return;

			var p = view.Window.MouseLocationOutsideOfEventStream;
			var pointInView = view.ConvertPointFromView (p, null);
			// The mouse location is taken in window coordinates, converted into this view and then
			// into its superview, which is the coordinate space HitTest expects.
			var pointInSuperview = view.ConvertPointToView (pointInView, view.Superview);
			var target = view.HitTest (pointInSuperview);

			var events = new List<(nfloat, NSEventPhase, NSEventPhase)> {
				( 1, NSEventPhase.Began,     NSEventPhase.None),
				(27, NSEventPhase.Changed,   NSEventPhase.None),
				(89, NSEventPhase.Changed,   NSEventPhase.None),
				(109, NSEventPhase.Changed,  NSEventPhase.None),
				(92, NSEventPhase.Changed,   NSEventPhase.None),
				(0, NSEventPhase.Ended,      NSEventPhase.None),
				(146, NSEventPhase.None,     NSEventPhase.Began),
			};

			// If no view is under the mouse, no timer starts and the call does nothing.
			if (target != null) {
				var sgn = (nfloat)(up ? -1 : 1);
				int i = 0;

				// The timer fires every 0.01 seconds and sends one entry per tick. With seven
				// entries, the eighth tick stops the timer and clears the field so a new call can
				// start. Example: with up true and speed 2, the entry 27 sends a delta of -54.
				smoothScrollTimer = NSTimer.CreateRepeatingScheduledTimer ( 0.01, (timer) => {
					if (i < events.Count) {
						var e = events [i];
						target.Send (new ScrollWheelEvent (view, 0, sgn * (nfloat)speed * e.Item1) {
							subtype = 1,
							phase = e.Item2,
							momentumPhase = e.Item3,
							locationInWindow = p,
							hasPreciseScrollingDeltas = true,
						});
					} else {
						smoothScrollTimer.Invalidate ();
						smoothScrollTimer = null;
					}
					i++;
				});
			}
		}

		private static void Send(this NSView view, ScrollWheelEvent e)
		{
			view.Window.SendEvent (e);
		}
	}
}

/*
 * Synthesizes a scroll-wheel NSEvent in managed code. The constructor fills fields from a view and
 * a delta pair, and each exported getter answers the matching Objective-C selector from those
 * fields, so native code reading the event sees these values. The event sits at the view's centre
 * and uses the same delta for plain and scrolling deltas. Fields the constructor does not set keep
 * their defaults: timestamp 0, no modifier flags, phase None and no precise deltas.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Registered under the Objective-C class name ScrollWheelEvent as a real subclass rather than
    /// a wrapper, so the runtime dispatches the exported selectors to these overrides.
    /// </summary>
    [Register(IsWrapper = false, Name = "ScrollWheelEvent")]
    class ScrollWheelEvent : NSEvent
    {
        internal double timestamp;
        internal NSWindow window;
        internal short subtype;
        internal nfloat scrollCount;
        internal nfloat deltaX;
        internal nfloat deltaY;
        internal nfloat scrollingDeltaX;
        internal nfloat scrollingDeltaY;
        internal CGPoint locationInWindow;
        internal NSEventModifierMask modifierFlags;
        internal bool hasPreciseScrollingDeltas;
        internal bool isDirectionInvertedFromDevice;
        internal NSEventPhase phase;
        internal NSEventPhase momentumPhase;

        public ScrollWheelEvent(NSView v, nfloat dx, nfloat dy)
        {
            window = v.Window;
            // dx and dy feed both the plain and the scrolling deltas, so a call with (0, -10)
            // reports -10 from deltaY and scrollingDeltaY alike.
            deltaX = dx;
            deltaY = dy;
            scrollingDeltaX = dx;
            scrollingDeltaY = dy;
            // Takes the view's bounds midpoint into window coordinates, so the event lands at the
            // view's centre. A view with no window yields a null Window, and WindowNumber then
            // throws.
            locationInWindow = v.ConvertPointToView(new CGPoint(v.Bounds.GetMidX(), v.Bounds.GetMidY()), null);
        }

        [Export("timestamp")]
        public override double Timestamp { get { return timestamp; } }
        [Export("window")]
        public override NSWindow Window { get { return window; } }
        [Export("windowNumber")]
        public override nint WindowNumber { get { return window.WindowNumber; } }
        [Export("type")]
        public override NSEventType Type { get { return NSEventType.ScrollWheel; } }
        [Export("subtype")]
        public override short Subtype { get { return subtype; } }
        [Export("locationInWindow")]
        public override CGPoint LocationInWindow { get { return locationInWindow; } }
        [Export("deltaX")]
        public override nfloat DeltaX { get { return deltaX; } }
        [Export("deltaY")]
        public override nfloat DeltaY { get { return deltaY; } }
        [Export("scrollingDeltaX")]
        public override nfloat ScrollingDeltaX { get { return scrollingDeltaX; } }
        [Export("scrollingDeltaY")]
        public override nfloat ScrollingDeltaY { get { return scrollingDeltaY; } }
        [Export("modifierFlags")]
        public override NSEventModifierMask ModifierFlags { get { return modifierFlags; } }
        [Export("phase")]
        public override NSEventPhase Phase { get { return phase; } }
        [Export("momentumPhase")]
        public override NSEventPhase MomentumPhase { get { return momentumPhase; } }
        [Export("isDirectionInvertedFromDevice")]
        public override bool IsDirectionInvertedFromDevice { get { return isDirectionInvertedFromDevice; } }
		[Export("hasPreciseScrollingDeltas")]
		public override bool HasPreciseScrollingDeltas { get { return hasPreciseScrollingDeltas; } }

		/// <summary>
		/// Returns the scrollCount field, which the constructor never sets, so it reports 0.
		/// </summary>
		[Export("_scrollCount")]
		public virtual nfloat ScrollCount()
		{
			return scrollCount;
		}

		[Export("_unacceleratedScrollingDeltaX")]
		public virtual nfloat UnacceleratedScrollingDeltaX()
		{
			return scrollingDeltaX;
		}

		[Export("_unacceleratedScrollingDeltaY")]
		public virtual nfloat UnacceleratedScrollingDeltaY()
		{
			return scrollingDeltaY;
		}

		[Export("_resetScrollAcceleration")]
		public virtual void ResetScrollWheelAcceleration()
		{
		}
	}
}

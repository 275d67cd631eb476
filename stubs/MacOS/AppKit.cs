// Stand-in for the macOS AppKit binding: application, views, windows, events, menus, drag and
// pasteboard. Views keep their frame and view tree; nothing is drawn. Devices report only what Windows
// Forms knows (modifier keys, mouse buttons); the screen, the pointer position and sound give nothing.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSApplication : NSResponder
    {
        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSWindow KeyWindow { get; internal set; }
    }

    public static class AppKitFramework
    {
        /// <summary>
        /// An empty body in this stub, so no sound is made, unlike AppKit, where NSBeep plays the
        /// system alert sound.
        /// </summary>
        public static void NSBeep()
        {
        }
    }

    public class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        internal NSResponder(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Nothing scrolls on a screen in the stand-in.
        /// </summary>
        public virtual void ScrollWheel(NSEvent theEvent)
        {
        }

        /// <summary>
        /// Sends the action when this responder answers it.
        /// </summary>
        public bool TryToPerformwith(Selector anAction, NSObject anObject)
        {
            // This stub returns false when this responder lacks the action, unlike AppKit, where
            // tryToPerform:with: passes the message on to the next responder.
            if (!RespondsToSelector(anAction))
                return false;
            Runtime.Send(this, anAction.Name, anObject);
            return true;
        }
    }

    public interface INSDraggingDestination
    {
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> subviews = new List<NSView>();
        internal NSWindow window;

        public NSView()
        {
        }

        public NSView(CGRect frameRect)
        {
            Frame = frameRect;
        }

        internal NSView(IntPtr handle) : base(handle)
        {
        }

        public CGRect Frame { get; set; }

        public CGRect Bounds => new CGRect(CGPoint.Empty, Frame.Size);

        public bool WantsLayer { get; set; }

        public NSView Superview { get; private set; }

        public NSView[] Subviews => subviews.ToArray();

        public NSWindow Window => window ?? Superview?.Window;

        public void AddSubview(NSView aView)
        {
            aView.RemoveFromSuperview();
            subviews.Add(aView);
            aView.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            Superview?.subviews.Remove(this);
            Superview = null;
        }

        /// <summary>
        /// Nothing is laid out on a screen, so every coordinate space is the same.
        /// </summary>
        public CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView) => aPoint;

        public CGPoint ConvertPointToView(CGPoint aPoint, NSView aView) => aPoint;

        /// <summary>
        /// This stub tests only this view's own frame and never descends, so it gives this view or
        /// null and never a subview, unlike AppKit, which returns the deepest subview under the
        /// point.
        /// </summary>
        public NSView HitTest(CGPoint aPoint) => Frame.Contains(aPoint) ? this : null;

        /// <summary>
        /// A plain view takes no drop.
        /// </summary>
        public virtual NSDragOperation DraggingEntered(NSDraggingInfo sender) => NSDragOperation.None;

        public virtual NSDragOperation DraggingUpdated(NSDraggingInfo sender) => NSDragOperation.None;

        public virtual void DraggingExited(NSDraggingInfo sender)
        {
        }

        public virtual bool PrepareForDragOperation(NSDraggingInfo sender) => false;

        public virtual bool PerformDragOperation(NSDraggingInfo sender) => false;
    }

    public class NSWindow : NSResponder
    {
        NSView contentView;

        public NSView ContentView
        {
            get { return contentView; }
            set
            {
                if (contentView != null)
                    contentView.window = null;
                contentView = value;
                if (value != null)
                    value.window = this;
            }
        }

        /// <summary>
        /// Always the window itself in this stub, unlike AppKit, where it is whichever responder
        /// holds focus, often a view.
        /// </summary>
        public NSResponder FirstResponder => this;

        /// <summary>
        /// The object's handle in this stub, unlike AppKit, where the window server assigns the
        /// number.
        /// </summary>
        public nint WindowNumber => Handle;

        /// <summary>
        /// Always the zero point in this stub, unlike AppKit, which gives the pointer's current
        /// location in window coordinates.
        /// </summary>
        public CGPoint MouseLocationOutsideOfEventStream => CGPoint.Empty;

        public void MakeKeyWindow() => NSApplication.SharedApplication.KeyWindow = this;

        /// <summary>
        /// A scroll wheel event goes to the view under its location.
        /// </summary>
        public void SendEvent(NSEvent theEvent)
        {
            // Only scroll wheel events are routed in this stub and all others are dropped, unlike
            // AppKit, which dispatches every event type.
            if (theEvent.Type == NSEventType.ScrollWheel)
                ContentView?.HitTest(theEvent.LocationInWindow)?.ScrollWheel(theEvent);
        }
    }

    public enum NSControlSize : ulong
    {
        Regular = 0,
        Small = 1,
    }

    public class NSScroller : NSView
    {
        public NSControlSize ControlSize { get; set; }
    }

    public class NSScrollView : NSView
    {
        public NSScroller VerticalScroller { get; set; }

        public NSScroller HorizontalScroller { get; set; }

        public NSView DocumentView { get; set; }
    }

    [Flags]
    public enum NSEventModifierMask : ulong
    {
        ShiftKeyMask = 1 << 17,
        ControlKeyMask = 1 << 18,
        AlternateKeyMask = 1 << 19,
    }

    [Flags]
    public enum NSEventPhase : ulong
    {
        None = 0,
        Began = 1,
        Changed = 4,
        Ended = 8,
    }

    public enum NSEventType : ulong
    {
        ScrollWheel = 22,
    }

    public class NSEvent : NSObject
    {
        /// <summary>
        /// Shift, Control and Alt as Windows Forms reports them.
        /// </summary>
        public static NSEventModifierMask CurrentModifierFlags
        {
            get
            {
                var keys = Control.ModifierKeys;
                return ((keys & Keys.Shift) != 0 ? NSEventModifierMask.ShiftKeyMask : 0)
                    | ((keys & Keys.Control) != 0 ? NSEventModifierMask.ControlKeyMask : 0)
                    | ((keys & Keys.Alt) != 0 ? NSEventModifierMask.AlternateKeyMask : 0);
            }
        }

        /// <summary>
        /// Bit 0 left, bit 1 right, bit 2 middle, as Windows Forms reports them.
        /// </summary>
        public static nuint CurrentPressedMouseButtons
        {
            get
            {
                var buttons = Control.MouseButtons;
                return (nuint)(((buttons & MouseButtons.Left) != 0 ? 1 : 0) | ((buttons & MouseButtons.Right) != 0 ? 2 : 0) | ((buttons & MouseButtons.Middle) != 0 ? 4 : 0));
            }
        }

        public virtual double Timestamp => 0;
        public virtual NSWindow Window => null;
        public virtual nint WindowNumber => 0;
        public virtual NSEventType Type => 0;
        public virtual short Subtype => 0;
        public virtual CGPoint LocationInWindow => CGPoint.Empty;
        public virtual nfloat DeltaX => 0;
        public virtual nfloat DeltaY => 0;
        public virtual nfloat ScrollingDeltaX => 0;
        public virtual nfloat ScrollingDeltaY => 0;
        public virtual NSEventModifierMask ModifierFlags => 0;
        public virtual NSEventPhase Phase => NSEventPhase.None;
        public virtual NSEventPhase MomentumPhase => NSEventPhase.None;
        public virtual bool IsDirectionInvertedFromDevice => false;
        public virtual bool HasPreciseScrollingDeltas => false;
    }

    public enum NSSelectionAffinity : ulong
    {
        Downstream = 1,
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

        public NSObject RepresentedObject { get; set; }
    }

    [Flags]
    public enum NSDragOperation : ulong
    {
        None = 0,
        Copy = 1,
        Link = 2,
        Generic = 4,
        Move = 16,
    }

    /// <summary>
    /// What a drag carries; whoever starts the drag fills it in.
    /// </summary>
    public class NSDraggingInfo : NSObject
    {
        public NSPasteboard DraggingPasteboard { get; set; }

        public CGPoint DraggingLocation { get; set; }

        public NSDragOperation DraggingSourceOperationMask { get; set; }

        public NSObject DraggingSource { get; set; }
    }

    /// <summary>
    /// A pasteboard in memory, holding a string per type.
    /// </summary>
    public class NSPasteboard : NSObject
    {
        public const string NSPasteboardTypeHTML = "public.html";
        public const string NSPasteboardTypeString = "public.utf8-plain-text";

        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        NSPasteboard()
        {
        }

        public static NSPasteboard CreateWithUniqueName() => new NSPasteboard();

        public bool SetStringForType(string str, string type)
        {
            strings[type] = str;
            return true;
        }

        public string GetStringForType(string type) => strings.TryGetValue(type, out var str) ? str : null;
    }

    /// <summary>
    /// The stand-in knows no other running application.
    /// </summary>
    public class NSRunningApplication : NSObject
    {
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier) => new NSRunningApplication[0];

        public string LocalizedName { get; }
    }

    public class NSFont : NSObject
    {
        /// <summary>
        /// The size is ignored in this stub, unlike AppKit, which gives the system font at that
        /// size.
        /// </summary>
        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont();
    }

    public enum NSTextAlignment : ulong
    {
        Left = 0,
        Center = 2,
    }

    public class NSParagraphStyle : NSObject
    {
        public static NSParagraphStyle Default { get; } = new NSParagraphStyle();

        public NSTextAlignment Alignment { get; set; }

        public override NSObject MutableCopy() => new NSMutableParagraphStyle { Alignment = Alignment };
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
    }

    public static class NSStringAttributeKey
    {
        public static readonly NSString ParagraphStyle = new NSString("NSParagraphStyle");
        public static readonly NSString Font = new NSString("NSFont");
    }

    public static class NSStringDrawing
    {
        /// <summary>
        /// Nothing is drawn.
        /// </summary>
        public static void DrawInRect(this string str, CGRect rect, NSDictionary attributes)
        {
        }
    }
}

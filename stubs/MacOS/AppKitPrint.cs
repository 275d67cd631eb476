// Stand-in for the printing part of the macOS AppKit binding and the controls of a print panel's
// accessory view. The print info is kept in memory; no printer exists, so an operation prints
// nothing, shows no panel and reports that it ran (nobody was there to cancel it).
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using PrintCore;

namespace AppKit
{
    public enum NSPrintingOrientation : ulong
    {
        Portrait = 0,
        Landscape = 1,
    }

    public class NSPrintInfo : NSObject
    {
        readonly PMPrintSession session = new PMPrintSession();
        readonly PMPrintSettings settings = new PMPrintSettings();

        public static NSPrintInfo SharedPrintInfo { get; } = new NSPrintInfo();

        public NSMutableDictionary Dictionary { get; } = new NSMutableDictionary();

        public NSPrintingOrientation Orientation { get; set; }

        public nfloat LeftMargin { get; set; }
        public nfloat TopMargin { get; set; }
        public nfloat RightMargin { get; set; }
        public nfloat BottomMargin { get; set; }

        /// <summary>
        /// US Letter in points, the whole of it printable.
        /// </summary>
        public CGSize PaperSize { get; } = new CGSize(612, 792);

        public CGRect ImageablePageBounds => new CGRect(CGPoint.Empty, PaperSize);

        public PMPrintSession GetPrintSession() => session;

        public PMPrintSettings GetPrintSettings() => settings;

        /// <summary>
        /// A print info of its own, with the same dictionary entries, orientation and margins.
        /// </summary>
        public NSObject Copy()
        {
            var copy = new NSPrintInfo { Orientation = Orientation, LeftMargin = LeftMargin, TopMargin = TopMargin, RightMargin = RightMargin, BottomMargin = BottomMargin };
            foreach (var item in Dictionary.items)
                copy.Dictionary[item.Key] = item.Value;
            return copy;
        }
    }

    [Flags]
    public enum NSPrintPanelOptions : long
    {
        ShowsPaperSize = 4,
        ShowsOrientation = 8,
        ShowsScaling = 16,
    }

    public class NSPrintPanel : NSObject
    {
        public NSPrintPanelOptions Options { get; set; }

        /// <summary>
        /// The panel is never shown, so its accessory is never asked for.
        /// </summary>
        public void AddAccessoryController(NSViewController accessoryController)
        {
        }
    }

    public class NSPrintOperation : NSObject
    {
        internal NSPrintOperation(NSPrintInfo printInfo)
        {
            PrintInfo = printInfo;
        }

        public static NSPrintOperation CurrentOperation { get; }

        public NSPrintInfo PrintInfo { get; }

        public NSPrintPanel PrintPanel { get; } = new NSPrintPanel();

        public bool ShowsPrintPanel { get; set; } = true;

        public bool ShowsProgressPanel { get; set; } = true;

        public bool RunOperation() => true;

        /// <summary>
        /// Sends didRunSelector (printOperation, success, contextInfo) to the delegate on the main thread.
        /// </summary>
        public void RunOperationModal(NSWindow docWindow, NSObject del, Selector didRunSelector, IntPtr contextInfo)
        {
            BeginInvokeOnMainThread(() => Runtime.Send(del, didRunSelector.Name, Handle, true, contextInfo));
        }
    }

    public interface INSPrintPanelAccessorizing
    {
        NSSet KeyPathsForValuesAffectingPreview();
    }

    public class NSViewController : NSResponder
    {
        NSView view;

        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull)
        {
        }

        public NSViewController(NSCoder coder)
        {
        }

        public string Title { get; set; }

        public NSObject RepresentedObject { get; set; }

        /// <summary>
        /// Loads the view on first use.
        /// </summary>
        public NSView View
        {
            get
            {
                if (view == null)
                    LoadView();
                return view;
            }
            set { view = value; }
        }

        public virtual void LoadView()
        {
        }
    }

    public enum NSUserInterfaceLayoutOrientation : long
    {
        Vertical = 1,
    }

    public enum NSLayoutAttribute : long
    {
        Leading = 5,
    }

    public enum NSStackViewDistribution : long
    {
        GravityAreas = -1,
    }

    public enum NSStackViewGravity : long
    {
        Leading = 1,
    }

    public class NSStackView : NSView
    {
        public NSStackView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSUserInterfaceLayoutOrientation Orientation { get; set; }

        public NSLayoutAttribute Alignment { get; set; }

        public NSStackViewDistribution Distribution { get; set; }

        public void AddView(NSView view, NSStackViewGravity gravity) => AddSubview(view);
    }

    public enum NSButtonType : ulong
    {
        Switch = 3,
    }

    public enum NSCellStateValue : long
    {
        Off = 0,
        On = 1,
    }

    public class NSButton : NSView
    {
        public void SetButtonType(NSButtonType aType)
        {
        }

        public string Title { get; set; }

        public NSCellStateValue State { get; set; }

        public Selector Action { get; set; }

        public NSObject Target { get; set; }
    }
}

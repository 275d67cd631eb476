/*
 * WebKit view subclass that lets an optional delegate take over drag-and-drop. Each drag override
 * goes to DragDropDelegate when one is set and otherwise to WebView's own handling, while the
 * public Base* methods give the delegate direct access to that default path. The view also keeps
 * its selection while inactive, limits link clicks when made editable, and pushes a chosen
 * scroller size into its subviews, reapplying it after each committed load.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace Xilium.CefGlue
{
	public class CefWebView : WebKit.WebView, INSDraggingDestination
	{
		public IDragDropDelegate DragDropDelegate { get; set; }

		public override bool PrepareForDragOperation(NSDraggingInfo sender)
		{
			if (DragDropDelegate != null)
				return DragDropDelegate.PrepareForDragOperation (this, sender);
			return base.PrepareForDragOperation (sender);
		}

		/// <summary>
		/// Calls WebView's handling directly; calling PrepareForDragOperation from the delegate
		/// instead would route straight back to the delegate.
		/// </summary>
		public bool BasePrepareForDragOperation(NSDraggingInfo sender)
		{
			return base.PrepareForDragOperation (sender);
		}

		public override bool PerformDragOperation(NSDraggingInfo sender)
		{
			// An exception from the delegate is swallowed, and the drop falls through to WebView's
			// default handling.
			try {

				if (DragDropDelegate != null)
					return DragDropDelegate.PerformDragOperation (this, sender);
			} catch {
				
			}
			return base.PerformDragOperation (sender);
		}

		public bool BasePerformDragOperation(NSDraggingInfo sender)
		{
			return base.PerformDragOperation (sender);
		}

		public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
		{
			if (DragDropDelegate != null)
				return DragDropDelegate.DraggingEntered (this, sender);
			return base.DraggingEntered (sender);
		}

		public NSDragOperation BaseDraggingEntered(NSDraggingInfo sender)
		{
			return base.DraggingEntered (sender);
		}

		public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
		{
			if (DragDropDelegate != null)
				return DragDropDelegate.DraggingUpdated (this, sender);
			return base.DraggingUpdated (sender);
		}

		public NSDragOperation BaseDraggingUpdated(NSDraggingInfo sender)
		{
			return base.DraggingUpdated (sender);
		}

		public override void DraggingExited(NSDraggingInfo sender)
		{
			if (DragDropDelegate != null)
				DragDropDelegate.DraggingExited (this, sender);
			else
				base.DraggingExited (sender);
		}

		public void BaseDraggingExited(NSDraggingInfo sender)
		{
			base.DraggingExited (sender);
		}

		public override bool MaintainsInactiveSelection {
			get {
				return true;
			}
		}

		public override bool Editable
		{
			get { return base.Editable; }
			set
			{
				// Only enabling editing changes the link preference; setting false leaves the
				// previously set behavior in place.
				if (value) {
					Preferences.SetEditableLinkBehavior (WebKitEditableLinkBehavior.OnlyLiveWithShiftKey);				
				}
				base.Editable = value;
			}
		}

		private NSControlSize scrollerSize = NSControlSize.Small;

		public virtual NSControlSize ScrollerSize
		{
			get { return scrollerSize; }
			set {
				if (scrollerSize != value) {
					scrollerSize = value;
					this.ApplyScrollerSize (scrollerSize);
				}
			}
		}

		internal virtual void OnCommittedLoadInternal (WebFrameEventArgs e)
		{
			// Walks the view tree again after each committed load, so scroll views that exist at
			// that point also get the stored size.
			this.ApplyScrollerSize (scrollerSize);
		}

		internal virtual void OnFinishedLoadingInternal (WebResourceCompletedEventArgs e) {
		}

		internal virtual void OnFinishedLoadInternal (WebFrameEventArgs e) {
		}
	}
}

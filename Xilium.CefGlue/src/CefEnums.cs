/*
 * Values passed around by the browser's callbacks, handlers and settings. Where a member names a
 * number, that number is its value, and members of a [Flags] enum combine with bitwise or.
 */
namespace Xilium.CefGlue
{
    using System;

    /// <summary>
    /// Tells which side sent a process message, as CefWebClient.OnProcessMessageReceived receives
    /// it.
    /// </summary>
    public enum CefProcessId
    {
        Browser = 0,
        Renderer = 1,
    }

    /// <summary>
    /// The low byte is the core type; the flags above it qualify it.
    /// </summary>
    [Flags]
    public enum CefTransitionType
    {
        Link = 0,
        Explicit = 1,
        FormSubmit = 7,
        Reload = 8,
        /// <summary>
        /// The flag sits above the low byte, so a reload after going back is 0x01000008, and
        /// masking with 0xFF still yields 8, Reload.
        /// </summary>
        ForwardBackFlag = 0x01000000,
    }

    public enum CefNavigationType
    {
        LinkClicked = 0,
        FormSubmitted,
        BackForward,
        Reload,
        FormResubmitted,
        Other,
    }

    [Flags]
    public enum CefDragOperationsMask : uint
    {
    }

    [Flags]
    public enum CefContextMenuTypeFlags
    {
        Page = 1 << 0,
        Frame = 1 << 1,
        Link = 1 << 2,
        Selection = 1 << 4,
        Editable = 1 << 5,
    }

    public enum CefContextMenuMediaType
    {
        None = 0,
        Image,
    }

    [Flags]
    public enum CefContextMenuMediaStateFlags
    {
        None = 0,
    }

    [Flags]
    public enum CefContextMenuEditStateFlags
    {
        None = 0,
        /// <summary>
        /// The bits combine, so a selection that can be cut and copied is CanCut | CanCopy = 4 + 8
        /// = 12.
        /// </summary>
        CanUndo = 1 << 0,
        CanRedo = 1 << 1,
        CanCut = 1 << 2,
        CanCopy = 1 << 3,
        CanPaste = 1 << 4,
        CanDelete = 1 << 5,
        CanSelectAll = 1 << 6,
    }

    public enum CefErrorCode
    {
        Failed = -2,
    }

    [Flags]
    public enum CefEventFlags : uint
    {
    }

    public enum CefFileDialogMode
    {
    }

    public enum CefFocusSource
    {
    }

    public enum CefJSDialogType
    {
    }

    public enum CefLogSeverity
    {
        Verbose = 1,
    }

    public enum CefMouseButtonType
    {
    }

    public enum CefPaintElementType
    {
    }

    /// <summary>
    /// CefRequestHandler.OnBeforeResourceLoad returns these; its default is Continue, and Cancel
    /// drops the request.
    /// </summary>
    public enum CefReturnValue
    {
        Cancel = 0,
        Continue,
    }

    /// <summary>
    /// Passed to CefRequestHandler.OnResourceLoadComplete as the outcome of a resource load.
    /// </summary>
    public enum CefUrlRequestStatus
    {
        Success = 1,
        Failed = 4,
    }

    public enum CefValueType
    {
        Invalid = 0,
        Null = 1,
        Bool = 2,
        Int = 3,
        Double = 4,
        String = 5,
        Dictionary = 7,
        List = 8,
    }

    public enum CefWindowOpenDisposition
    {
        NewPopup = 5,
    }

    [Flags]
    public enum CefV8PropertyAttribute
    {
        None = 0,
    }
}

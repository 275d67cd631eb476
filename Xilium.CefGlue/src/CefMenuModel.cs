namespace Xilium.CefGlue
{
    using System;
    using System.Collections.Generic;
    using Foundation;

    /// <summary>
    /// The items a context menu handler puts in the menu, in order. Each becomes an NSMenuItem
    /// whose represented object is the item's command id.
    /// </summary>
    public sealed class CefMenuModel : IDisposable
    {
        internal readonly List<MenuItem> items = new List<MenuItem>();

        public bool AddItem(int commandId, string label)
        {
            items.Add(new MenuItem(label, NSNumber.FromInt32(commandId)));
            return true;
        }

        public void Dispose()
        {
        }
    }

    internal sealed class MenuItem
    {
        internal readonly string label;
        internal readonly NSObject representedObject;

        internal MenuItem(string label, NSObject representedObject)
        {
            this.label = label;
            this.representedObject = representedObject;
        }
    }
}

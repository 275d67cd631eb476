/*
 * Holds one value for Windows Forms data exchange, keyed by a format string or by a Type. A value
 * counts as present only on an exact match with that key. Getters return null when the key doesn't
 * match, and setters replace the value and, where one is given, the key.
 */
using System;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
    class SimpleDataObject : IDataObject
    {
        /// <summary>
        /// One value serves both keys, so a string lookup and a Type lookup return the same object.
        /// </summary>
        private object value;
        private string format;
        private Type type;

        public SimpleDataObject(string format, object value)
        {
            this.value = value;
            this.format = format;
        }

        public SimpleDataObject(Type type, object value)
        {
            this.value = value;
            this.type = type;
        }

        public Object GetData(Type format)
        {
            if (!GetDataPresent(format)) { return null; }
            return value;
        }

        public Object GetData(string format)
        {
            if (!GetDataPresent(format)) { return null; }
            return value;
        }

        public Object GetData(string format, bool autoConvert)
        {
            if (!GetDataPresent(format, autoConvert)) { return null; }
            return value;
        }

        public bool GetDataPresent(Type format)
        {
            // Unlike the string check, this also needs a non-null value.
            return value != null && type != null && type.Equals(format);
        }

        public bool GetDataPresent(string format)
        {
            // The invariant-culture comparison is case-sensitive, so "text" does not match "Text".
            return this.format != null && this.format.Equals(format, StringComparison.InvariantCulture);
        }

        public bool GetDataPresent(string format, bool autoConvert)
        {
            // autoConvert is ignored, and no conversion is tried.
            return GetDataPresent(format);
        }

        public string[] GetFormats()
        {
            // When built with a Type, format is null, so this returns an array holding one null.
            return new[] { format };
        }

        public string[] GetFormats(bool autoConvert)
        {
            return new[] { format };
        }

        public void SetData(Object data)
        {
            // The format and type keys stay as they were.
            value = data;
        }

        public void SetData(Type format, Object data)
        {
            type = format;
            value = data;
        }

        public void SetData(string format, Object data)
        {
            this.format = format;
            value = data;
        }

        public void SetData(string format, bool autoConvert, Object data)
        {
            this.format = format;
            value = data;
        }
    }
}

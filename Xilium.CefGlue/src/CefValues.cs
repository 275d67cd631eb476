namespace Xilium.CefGlue
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One value of a list or dictionary. The stored object is null, a bool, an int, a double, a
    /// string, a CefListValue or a CefDictionaryValue, and its type gives the value type.
    /// </summary>
    public sealed class CefValue
    {
        internal object value;

        internal CefValue(object value)
        {
            this.value = value;
        }

        public static CefValue Create() { return new CefValue(null); }

        public CefValueType GetValueType() { return TypeOf(value); }
        public bool GetBool() { return value is bool b && b; }
        public int GetInt() { return value is int i ? i : 0; }
        public double GetDouble() { return ToDouble(value); }
        public string GetString() { return value as string; }

        public bool SetNull() { value = null; return true; }
        public bool SetBool(bool value) { this.value = value; return true; }
        public bool SetInt(int value) { this.value = value; return true; }
        public bool SetDouble(double value) { this.value = value; return true; }
        public bool SetString(string value) { this.value = value; return true; }
        public bool SetList(CefListValue value) { this.value = value; return true; }
        public bool SetDictionary(CefDictionaryValue value) { this.value = value; return true; }

        internal static CefValueType TypeOf(object value)
        {
            switch (value)
            {
                case null: return CefValueType.Null;
                case bool _: return CefValueType.Bool;
                case int _: return CefValueType.Int;
                case double _: return CefValueType.Double;
                case string _: return CefValueType.String;
                case CefListValue _: return CefValueType.List;
                case CefDictionaryValue _: return CefValueType.Dictionary;
                default: return CefValueType.Invalid;
            }
        }

        /// <summary>
        /// An int reads as a double too, so whole numbers sent as ints still read back with
        /// GetDouble. Any other type reads as 0.
        /// </summary>
        internal static double ToDouble(object value)
        {
            return value is double d ? d : value is int i ? i : 0;
        }

        /// <summary>
        /// Lists and dictionaries are copied deeply; the other values are immutable.
        /// </summary>
        internal static object CopyOf(object value)
        {
            return value is CefListValue list ? list.Copy() : value is CefDictionaryValue dict ? dict.Copy() : value;
        }
    }

    /// <summary>
    /// A list of values. Reading a missing index or the wrong type gives the type's default; setting
    /// past the end grows the list with nulls.
    /// </summary>
    public sealed class CefListValue : IDisposable
    {
        private readonly List<object> items = new List<object>();

        public static CefListValue Create() { return new CefListValue(); }

        public int Count { get { return items.Count; } }

        public CefValue GetValue(int index) { return new CefValue(Get(index)); }
        public bool GetBool(int index) { return Get(index) is bool b && b; }
        public int GetInt(int index) { return Get(index) is int i ? i : 0; }
        public string GetString(int index) { return Get(index) as string; }
        public CefListValue GetList(int index) { return Get(index) as CefListValue; }
        public CefDictionaryValue GetDictionary(int index) { return Get(index) as CefDictionaryValue; }

        public bool SetInt(int index, int value) { return Set(index, value); }
        public bool SetString(int index, string value) { return Set(index, value); }
        public bool SetValue(int index, CefValue value) { return Set(index, value.value); }

        public CefListValue Copy()
        {
            var copy = new CefListValue();
            foreach (var item in items)
                copy.items.Add(CefValue.CopyOf(item));
            return copy;
        }

        private object Get(int index)
        {
            return index >= 0 && index < items.Count ? items[index] : null;
        }

        private bool Set(int index, object value)
        {
            if (index < 0) return false;
            while (items.Count <= index)
                items.Add(null);
            items[index] = value;
            return true;
        }

        /// <summary>
        /// Holds nothing native, so disposing leaves the list readable.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Values by key. Reading a missing key or the wrong type gives the type's default.
    /// </summary>
    public sealed class CefDictionaryValue : IDisposable
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();

        public static CefDictionaryValue Create() { return new CefDictionaryValue(); }

        public double GetDouble(string key) { return CefValue.ToDouble(Get(key)); }

        public bool SetDouble(string key, double value) { return Set(key, value); }
        public bool SetValue(string key, CefValue value) { return Set(key, value.value); }

        public CefDictionaryValue Copy()
        {
            var copy = new CefDictionaryValue();
            foreach (var item in items)
                copy.items[item.Key] = CefValue.CopyOf(item.Value);
            return copy;
        }

        private object Get(string key)
        {
            return key != null && items.TryGetValue(key, out var value) ? value : null;
        }

        private bool Set(string key, object value)
        {
            if (key == null) return false;
            items[key] = value;
            return true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A named message with an argument list, passed between the browser and renderer sides.
    /// </summary>
    public sealed class CefProcessMessage : IDisposable
    {
        private CefProcessMessage(string name, CefListValue arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        public static CefProcessMessage Create(string name)
        {
            return new CefProcessMessage(name, CefListValue.Create());
        }

        public string Name { get; }

        /// <summary>
        /// The message's own list: changes made through it are part of the message.
        /// </summary>
        public CefListValue Arguments { get; }

        public CefProcessMessage Copy()
        {
            return new CefProcessMessage(Name, Arguments.Copy());
        }

        public void Dispose()
        {
        }
    }
}

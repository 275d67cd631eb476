// Stand-in for the macOS Foundation binding: plain managed objects that keep their values in memory.
// Every NSObject has its own handle, which ObjCRuntime.Runtime.GetNSObject finds; the main thread is
// the Windows Forms UI thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute()
        {
        }

        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public bool IsWrapper { get; set; }
    }

    public sealed class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty;
    }

    public class NSObject : IDisposable
    {
        static Tuple<SynchronizationContext, Thread> mainThread;
        IntPtr handle;

        public NSObject()
        {
            Handle = Runtime.NewHandle();
        }

        protected NSObject(NSObjectFlag x) : this()
        {
        }

        internal NSObject(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle
        {
            get { return handle; }
            protected set
            {
                handle = value;
                Runtime.Register(this);
            }
        }

        protected IntPtr SuperHandle => Handle;

        protected bool IsDirectBinding => GetType().Assembly == typeof(NSObject).Assembly;

        public virtual bool RespondsToSelector(Selector sel) => Runtime.FindExport(GetType(), sel.Name) != null;

        public virtual void SetValueForKey(NSObject value, NSString key) => throw new InvalidOperationException(GetType().Name + " is not key value coding-compliant for the key " + key);

        public virtual NSObject ValueForKey(NSString key) => throw new InvalidOperationException(GetType().Name + " is not key value coding-compliant for the key " + key);

        /// <summary>
        /// No object observes key values in the stand-in, so there is nobody to tell.
        /// </summary>
        public void WillChangeValue(string forKey)
        {
        }

        public void DidChangeValue(string forKey)
        {
        }

        public virtual NSObject MutableCopy() => throw new NotSupportedException(GetType().Name + " has no mutable copy");

        /// <summary>
        /// Posts to the Windows Forms UI thread: the one calling now, else the last one seen while it
        /// lives; with none the action runs at once.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            if (SynchronizationContext.Current is WindowsFormsSynchronizationContext current)
                mainThread = Tuple.Create<SynchronizationContext, Thread>(current, Thread.CurrentThread);
            var ui = mainThread;
            if (ui == null || !ui.Item2.IsAlive)
                action();
            else
                ui.Item1.Post(_ => action(), null);
        }

        public void Dispose()
        {
        }
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string str)
        {
            value = str;
        }

        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public override string ToString() => value;
        public override bool Equals(object obj) => obj is NSString other && other.value == value;
        public override int GetHashCode() => value?.GetHashCode() ?? 0;
    }

    public class NSNumber : NSObject
    {
        readonly IConvertible value;

        NSNumber(IConvertible value, string objCType)
        {
            this.value = value;
            ObjCType = objCType;
        }

        public NSNumber(long value) : this(value, "q")
        {
        }

        public static NSNumber FromBoolean(bool value) => new NSNumber(value, "c");
        public static NSNumber FromInt32(int value) => new NSNumber(value, "i");
        public static NSNumber FromUInt32(uint value) => new NSNumber(value, "I");
        public static NSNumber FromDouble(double value) => new NSNumber(value, "d");

        /// <summary>
        /// The Objective-C type code of the value: "c" (BOOL), "i", "I", "q" or "d".
        /// </summary>
        public string ObjCType { get; }

        public bool BoolValue => value.ToDouble(CultureInfo.InvariantCulture) != 0;
        public int Int32Value => unchecked((int)Int64Value);
        public ulong UInt64Value => unchecked((ulong)Int64Value);
        public double DoubleValue => value.ToDouble(CultureInfo.InvariantCulture);
        long Int64Value => value is double d ? (long)d : value.ToInt64(CultureInfo.InvariantCulture);

        public override string ToString() => value is bool b ? (b ? "1" : "0") : value.ToString(CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is NSNumber other && other.DoubleValue == DoubleValue;
        public override int GetHashCode() => DoubleValue.GetHashCode();
    }

    public class NSDictionary : NSObject
    {
        internal readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

        /// <summary>
        /// Takes keys and values in turn: key, value, key, value...
        /// </summary>
        public NSDictionary(params NSObject[] keysAndValues)
        {
            for (var i = 0; i + 1 < keysAndValues.Length; i += 2)
                items[keysAndValues[i]] = keysAndValues[i + 1];
        }

        public NSObject this[NSObject key] => items.TryGetValue(key, out var value) ? value : null;

        public NSObject this[string key] => this[new NSString(key)];

        public bool TryGetValue(NSObject key, out NSObject value) => items.TryGetValue(key, out value);

        public bool ContainsKey(NSObject key) => items.ContainsKey(key);

        public override NSObject ValueForKey(NSString key) => this[key];
    }

    public class NSMutableDictionary : NSDictionary
    {
        public new NSObject this[NSObject key]
        {
            get { return base[key]; }
            set { items[key] = value; }
        }

        public void Add(NSObject key, NSObject value) => items[key] = value;

        public override void SetValueForKey(NSObject value, NSString key) => items[key] = value;
    }

    public class NSSet : NSObject
    {
    }

    public class NSSet<T> : NSSet where T : NSObject
    {
        public NSSet(params T[] objs)
        {
        }
    }

    public class NSData : NSObject
    {
        readonly byte[] bytes;

        NSData(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>
        /// Copies the stream from its position to its end.
        /// </summary>
        public static NSData FromStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new NSData(copy.ToArray());
        }

        public byte[] ToArray() => (byte[])bytes.Clone();
    }

    public class NSError : NSObject
    {
        public NSError(NSString domain, nint code, NSDictionary userInfo)
        {
            Code = code;
        }

        public nint Code { get; }
    }

    /// <summary>
    /// The program runs outside any application bundle, so the main bundle has no identifier and an
    /// empty info dictionary.
    /// </summary>
    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        public string BundleIdentifier { get; }

        public NSDictionary InfoDictionary { get; } = new NSDictionary();
    }

    public class NSCoder : NSObject
    {
    }

    public class NSUserDefaults : NSObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        public void SetBool(bool value, string defaultName)
        {
            lock (values)
                values[defaultName] = value;
        }

        /// <summary>
        /// The defaults live in memory only, so there is nothing to write out.
        /// </summary>
        public bool Synchronize() => true;
    }

    public class NSTimer : NSObject
    {
        System.Threading.Timer timer;

        /// <summary>
        /// Each tick runs the block on the main thread until Invalidate.
        /// </summary>
        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> block)
        {
            var result = new NSTimer();
            var period = (int)(seconds * 1000);
            result.timer = new System.Threading.Timer(_ => result.BeginInvokeOnMainThread(() => {
                if (result.timer != null)
                    block(result);
            }), null, period, period);
            return result;
        }

        public void Invalidate()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// The stand-in view has no editing engine, so no action is ever registered to undo or redo.
    /// </summary>
    public class NSUndoManager : NSObject
    {
        public bool CanUndo => false;

        public bool CanRedo => false;

        public void Undo()
        {
        }

        public void Redo()
        {
        }
    }
}

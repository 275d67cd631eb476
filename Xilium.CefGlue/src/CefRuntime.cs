using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MailClient.Tests")]

namespace Xilium.CefGlue
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Process-wide state: the settings given at Initialize and the scheme handler factories, keyed
    /// by lower-case scheme, that CefUrlProtocol serves requests from.
    /// </summary>
    public static class CefRuntime
    {
        internal static CefSettings settings = new CefSettings();
        internal static readonly Dictionary<string, CefSchemeHandlerFactory> factories = new Dictionary<string, CefSchemeHandlerFactory>();

        /// <summary>
        /// Keeps the settings. Verbose log severity writes the adapter's trace to the console, and
        /// a log file setting writes it to a log file as well.
        /// </summary>
        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            CefRuntime.settings = settings;
            CefUtility.ShouldWriteToConsole = settings.LogSeverity == CefLogSeverity.Verbose;
            CefUtility.ShouldWriteToLogFile = !string.IsNullOrEmpty(settings.LogFile);
            CefUtility.WriteLine("CefRuntime.Initialize(BlankUrl=" + settings.BlankUrl + ")");
        }

        /// <summary>
        /// Drops the scheme handler factories and turns the trace off.
        /// </summary>
        public static void Shutdown()
        {
            CefUtility.WriteLine("CefRuntime.Shutdown()");
            factories.Clear();
            CefUtility.ShouldWriteToConsole = false;
            CefUtility.ShouldWriteToLogFile = false;
        }

        /// <summary>
        /// Replaces any factory of the same scheme. The domain name is not used.
        /// </summary>
        public static bool RegisterSchemeHandlerFactory(string schemeName, string domainName, CefSchemeHandlerFactory factory)
        {
            factories[schemeName.ToLowerInvariant()] = factory;
            return true;
        }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
        }
    }

    public sealed class CefSettings
    {
        /// <summary>
        /// The URL loaded for "about:blank"; a frame at this URL reports "about:blank".
        /// </summary>
        public string BlankUrl { get; set; } = "about:blank";

        public CefLogSeverity LogSeverity { get; set; }

        public string LogFile { get; set; }
    }

    public sealed class CefRuntimeException : Exception
    {
        public CefRuntimeException(string message) : base(message)
        {
        }
    }
}

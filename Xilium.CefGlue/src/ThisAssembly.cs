/*
 * Holds build facts as constants: commit id and date, assembly names and versions, configuration
 * and release flags.
 */
using System;

static class ThisAssembly {

    internal const string GitCommitId = "3b3cd99a33727b3b36570c80c157ddc6717ca3ec";
    /// <summary>
    /// The date is built from a tick count and marked as UTC.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637895111730000000, DateTimeKind.Utc);

    internal const string AssemblyName = "CefGlue.Mac";
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string AssemblyFileVersion = "8.2.1721.0";
    internal const string AssemblyInformationalVersion = "8.2.1721+3b3cd99a33";

    internal const string RootNamespace = "CefGlue.Mac";

    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyTitle = "CefGlue.Mac";

    internal const bool IsPublicRelease = true;
    internal const bool IsPrerelease = false;
}

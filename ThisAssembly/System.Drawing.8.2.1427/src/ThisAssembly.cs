/*
 * Holds the assembly's build and version details as compile-time constants, so code inside the
 * assembly can read them directly.
 */
using System.Resources;


using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
#pragma warning disable 1591

internal static class ThisAssembly {
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string AssemblyFileVersion = "8.2.1427.0";
    /// <summary>
    /// Joins the file version's first three parts with the first ten characters of GitCommitId,
    /// after a '+'.
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.2.1427+33cbd51c14";
    internal const string AssemblyName = "System.Drawing";
    internal const string AssemblyTitle = "System.Drawing";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "33cbd51c14e81436271b3b64190e656639438986";
    /// <summary>
    /// This is readonly rather than const because C# does not allow a DateTime constant; the tick
    /// count is in 100-nanosecond units and is marked UTC.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637563153150000000L, System.DateTimeKind.Utc);
    internal const bool IsPublicRelease = false;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "System.Drawing";
}

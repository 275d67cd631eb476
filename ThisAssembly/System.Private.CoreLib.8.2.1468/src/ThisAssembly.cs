/// <summary>
/// Provides identity metadata about assembly 'System.Private.CoreLib.dll'
/// </summary>
#pragma warning disable
#nullable enable
internal static class ThisAssembly
{
    /// <summary>
    /// Raw version number (i.e. X.Y.Z.W)
    /// </summary>
    internal const string AssemblyVersion = "8.2.0.0";

    /// <summary>
    /// Raw file version number (i.e. X.Y.Z.W)
    /// </summary>
    internal const string AssemblyFileVersion = "8.2.1468.0";

    /// <summary>
    /// Raw informational version (i.e. X.Y.Z-SUFFIX)
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.2.1468+ae49750ba6";

    /// <summary>
    /// Original assembly file name
    /// </summary>
    internal const string AssemblyName = "System.Private.CoreLib";

    /// <summary>
    /// Assembly title
    /// </summary>
    internal const string AssemblyTitle = "System.Private.CoreLib";

    /// <summary>
    /// Build configuration (Debug, Release, etc.)
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// Git source code repository commit ID the assembly was built from
    /// </summary>
    internal const string GitCommitId = "ae49750ba66ebefd62ffb24e5e828afbc9112996";

    /// <summary>
    /// Gets the value indicating whether this version was built by official build system
    /// </summary>
    internal const bool IsPublicRelease = false;

    /// <summary>
    /// Gets the value indicating whether the release is a prerelease.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// Returns the value of RootNamespace msbuild property
    /// </summary>
    internal const string RootNamespace = "System.Private.CoreLib";

    /// <summary>
    /// Git source code repository commit ID local date
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(637582278490000000L, global::System.DateTimeKind.Utc);
}

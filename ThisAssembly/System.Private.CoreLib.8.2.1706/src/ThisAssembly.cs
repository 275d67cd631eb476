/// <summary>
/// Exposes the assembly's build metadata as constants, so each use compiles the value directly into
/// the calling code.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "8.2.1706.0";
    /// <summary>
    /// The part after the plus sign matches the first ten characters of GitCommitId.
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.2.1706+ff33fb0748";
    internal const string AssemblyName = "System.Private.CoreLib";
    internal const string AssemblyTitle = "System.Private.CoreLib";
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string GitCommitId = "ff33fb074868d5e2677280fe8ac593b279ecedd8";
    /// <summary>
    /// Static readonly rather than const, because a DateTime cannot be a constant; it is built from
    /// a UTC tick count.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(637859585310000000, global::System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "System.Private.CoreLib";
}

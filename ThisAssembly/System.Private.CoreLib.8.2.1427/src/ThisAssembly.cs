/// <summary>
/// Holds compile-time constants that describe the assembly's name, versions, build configuration,
/// release flags and source commit, plus the commit time as a UTC DateTime built from a tick count;
/// const values are copied into each using site, while the readonly field is set once when the
/// class initializes.
/// </summary>
internal static class ThisAssembly {
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string AssemblyFileVersion = "8.2.1427.0";
    internal const string AssemblyInformationalVersion = "8.2.1427+33cbd51c14";
    internal const string AssemblyName = "System.Private.CoreLib";
    internal const string AssemblyTitle = "System.Private.CoreLib";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "33cbd51c14e81436271b3b64190e656639438986";
    internal const bool IsPublicRelease = false;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "System.Private.CoreLib";
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637563153150000000L, System.DateTimeKind.Utc);
}

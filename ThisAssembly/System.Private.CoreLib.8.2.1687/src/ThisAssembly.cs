/// <summary>
/// Holds build metadata as constants: configuration, version strings, assembly name and title, root
/// namespace, the source-control commit identifier and release flags. The commit time is a static
/// readonly UTC DateTime built from a tick count, because C# cannot declare a DateTime as const.
/// </summary>
internal static class ThisAssembly {
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "8.2.1687.0";
    internal const string AssemblyInformationalVersion = "8.2.1687+bf522f0e61";
    internal const string AssemblyName = "System.Private.CoreLib";
    internal const string AssemblyTitle = "System.Private.CoreLib";
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string GitCommitId = "bf522f0e61a86993455574271b44b0012c9ac43c";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "System.Private.CoreLib";
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637708524470000000L, System.DateTimeKind.Utc);
}

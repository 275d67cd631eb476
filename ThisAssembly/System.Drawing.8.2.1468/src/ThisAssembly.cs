/// <summary>
/// Holds build metadata as constants (assembly name, title and root namespace, versions,
/// configuration, commit id and release flags) plus a UTC commit timestamp; each const value is
/// compiled into the code that references it.
/// </summary>
internal static class ThisAssembly {
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string AssemblyFileVersion = "8.2.1468.0";
    internal const string AssemblyInformationalVersion = "8.2.1468+ae49750ba6";
    internal const string AssemblyName = "System.Drawing";
    internal const string AssemblyTitle = "System.Drawing";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "ae49750ba66ebefd62ffb24e5e828afbc9112996";
    internal const bool IsPublicRelease = false;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "System.Drawing";
    /// <summary>
    /// Static readonly because C# cannot declare a DateTime as const; the value is built from a
    /// tick count and marked UTC.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637582278490000000L, System.DateTimeKind.Utc);
}

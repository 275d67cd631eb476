partial class ThisAssembly {
    /// <summary>
    /// Keeps only major and minor, while the file version below carries build 1356.
    /// </summary>
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string AssemblyFileVersion = "8.2.1356.0";
    /// <summary>
    /// Appends the first ten characters of GitCommitId after a plus sign.
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.2.1356+3082dcfedb";
    internal const string AssemblyName = "System.Drawing";
    internal const string AssemblyTitle = "System.Drawing";
    internal const string AssemblyConfiguration = "Release";
    internal const string RootNamespace = "System.Drawing";
}

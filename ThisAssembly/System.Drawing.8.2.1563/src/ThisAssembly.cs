/// <summary>
/// Holds constant strings and flags describing the assembly's name, versions, build configuration
/// and source-control commit, plus a commit timestamp, for internal code to read.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string AssemblyFileVersion = "8.2.1563.0";
    internal const string AssemblyInformationalVersion = "8.2.1563+3f5e2d6aae";
    internal const string AssemblyName = "System.Drawing";
    internal const string AssemblyTitle = "System.Drawing";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "3f5e2d6aae774eab8bcc94c7636fecad936975ba";
    internal const bool IsPublicRelease = false;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "System.Drawing";
    /// <summary>
    /// This is static readonly rather than const because C# allows no DateTime constants; the value
    /// is built from a tick count marked as UTC.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(637587490080000000, global::System.DateTimeKind.Utc);
}

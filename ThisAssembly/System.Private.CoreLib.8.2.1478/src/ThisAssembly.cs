/// <summary>
/// Exposes the assembly's build identity as constants: version strings, name, title, configuration,
/// source commit id and release flags. Because they are const, their values are copied into each
/// call site at compile time. The commit date alone is a static readonly field, parsed once during
/// type initialization with invariant culture into a UTC DateTime.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string AssemblyFileVersion = "8.2.1478.0";
    internal const string AssemblyInformationalVersion = "8.2.1478+856f7245fe";
    internal const string AssemblyName = "System.Private.CoreLib";
    internal const string AssemblyTitle = "System.Private.CoreLib";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "856f7245febf9a3d5c23ac5ae70220c7da938462";
    internal static readonly global::System.DateTime GitCommitDate = global::System.DateTime.Parse("2021-06-08 14:20:04 +0000", global::System.Globalization.CultureInfo.InvariantCulture, global::System.Globalization.DateTimeStyles.AssumeUniversal | global::System.Globalization.DateTimeStyles.AdjustToUniversal);
    internal const bool IsPublicRelease = false;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "System.Private.CoreLib";
}

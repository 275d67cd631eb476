/// <summary>
/// Holds build metadata for the assembly as compile-time constants: its name, title, configuration,
/// version strings, commit identifier and release flags, plus one commit date built from a UTC tick
/// count.
/// </summary>
internal static class ThisAssembly {
	internal const string AssemblyConfiguration = "Release";
	internal const string AssemblyFileVersion = "8.2.1706.0";
	internal const string AssemblyInformationalVersion = "8.2.1706+ff33fb0748";
	internal const string AssemblyName = "System.Drawing";
	internal const string AssemblyTitle = "System.Drawing";
	internal const string AssemblyVersion = "8.2.0.0";
	internal const string GitCommitId = "ff33fb074868d5e2677280fe8ac593b279ecedd8";
	/// <summary>
	/// A DateTime cannot be declared const in C#, so this value is static readonly and is built
	/// once from a tick count, with its kind set to UTC.
	/// </summary>
	internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime (637859585310000000, global::System.DateTimeKind.Utc);
	internal const bool IsPrerelease = false;
	internal const bool IsPublicRelease = true;
	internal const string RootNamespace = "System.Drawing";
}

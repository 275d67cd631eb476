#pragma warning disable 1591

/// <summary>
/// The values are literals, so the informational version must be kept in step by hand:
/// "8.2.1480+bfbfed9e9c" joins the first three parts of the file version with the first ten
/// characters of GitCommitId. GitCommitDate is static readonly rather than const because C# allows
/// no DateTime constants; its tick count is read as UTC.
/// </summary>
internal static class ThisAssembly
{
    /// <summary>
    /// The version of this assembly.
    /// </summary>
    internal const string AssemblyVersion = "8.2.0.0";

    /// <summary>
    /// The version of the file.
    /// </summary>
    internal const string AssemblyFileVersion = "8.2.1480.0";

    /// <summary>
    /// The informational version of this assembly.
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.2.1480+bfbfed9e9c";

    /// <summary>
    /// The name of this assembly.
    /// </summary>
    internal const string AssemblyName = "System.Private.CoreLib";

    /// <summary>
    /// The title of this assembly.
    /// </summary>
    internal const string AssemblyTitle = "System.Private.CoreLib";

    /// <summary>
    /// The build configuration of this assembly.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// Gets the source identifier for the last commit to the repo.
    /// </summary>
    internal const string GitCommitId = "bfbfed9e9ce83942907d60db2080f1830fcdbf2e";

    /// <summary>
    /// Gets a value indicating whether the last commit to the repo corresponds to the official build version or not.
    /// </summary>
    internal const bool IsPublicRelease = false;

    /// <summary>
    /// Gets a value indicating whether the repo is prerelease (public or private).
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// The root namespace of this assembly.
    /// </summary>
    internal const string RootNamespace = "System.Private.CoreLib";

    /// <summary>
    /// Gets the date of the commit.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637589287010000000L, System.DateTimeKind.Utc);
}

#pragma warning restore 1591

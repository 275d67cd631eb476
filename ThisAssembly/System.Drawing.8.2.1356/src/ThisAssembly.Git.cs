internal static partial class ThisAssembly {
    internal const bool IsPublicRelease = false;
    internal const bool IsPrerelease = false;
    internal const string GitCommitId = "3082dcfedb3d81050ca30166392a1c3b20c354a8";
    /// <summary>
    /// Built from a raw tick count with UTC kind; it is static readonly because a DateTime value
    /// cannot be declared const.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637545424070000000, System.DateTimeKind.Utc);
}

/*
 * Exposes build metadata for the assembly as compile-time constants, plus one read-only date
 * value.
 */
using System;

    internal static class ThisAssembly
    {
                    internal const string AssemblyConfiguration = "Release";
                internal const string AssemblyFileVersion = "8.2.1721.0";
                internal const string AssemblyInformationalVersion = "8.2.1721+3b3cd99a33";
                internal const string AssemblyName = "System.Private.CoreLib";
                internal const string AssemblyTitle = "System.Private.CoreLib";
                internal const string AssemblyVersion = "8.2.0.0";
                internal const string GitCommitId = "3b3cd99a33727b3b36570c80c157ddc6717ca3ec";
                /// <summary>
                /// This is static readonly because C# allows no DateTime constants; it is built
                /// from a raw tick count marked as UTC when the class is initialized.
                /// </summary>
                internal static readonly DateTime GitCommitDate = new DateTime(637895111730000000L, DateTimeKind.Utc);
                /// <summary>
                /// Being const, these flags are folded into code that reads them at compile time.
                /// </summary>
                internal const bool IsPrerelease = false;
                internal const bool IsPublicRelease = true;
                internal const string RootNamespace = "System.Private.CoreLib";
    }

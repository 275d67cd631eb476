namespace MelsaRia;

/// <summary>
/// The log level of the licensing library; written to its XML parameters as a number.
/// </summary>
public enum WelrozaLogLevel
{
    Debug,
}

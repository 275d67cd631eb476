namespace MelsaRia;

using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Properties without XmlElement are stored under their own property names inside this root
/// element.
/// </summary>
[XmlRoot("SHAFERXMLParams")]
public record ShaferParams
{
    /// <summary>
    /// XmlSerializer writes the log level through this integer property, under the element name
    /// LogLevel. It is hidden from designers and IntelliSense so that code uses LogLevel instead.
    /// </summary>
    [XmlElement("LogLevel")]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int LogLevelAsInt
    {
        get => (int)this.LogLevel;
        // The value is cast without a range check, so an integer in the file that matches no
        // WelrozaLogLevel member is kept as an undefined enum value.
        init => this.LogLevel = (WelrozaLogLevel)value;
    }

    /// <summary>
    /// Excluded from XML so the enum is not written a second time, which would also clash with the
    /// LogLevel element name used above.
    /// </summary>
    [XmlIgnore]
    public WelrozaLogLevel LogLevel { get; init; } = WelrozaLogLevel.Debug;

    /// <summary>
    /// Upper limit for remote log queue length.
    /// </summary>
    [XmlElement("LogQLen")]
    public int LogQueueLength { get; init; } = 300;

    /// <summary>
    /// Upper limit for local cache.
    /// </summary>
    [XmlElement("CacheQLen")]
    public int CacheQueueLength { get; init; } = 25;

    public int SoapThreadsMin { get; init; } = 10;

    public int SoapThreadsMax { get; init; } = 10;

    public bool NSAEnabled { get; init; } = true;

    public bool NSLEnabled { get; init; } = true;

    public bool OfflineMode { get; init; } = false;

    public int SecurityValue { get; init; } = 0x984b4;

    /// <summary>
    /// Working directory for cached information.
    /// </summary>
    public string? WorkDir { get; init; } = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welroza");

    /// <summary>
    /// Log directory.
    /// </summary>
    public string? LogDir { get; init; } = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welroza");

    /// <summary>
    /// Welroza License server connection timeout.
    /// </summary>
    [XmlElement("NSLConnTO")]
    public int NSLConnectionTimeout { get; init; } = 180;

    /// <summary>
    /// Welroza License Server transaction timeout.
    /// </summary>
    [XmlElement("NSLTransTO")]
    public int NSLTransactionTimeout { get; init; } = 300;

    /// <summary>
    /// Welroza Activation Server connection timeout.
    /// </summary>
    [XmlElement("NSAConnTO")]
    public int NSAConnectionTimeout { get; init; } = 10;

    /// <summary>
    /// Welroza Activation Server transaction timeout.
    /// </summary>
    [XmlElement("NSATransTO")]
    public int NSATransactionTimeout { get; init; } = 30;

    /// <summary>
    /// Welroza License Daemon IP address.
    /// </summary>
    public string? DaemonIP { get; init; } = string.Empty;

    /// <summary>
    /// Welroza License Daemon port number.
    /// </summary>
    public int? DaemonPort { get; init; }

    /// <summary>
    /// Welroza License Daemon HTTP username.
    /// </summary>
    public string? DaemonUser { get; init; } = string.Empty;

    /// <summary>
    /// Welroza License Daemon HTTP password.
    /// </summary>
    public string? DaemonPass { get; init; } = string.Empty;

    public string? ProxyIP { get; init; } = string.Empty;

    public int? ProxyPort { get; init; }

    public string? ProxyUsername { get; init; } = string.Empty;

    public string? ProxyPassword { get; init; } = string.Empty;

    /// <summary>
    /// Product activation key.
    /// </summary>
    [XmlElement("HncProductKey")]
    public string ActivationKey { get; init; } = string.Empty;
}

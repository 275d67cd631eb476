using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace MelsaRia;

/// <summary>
/// The root name must match the "PSLXMLParams" tag that Init passes to the XML builder. Properties
/// without an XmlElement attribute serialize under their own names, such as MaxLogSize and WorkDir,
/// which are the keys the native library reads.
/// </summary>
[XmlRoot(ElementName = "PSLXMLParams")]
public record ShaferPassiveParams
{
    /// <summary>
    /// Gets the log level. This value is written to log file.
    /// Default value is <see cref="WelrozaLogLevel"/>.Debug.
    /// </summary>
    [XmlIgnore]
    public WelrozaLogLevel LogLevel { get; init; } = WelrozaLogLevel.Debug;

    /// <summary>
    /// Gets or inits the log level as integer (enumerator of <see cref="WelrozaLogLevel"/>).
    /// </summary>
    [XmlElement(ElementName = "LogLevel")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public int LogLevelAsInt
    {
        // XmlSerializer writes this int in place of the ignored enum, so the LogLevel element
        // holds a number.
        get => (int)LogLevel;
        // Any int is accepted here. A value outside the enum's defined members is kept as is, with
        // no check.
        init => LogLevel = (WelrozaLogLevel)value;
    }

    /// <summary>
    /// Gets or inits the length of the log queue.
    /// Default value is 300.
    /// </summary>
    [XmlElement(ElementName = "LogQLen")]
    public int LogQueueLength { get; init; } = 300;

    /// <summary>
    /// Gets or inits the the maximum size of the log file in bytes.
    /// Default value is 30000.
    /// </summary>
    public int MaxLogSize { get; init; } = 30000;

    /// <summary>
    /// Gets or inits the work directory, where the All Authentication says the user wants the license file to be.
    /// Default value is "%APPDATAPATH%/Welroza", where %APPDATAPATH% is resolver through
    /// <see cref="Environment.SpecialFolder.ApplicationData"/>.
    /// </summary>
    public string WorkDir { get; init; }
        = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welroza");

    /// <summary>
    /// Gets or inits the log directory.
    /// Default value is "%APPDATAPATH%/Welroza", where %APPDATAPATH% is resolver through
    /// <see cref="Environment.SpecialFolder.ApplicationData"/>.
    /// </summary>
    public string LogDir { get; init; }
        = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welroza");

    /// <summary>
    /// Gets or inits license code if an unsigned license is requested.
    /// </summary>
    public string LicenseCode { get; init; } = string.Empty;

    /// <summary>
    /// Gets or inits the work group.
    /// Default value is <see cref="string.Empty"/>.
    /// </summary>
    public string WorkGroup { get; init; } = string.Empty;
};

/*
 * Tests the PassiveShafer licensing wrapper where the licence calls are refused. Each expected
 * result is a fixed code less a security offset, worked out from the x, y and z passed to Init and
 * from the SecurityValue left in the parameter dictionary. Error text and the library version are
 * static and carry no offset. DramezaZentitleCertification is expected to refuse.
 * ShaferPassiveParams and ShaferParams are checked to serialise under their XML element names and
 * to read back equal.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace MelsaRia.Tests;

/// <summary>
/// Runs the licensing wrapper against the licence stand-ins of stubs/Licence, which always refuse.
/// </summary>
public class PassiveShaferTests
{
    /// <summary>
    /// GetErrorMessage maps this code to "No valid license was found.".
    /// </summary>
    private const int LicenseError = 3011;

    private static (PassiveShafer shafer, int offset, int result) Open(uint x, uint y, uint z, string workDir = "/tmp/licence")
    {
        var shafer = new PassiveShafer();
        var parameters = new Dictionary<string, string> { { "SecurityValue", "0" }, { "WorkDir", workDir } };
        var result = shafer.Init(1, 2, x, y, z, parameters, out var badImage);
        Assert.False(badImage);
        // SecurityValue is read after Init, so a value Init stores in the dictionary is the one
        // used; any zero among x, y and z means no offset, so Open(7, 0, 13) gives 0.
        var offset = x == 0 || y == 0 || z == 0 ? 0 : (int)Shafer.CalculateSecurityOffSet(uint.Parse(parameters["SecurityValue"]), x, y, z);
        return (shafer, offset, result);
    }

    [Fact]
    public void InitIsRefusedLessTheOffsetOfTheSecurityValueItWrote()
    {
        var (_, offset, result) = Open(7, 11, 13);
        Assert.Equal(LicenseError - offset, result);

        var (_, noOffset, plain) = Open(7, 0, 13);
        Assert.Equal(0, noOffset);
        Assert.Equal(LicenseError, plain);

        // The overload taking parameter objects is given no x, y and z, and its result is compared
        // with no offset.
        var fromRecord = new PassiveShafer().Init(
            new ShaferSecurityParams { CustomerID = 1, ProductID = 2 }, new ShaferPassiveParams { WorkDir = "/tmp/w" }, out var badImage);
        Assert.False(badImage);
        Assert.Equal(LicenseError, fromRecord);
    }

    [Fact]
    public void LicenseStateIsRefusedOrReportedLessTheOffset()
    {
        // The "<" in the work directory lets GetFilePath show that the path comes back unescaped.
        var (shafer, offset, _) = Open(3, 5, 9, "/tmp/a<b");
        Assert.Equal(3037 - offset, shafer.GetLicenseStatus(out var status));
        Assert.Equal(0, status);
        Assert.Equal(3322 - offset, shafer.ImportLicense("CODE", out status, null));
        // An empty code gives a different refusal (3000) than a non-empty one (3322).
        Assert.Equal(3000 - offset, shafer.ImportLicense("", out status, null));
        Assert.Equal(3014 - offset, shafer.GetFeatureStatus("Mail", out var feature));
        Assert.Equal(0, feature);
        Assert.Equal(LicenseError - offset, shafer.GetAAFieldValue("Seats", out var field));
        Assert.Null(field);
        Assert.Equal(LicenseError - offset, shafer.GetNumbAvailProc(out var maximum, out var available));
        Assert.Equal((0, 0), (maximum, available));
        // GetComputerId and GetFilePath succeed, so their result is 0 less the offset.
        Assert.Equal(-offset, shafer.GetComputerId(out var computerId));
        Assert.False(string.IsNullOrEmpty(computerId));
        Assert.Equal(-offset, shafer.GetFilePath("log", out var path));
        Assert.Equal("/tmp/a<b", path);
        Assert.Equal(0, shafer.ApplicationEndPSL());
        // After ApplicationEndPSL the same GetFilePath call fails with 2016 less the offset, so
        // the wrapper has to be used before it is ended.
        Assert.Equal(2016 - offset, shafer.GetFilePath("log", out path));
    }

    [Fact]
    public void ErrorTextAndVersionTakeNoOffset()
    {
        Assert.Equal(0, PassiveShafer.GetErrorMessage(LicenseError, out var message));
        Assert.Equal("No valid license was found.", message);
        // An unknown code gives 3000 as GetErrorMessage's own result.
        Assert.Equal(3000, PassiveShafer.GetErrorMessage(12345, out message));
        Assert.Equal(0, PassiveShafer.GetLibVersion(out var version));
        Assert.False(string.IsNullOrEmpty(version));
    }

    [Fact]
    public void CertificationIsRefused()
    {
        Assert.Equal(-1, DramezaZentitleCertification.DoCertification(110));
        // CloseCertification is still called after a refused DoCertification and must not throw.
        DramezaZentitleCertification.CloseCertification();
    }

    [Fact]
    public void ParameterRecordsRoundTripThroughXml()
    {
        // The "&" in LicenseCode checks escaping, and LogLevel, never set, is still written with
        // its default 0.
        var passive = new ShaferPassiveParams { LogQueueLength = 12, WorkDir = "/w", LicenseCode = "a&b" };
        var xml = Serialize(passive);
        Assert.Contains("<PSLXMLParams", xml);
        Assert.Contains("<LogLevel>0</LogLevel>", xml);
        Assert.Contains("<LogQLen>12</LogQLen>", xml);
        Assert.Contains("<LicenseCode>a&amp;b</LicenseCode>", xml);
        // Assert.Equal compares with Equals, so the type must compare by value for the round trip
        // to pass.
        Assert.Equal(passive, Deserialize<ShaferPassiveParams>(xml));

        // Property and element names differ: CacheQueueLength is written as CacheQLen,
        // ActivationKey as HncProductKey and NSLConnectionTimeout as NSLConnTO.
        var shafer = new ShaferParams { CacheQueueLength = 4, ActivationKey = "K", NSLConnectionTimeout = 5 };
        xml = Serialize(shafer);
        Assert.Contains("<SHAFERXMLParams", xml);
        Assert.Contains("<CacheQLen>4</CacheQLen>", xml);
        Assert.Contains("<HncProductKey>K</HncProductKey>", xml);
        Assert.Contains("<NSLConnTO>5</NSLConnTO>", xml);
        Assert.Equal(shafer, Deserialize<ShaferParams>(xml));
    }

    private static string Serialize<T>(T value)
    {
        using var writer = new StringWriter();
        new XmlSerializer(typeof(T)).Serialize(writer, value);
        return writer.ToString();
    }

    private static T Deserialize<T>(string xml) => (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml))!;
}

/*
 * Builds raw SMBIOS buffers by hand and checks how MediaFeaturesInformation reads the manufacturer
 * from the system table and the country from the OEM strings table, and that it rejects a table
 * whose string set is not closed. Build puts the tables made by Table behind a header that carries
 * the body's length.
 */
using Microsoft.Apps.MediaFeaturesInformation;
using Xunit;

namespace Dornenor.Tests;

public class MediaFeaturesInformationTests
{
    // The 8-byte raw header, then tables: type, formatted length, handle, fields, strings, two zeros.
    private static SMBIOS Build(params byte[][] tables)
    {
        // Joins the tables in their given order, and the header's length field counts only these
        // bytes.
        var body = tables.SelectMany(t => t).ToArray();
        return new SMBIOS([0, 3, 0, 0, .. BitConverter.GetBytes(body.Length), .. body]);
    }

    /// <summary>
    /// The length byte covers the 4-byte head plus the fields, so four fields give 8. A table
    /// without strings ends in two zeros; otherwise each string's own terminator is followed by one
    /// extra zero, which closes the set.
    /// </summary>
    private static byte[] Table(byte type, byte[] fields, params string[] strings) =>
        [type, (byte)(4 + fields.Length), 0, 0, .. fields,
         .. strings.SelectMany(s => System.Text.Encoding.ASCII.GetBytes(s + "\0")), .. strings.Length == 0 ? new byte[] { 0, 0 } : new byte[] { 0 }];

    [Fact]
    public void LenovoWithGermanOemStringIsRecognized()
    {
        // Following SMBIOS, field values are 1-based indices into the table's strings, so the
        // manufacturer is string 1, LENOVO. The OEM table's single field is its string count, 2.
        var smbios = Build(Table(1, [1, 2, 0, 0], "LENOVO", "ThinkPad"), Table(11, [2], "Other", "Country - DE"));

        Assert.True(MediaFeaturesInformation.IsManufacturerLenovo(smbios));
        Assert.True(MediaFeaturesInformation.IsLenovoCountryCodeGermanyOrUnitedStates(smbios));
    }

    [Fact]
    public void AnotherMakerAndOtherCountriesAreNot()
    {
        var smbios = Build(Table(0, [1], "BIOS"), Table(1, [2, 0, 0, 0], "x", "Contoso"), Table(11, [1], "Country - FR"));

        Assert.False(MediaFeaturesInformation.IsManufacturerLenovo(smbios));
        Assert.False(MediaFeaturesInformation.IsLenovoCountryCodeGermanyOrUnitedStates(smbios));
        Assert.False(Build(Table(1, [0, 0, 0, 0])).TryFindTable(11, out _));
    }

    [Fact]
    public void TableWithoutClosingZerosThrows()
    {
        var table = Table(1, [1, 0, 0, 0], "Lenovo");
        // Dropping the last byte leaves the string set without its second closing zero.
        var smbios = Build(table[..^1]);

        Assert.Throws<BadSMBIOSDataException>(() => MediaFeaturesInformation.IsManufacturerLenovo(smbios));
    }
}

using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Xunit;

namespace Zenmetra.About.Tests;

public class AppAboutTests
{
    static readonly int Now = DateTime.Now.Year;
    const string Copyright = "Jane Example · Example Software. All rights reserved.";

    /// <summary>An in-memory assembly, version 4.5.6.7, with the given release stamp; it has no file.</summary>
    static Assembly Stamped(string? informationalVersion)
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(
            new AssemblyName("Stamped") { Version = new Version(4, 5, 6, 7) }, AssemblyBuilderAccess.Run);
        // When null, no stamp is set, so AppAbout falls back to the assembly version; the version
        // test expects 4.5.6 from 4.5.6.7.
        if (informationalVersion is not null)
            assembly.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyInformationalVersionAttribute).GetConstructor([typeof(string)])!, [informationalVersion]));
        return assembly;
    }

    // Stamped assemblies have no location, so their build date is the process executable's.
    static string ProcessBuildDay => File.GetLastWriteTimeUtc(Environment.ProcessPath!).ToString("yyyy-MM-dd");

    /// <summary>
    /// Sets every optional field so the text and JSON tests see every row; the license state is a
    /// parameter so tests can vary or count its calls.
    /// </summary>
    static AppAbout Full(Func<string> licenseState) => new()
    {
        Product = "Clock",
        Description = "The time clock.",
        ProductPage = "https://vendor.example/clock/",
        DocumentationUrl = "https://vendor.example/clock/docs/",
        FirstYear = 2014,
        Assembly = Stamped("1.2.3+abc123"),
        LicenseState = licenseState,
        ThirdParties = [new ThirdParty("PDFsharp", "MIT"), new ThirdParty("Qt", "LGPL-3.0", "https://qt.example/")],
    };

    // The rows between the description and the product page, fixed by the Vendor constants.
    static readonly string[] VendorRows =
    [
        $"© 2014–{Now} {Copyright}",
        "Vendor:   Jane Example, Example Software",
        "          Sample Street 1, 12345 Sampletown, Germany",
        "Mail:     contact@vendor.example",
        "Website:  https://vendor.example",
    ];

    /// <summary>
    /// Joins with Environment.NewLine, so the expected text matches ToText only if ToText uses the
    /// platform line ending too.
    /// </summary>
    static string Lines(string[] lines) => string.Join(Environment.NewLine, lines);

    [Fact]
    public void Version_and_build_date_come_from_the_assembly()
    {
        // The build metadata after the plus in 1.2.3+abc123 is dropped, leaving 1.2.3.
        Assert.Equal("1.2.3", new AppAbout { Product = "P", Assembly = Stamped("1.2.3+abc123") }.Version);
        Assert.Equal("4.5.6", new AppAbout { Product = "P", Assembly = Stamped(null) }.Version);

        var own = typeof(AppAboutTests).Assembly;
        // A file-backed assembly takes its own file's write time; a stamped one has no location
        // and takes the process executable's.
        Assert.Equal(File.GetLastWriteTimeUtc(own.Location), new AppAbout { Product = "P", Assembly = own }.BuildDate);
        Assert.Equal(File.GetLastWriteTimeUtc(Environment.ProcessPath!),
            new AppAbout { Product = "P", Assembly = Stamped(null) }.BuildDate);
    }

    [Fact]
    public void Copyright_spans_from_the_first_year_to_this_year()
    {
        // FirstYear 2014 gives the range 2014–{Now} with an en dash, while FirstYear equal to this
        // year gives the single year.
        Assert.Equal($"© 2014–{Now} {Copyright}", new AppAbout { Product = "P", FirstYear = 2014 }.Copyright);
        Assert.Equal($"© {Now} {Copyright}", new AppAbout { Product = "P", FirstYear = Now }.Copyright);
    }

    [Fact]
    public void ToText_lists_every_set_row_in_order()
    {
        // Third parties print as name, en dash, license; the Qt URL is left out of the text.
        Assert.Equal(Lines([
            "Clock 1.2.3",
            "The time clock.",
            "",
            .. VendorRows,
            "Product:  https://vendor.example/clock/",
            "Docs:     https://vendor.example/clock/docs/",
            "License:  Licensed to Ann ✓",
            $"Build:    {ProcessBuildDay}",
            $"System:   {AppAbout.SystemInfo}",
            "",
            "Third-party components:",
            "  PDFsharp – MIT",
            "  Qt – LGPL-3.0"]), Full(() => "Licensed to Ann ✓").ToText());
    }

    [Fact]
    public void ToText_leaves_out_unset_and_empty_rows()
    {
        // Sets no description, links, license or third parties, so only the always-present rows
        // remain.
        var minimal = new AppAbout { Product = "Clock", FirstYear = 2014, Assembly = Stamped("1.2.3") };
        Assert.Equal(Lines([
            "Clock 1.2.3",
            "",
            .. VendorRows,
            $"Build:    {ProcessBuildDay}",
            $"System:   {AppAbout.SystemInfo}"]), minimal.ToText());
        // Empty strings, including an empty license result, are dropped like unset values, so the
        // output matches the minimal text exactly.
        Assert.Equal(minimal.ToText(), (minimal with
        {
            Description = "", ProductPage = "", DocumentationUrl = "", LicenseState = () => "",
        }).ToText());
    }

    [Fact]
    public void ToText_asks_the_license_state_once_per_call()
    {
        // The counter shows the delegate runs on each ToText call and its result is not reused
        // between calls.
        var calls = 0;
        var about = Full(() => $"check {++calls}");
        Assert.Contains("License:  check 1", about.ToText());
        Assert.Contains("License:  check 2", about.ToText());
        Assert.Equal(2, calls);
    }

    [Fact]
    public void ToDictionary_serializes_to_json()
    {
        // Serializing and parsing back checks names, order and types as JSON sees them.
        var json = JsonDocument.Parse(JsonSerializer.Serialize(Full(() => "Licensed ✓").ToDictionary())).RootElement;

        // Key order here is the order ToDictionary adds entries, which the serializer keeps.
        Assert.Equal(
            ["product", "version", "description", "copyright", "buildDate", "system", "license", "productPage",
             "documentation", "updateUrl", "support", "vendor", "thirdParties"],
            json.EnumerateObject().Select(p => p.Name));
        Assert.Equal("1.2.3", json.GetProperty("version").GetString());
        Assert.Equal(ProcessBuildDay, json.GetProperty("buildDate").GetString());
        Assert.Equal("Licensed ✓", json.GetProperty("license").GetString());
        // The update URL equals the product page when one is set.
        Assert.Equal("https://vendor.example/clock/", json.GetProperty("updateUrl").GetString());
        // The subject is product and version, with the space encoded as %20.
        Assert.Equal("mailto:contact@vendor.example?subject=Clock%201.2.3", json.GetProperty("support").GetString());
        Assert.Equal(
            """{"name":"Jane Example","company":"Example Software","address":"Sample Street 1, 12345 Sampletown, Germany","email":"contact@vendor.example","website":"https://vendor.example","software":"https://vendor.example/software/","legalNotice":"https://vendor.example/impressum/","privacy":"https://vendor.example/datenschutz/"}""",
            json.GetProperty("vendor").GetRawText());
        // A third party without a URL serializes with an explicit null, not an omitted key.
        Assert.Equal(
            """[{"name":"PDFsharp","license":"MIT","url":null},{"name":"Qt","license":"LGPL-3.0","url":"https://qt.example/"}]""",
            json.GetProperty("thirdParties").GetRawText());
    }

    [Fact]
    public void Link_names_each_url_and_falls_back_to_the_vendor_software_page()
    {
        var about = Full(() => "");
        Assert.Equal("https://vendor.example", about.Link("website"));
        Assert.Equal("https://vendor.example/software/", about.Link("software"));
        Assert.Equal("https://vendor.example/clock/", about.Link("product"));
        Assert.Equal("https://vendor.example/clock/", about.Link("update"));
        Assert.Equal("https://vendor.example/clock/docs/", about.Link("documentation"));
        Assert.Equal("mailto:contact@vendor.example?subject=Clock%201.2.3", about.Link("support"));
        Assert.Equal("https://vendor.example/impressum/", about.Link("legal"));
        Assert.Equal("https://vendor.example/datenschutz/", about.Link("privacy"));
        // An unknown name gives null rather than a default.
        Assert.Null(about.Link("imprint"));

        // With no product page, product and update fall back to the vendor software page;
        // documentation has no fallback and gives null.
        var bare = about with { ProductPage = null, DocumentationUrl = null };
        Assert.Equal("https://vendor.example/software/", bare.Link("product"));
        Assert.Equal("https://vendor.example/software/", bare.Link("update"));
        Assert.Null(bare.Link("documentation"));
    }

    [Fact]
    public void SupportMailto_escapes_product_version_and_topic()
    {
        var about = Full(() => "");
        Assert.Equal("mailto:contact@vendor.example?subject=Clock%201.2.3", about.SupportMailto());
        // The topic follows an en dash; UTF-8 percent-encoding turns the dash into %E2%80%93 and
        // the ampersand into %26, so the ampersand cannot start a new query parameter.
        Assert.Equal("mailto:contact@vendor.example?subject=Clock%201.2.3%20%E2%80%93%20Bug%20%26%20crash",
            about.SupportMailto("Bug & crash"));
    }
}

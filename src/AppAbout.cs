using System.Reflection;
using System.Runtime.InteropServices;

namespace Zenmetra.About;

/// <summary>
/// Identity and legal content of an application — what a generated “About” dialog
/// shows, and the single source of truth for the legal texts.
/// <para>
/// Apps declare the stable parts (name, links, third-party components); the
/// <em>Version</em> and <em>BuildDate</em> are derived at runtime from the app's
/// <see cref="Assembly"/> (<c>InformationalVersion</c> for the version, the file time
/// for the build date), so nothing has to be kept manually in sync.
/// Two renderings: <see cref="ToText"/> (plain) and
/// <see cref="ToDictionary"/> (JSON-serializable).
/// </para>
/// </summary>
/// <example>
/// <code language="csharp"><![CDATA[
/// var about = new AppAbout
/// {
///     Product       = "Chronus Lite",
///     Description   = "The 20-units time clock with a printed time sheet.",
///     ProductPage   = Vendor.SoftwarePage,
///     FirstYear     = 2014,
///     Assembly      = typeof(MainWindow).Assembly,
///     LicenseState  = () => Licensing.Check().Message,
///     ThirdParties  = [new ThirdParty("PDFsharp / MigraDoc", "MIT"), new ThirdParty("Avalonia UI", "MIT")],
/// };
/// ]]></code>
/// </example>
public sealed record AppAbout
{
    /// <summary>Product name, e.g. "Chronus".</summary>
    public required string Product { get; init; }

    /// <summary>One-line product claim (“… 100% local · no cloud”); may be null.</summary>
    public string? Description { get; init; }

    /// <summary>Product homepage; defaults to the vendor software index.</summary>
    public string? ProductPage { get; init; }

    /// <summary>User handbook URL; null if none.</summary>
    public string? DocumentationUrl { get; init; }

    /// <summary>First copyright year of this product.</summary>
    public int FirstYear { get; init; } = DateTime.Now.Year;

    /// <summary>
    /// The app's assembly — source for <see cref="Version"/>/<see cref="BuildDate"/>.
    /// Defaults to the entry assembly.
    /// </summary>
    public Assembly? Assembly { get; init; }

    /// <summary>Live license note shown as “License state” (e.g. “Licensed to … ✓”); null hides the row.</summary>
    public Func<string>? LicenseState { get; init; }

    /// <summary>Notice-relevant runtime libraries (GPL/LGPL ones prominently).</summary>
    public IReadOnlyList<ThirdParty> ThirdParties { get; init; } = [];

    /// <summary>
    /// Falls back from the set assembly to the entry assembly, then to this library's own assembly,
    /// so Version and BuildDate always have a source even when GetEntryAssembly returns null (e.g.
    /// under some test hosts).
    /// </summary>
    private Assembly Source => Assembly ?? System.Reflection.Assembly.GetEntryAssembly() ?? typeof(AppAbout).Assembly;

    /// <summary>
    /// Display version: the release stamp (<c>InformationalVersion</c>, <c>+commit</c>
    /// stripped), else the assembly version.
    /// </summary>
    public string Version
    {
        get
        {
            // Re-read on every access; nothing is cached, so each property read reflects the
            // current Source.
            var stamp = Source.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(stamp))
                return stamp.Split('+')[0];
            return Source.GetName().Version?.ToString(3) ?? "?";
        }
    }

    /// <summary>
    /// Build date (UTC) — the last write time of the assembly file, or of the process
    /// executable when the assembly has no location. Null when no such file exists.
    /// </summary>
    public DateTime? BuildDate
    {
        get
        {
            // Location is empty for single-file or in-memory assemblies, so the executable's file
            // time stands in.
            var path = string.IsNullOrEmpty(Source.Location) ? Environment.ProcessPath : Source.Location;
            // The file's write time, not a compile stamp: copying or touching the file moves this
            // date.
            return path is { Length: > 0 } && File.Exists(path) ? File.GetLastWriteTimeUtc(path) : null;
        }
    }

    /// <summary>“© {FirstYear}–{now} {Vendor.Display}. All rights reserved.”</summary>
    public string Copyright
    {
        get
        {
            // Local year, read at each call, so the range keeps extending without a rebuild.
            var now = DateTime.Now.Year;
            // A FirstYear equal to or later than this year collapses to the single current year,
            // e.g. 2014 gives "2014–2025" but 2030 gives just "2025".
            var span = FirstYear >= now ? now.ToString() : $"{FirstYear}–{now}";
            return $"© {span} {Vendor.Display}. All rights reserved.";
        }
    }

    /// <summary>Update check target — the product page, else the vendor software index.</summary>
    public string UpdateUrl => ProductPage ?? Vendor.SoftwarePage;

    /// <summary>Runtime/OS/arch, e.g. “.NET 10.0.8 · Linux 6.0 · X64”.</summary>
    public static string SystemInfo =>
        $"{RuntimeInformation.FrameworkDescription} · {RuntimeInformation.OSDescription} · {RuntimeInformation.ProcessArchitecture}";

    /// <summary>Support mailto with product + version prefilled; optional topic appended.</summary>
    public string SupportMailto(string? topic = null)
        => "mailto:" + Vendor.Email + "?subject=" + Uri.EscapeDataString(
            Product + " " + Version + (topic is { Length: > 0 } ? " – " + topic : ""));

    /// <summary>Plain text (e.g. for a “Copy” button).</summary>
    public string ToText()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"{Product} {Version}");
        if (Description is { Length: > 0 }) sb.AppendLine(Description);
        sb.AppendLine();
        sb.AppendLine(Copyright);
        sb.AppendLine($"Vendor:   {Vendor.Name}, {Vendor.Company}");
        sb.AppendLine($"          {Vendor.Address}");
        sb.AppendLine($"Mail:     {Vendor.Email}");
        sb.AppendLine($"Website:  {Vendor.Website}");
        if (ProductPage is { Length: > 0 }) sb.AppendLine($"Product:  {ProductPage}");
        if (DocumentationUrl is { Length: > 0 }) sb.AppendLine($"Docs:     {DocumentationUrl}");
        // Invoked once here and its result reused, since the delegate may do live work such as a
        // license check.
        var license = LicenseState?.Invoke();
        if (license is { Length: > 0 }) sb.AppendLine($"License:  {license}");
        // BuildDate is UTC, so the printed day can differ from the local calendar day.
        if (BuildDate is { } built) sb.AppendLine($"Build:    {built:yyyy-MM-dd}");
        sb.AppendLine($"System:   {SystemInfo}");
        if (ThirdParties.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("Third-party components:");
            foreach (var t in ThirdParties)
                sb.AppendLine($"  {t.Name} – {t.License}");
        }
        // Strips the trailing newline left by the last AppendLine, so copied text ends without a
        // blank line.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// JSON-serializable dictionary (System.Text.Json- and Newtonsoft-friendly) — for any
    /// app/frontend that wants the data without this library's object model.
    /// </summary>
    public Dictionary<string, object?> ToDictionary() => new()
    {
        ["product"] = Product,
        ["version"] = Version,
        ["description"] = Description,
        ["copyright"] = Copyright,
        ["buildDate"] = BuildDate?.ToString("yyyy-MM-dd"),
        ["system"] = SystemInfo,
        ["license"] = LicenseState?.Invoke(),
        ["productPage"] = ProductPage,
        ["documentation"] = DocumentationUrl,
        ["updateUrl"] = UpdateUrl,
        ["support"] = SupportMailto(),
        ["vendor"] = new Dictionary<string, object?>
        {
            ["name"] = Vendor.Name,
            ["company"] = Vendor.Company,
            ["address"] = Vendor.Address,
            ["email"] = Vendor.Email,
            ["website"] = Vendor.Website,
            ["software"] = Vendor.SoftwarePage,
            ["legalNotice"] = Vendor.LegalNotice,
            ["privacy"] = Vendor.Privacy,
        },
        ["thirdParties"] = ThirdParties.Select(t => new Dictionary<string, object?>
        {
            ["name"] = t.Name, ["license"] = t.License, ["url"] = t.Url,
        }).ToList(),
    };

    /// <summary>
    /// URL for a named link: "website", "software", "product", "update",
    /// "documentation", "support", "legal", "privacy". Unknown key → null.
    /// </summary>
    public string? Link(string key) => key switch
    {
        "website" => Vendor.Website,
        "software" => Vendor.SoftwarePage,
        "product" => ProductPage ?? Vendor.SoftwarePage,
        "update" => UpdateUrl,
        "documentation" => DocumentationUrl,
        "support" => SupportMailto(),
        "legal" => Vendor.LegalNotice,
        "privacy" => Vendor.Privacy,
        _ => null,
    };
}

using System.Text.Encodings.Web;
using System.Text.Json;
using Zenmetra.About;

// What an app does with the library: declare its About data once, then show the renderings.
var about = new AppAbout
{
    Product = "Sample Clock",
    Description = "The time clock with a printed time sheet.",
    FirstYear = 2014,
    Assembly = typeof(Program).Assembly,
    LicenseState = () => "Unlicensed trial",
    ThirdParties = [new ThirdParty("PDFsharp", "MIT"), new ThirdParty("Avalonia UI", "MIT")],
};

Console.WriteLine(about.ToText());
Console.WriteLine();
// Relaxed escaping keeps "©" and "–" readable in the printed JSON.
Console.WriteLine(JsonSerializer.Serialize(about.ToDictionary(),
    new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
Console.WriteLine();
foreach (var key in new[] { "website", "software", "product", "update", "documentation", "support", "legal", "privacy" })
    Console.WriteLine($"{key,-14} {about.Link(key) ?? "(none)"}");

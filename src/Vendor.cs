namespace Zenmetra.About;

/// <summary>The publishing person/imprint — shared by every product built and sold by it.</summary>
public static class Vendor
{
    /// <summary>
    /// Constants are baked into calling assemblies at compile time; changing a value needs those
    /// callers rebuilt, not just this one.
    /// </summary>
    public const string Name = "Jane Example";
    public const string Company = "Example Software";
    public const string Street = "Sample Street 1";
    public const string PostalCode = "12345";
    public const string City = "Sampletown";
    public const string Country = "Germany";
    public const string Email = "contact@vendor.example";
    public const string Website = "https://vendor.example";
    public const string SoftwarePage = "https://vendor.example/software/";
    /// <summary>Legal notice (Impressum) — German law; required for commercial publication.</summary>
    public const string LegalNotice = "https://vendor.example/impressum/";
    public const string Privacy = "https://vendor.example/datenschutz/";

    /// <summary>“{Name} · {Company}”.</summary>
    public static string Display => $"{Name} · {Company}";

    /// <summary>One-line postal address, e.g. for an About dialog.</summary>
    public static string Address => $"{Street}, {PostalCode} {City}, {Country}";
}

/*
 * Converts a Word file to PDF with Syncfusion DocIO. ToPdf looks up the license key on every call
 * but registers it once per process, tracked by a static flag. It then loads the document, renders
 * it to a PDF and writes it to the destination file.
 */
using System.IO;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.Licensing;
using Syncfusion.Pdf;
using Syncfusion.Telemetry;

namespace RenreRel;

// Converts Word documents to PDF with Syncfusion's DocIO .NET SDK.
// Needs a Syncfusion license key.
public static class SyncfusionWord
{
    /// <summary>
    /// Telemetry is switched off before any member of the class is first used.
    /// </summary>
    static SyncfusionWord() => Telemetry.IsTelemetryEnabled = false;

    /// <summary>
    /// Set after the first registration so that later calls skip it.
    /// </summary>
    private static bool registered;

    public static void ToPdf(string file, string dest)
    {
        var key = LicenseKey() ?? throw new InvalidOperationException("Syncfusion license key was not found. Save the key as syncfusion.lic next to the program, or in %AppData%\\RenreRel\\syncfusion.lic. A community license is free for qualifying users at syncfusion.com.");
        if (!registered) { SyncfusionLicenseProvider.RegisterLicense(key); registered = true; }

        using var source = File.OpenRead(file);
        // FormatType.Automatic lets DocIO detect the document format from the file.
        using var word = new WordDocument(source, FormatType.Automatic);
        using var renderer = new DocIORenderer();
        using var pdf = renderer.ConvertToPDF(word);
        using var output = File.Create(dest);
        pdf.Save(output);
    }

    private static string? LicenseKey()
    {
        // The environment variable takes precedence over the files; a whitespace-only value counts
        // as unset.
        var env = Environment.GetEnvironmentVariable("SYNCFUSION_LICENSE") ?? "";
        if (!string.IsNullOrWhiteSpace(env)) return env.Trim();

        // The program folder is checked before AppData, and an empty key file falls through to the
        // next location.
        foreach (var path in new[]
        {
            Path.Combine(AppContext.BaseDirectory, "syncfusion.lic"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenreRel", "syncfusion.lic")
        })
            if (File.Exists(path)) { var key = File.ReadAllText(path).Trim(); if (key.Length > 0) return key; }

        return null;
    }
}

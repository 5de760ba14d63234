/*
 * Implements PDF tools that read files and write the result to a destination path or folder, or
 * return text. Most page operations either open the source in import mode and copy chosen pages
 * into a new PdfDocument, or open it in modify mode, change it in place and save it under the
 * destination name. Page lists typed by the user go through ParsePages, which turns 1-based
 * numbers and ranges into checked 0-based indexes. Word conversion runs LibreOffice's soffice as a
 * child process, and text extraction uses PdfPig instead of PDFsharp.
 */
using System.Diagnostics;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace RenreRel;

public static class PdfWork
{
    /// <summary>
    /// Runs before any member is first used, so PDFsharp can resolve installed fonts such as the
    /// Arial used by Watermark and PageNumbers when running on Windows.
    /// </summary>
    static PdfWork() => PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;

    public static void Merge(IReadOnlyList<string> files, string dest)
    {
        // Merging a single file is rejected, and so is an empty list.
        if (files.Count < 2) throw new InvalidOperationException("Select at least two PDF files.");
        using var output = new PdfDocument();
        foreach (var file in files)
        {
            // Pages can only be added to another PDFsharp document from a source opened in import
            // mode.
            using var doc = OpenImport(file);
            foreach (PdfPage page in doc.Pages) output.AddPage(page);
        }
        output.Save(dest);
    }

    public static int Split(string file, string folder)
    {
        using var input = OpenImport(file);
        var name = Path.GetFileNameWithoutExtension(file);
        // Files are numbered from 1: a 3-page "report.pdf" gives report_page_1.pdf to
        // report_page_3.pdf in the folder.
        for (int i = 0; i < input.PageCount; i++)
        {
            using var one = new PdfDocument();
            one.AddPage(input.Pages[i]);
            one.Save(Path.Combine(folder, $"{name}_page_{i + 1}.pdf"));
        }
        return input.PageCount;
    }

    public static void Extract(string file, string pages, string dest)
    {
        using var input = OpenImport(file);
        // Selection order and duplicates are kept, so "3,1,1" writes page 3 followed by page 1
        // twice.
        var keep = ParsePages(pages, input.PageCount);
        using var output = new PdfDocument();
        foreach (var index in keep) output.AddPage(input.Pages[index]);
        output.Save(dest);
    }

    public static void Rotate(string file, string pages, int angle, string dest)
    {
        if (angle != 90 && angle != 180 && angle != 270) throw new ArgumentException("Angle must be 90, 180 or 270.");
        using var input = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
        // "all" is matched without regard to case; any other text is parsed as a page list.
        var indexes = pages.Equals("all", StringComparison.OrdinalIgnoreCase) ? Enumerable.Range(0, input.PageCount) : ParsePages(pages, input.PageCount);
        // A page listed twice is turned twice, and the modulo keeps the angle below 360: an
        // existing 270 plus 180 gives 90.
        foreach (var index in indexes) input.Pages[index].Rotate = (input.Pages[index].Rotate + angle) % 360;
        input.Save(dest);
    }

    public static void Reorder(string file, string order, string dest)
    {
        using var input = OpenImport(file);
        var keep = ParsePages(order, input.PageCount);
        // ParsePages has already checked every index against the page count, so the right count
        // with no repeats means each page appears exactly once; for 3 pages, "1,2,2" fails the
        // repeat check.
        if (keep.Count != input.PageCount || keep.Distinct().Count() != input.PageCount)
            throw new ArgumentException("Enter every page exactly once.");
        using var output = new PdfDocument();
        foreach (var index in keep) output.AddPage(input.Pages[index]);
        output.Save(dest);
    }

    public static void Compress(string file, string dest)
    {
        using var input = OpenImport(file);
        using var output = new PdfDocument();
        output.Options.CompressContentStreams = true;
        // PDFsharp compresses only the streams it has read as page contents, so each copied
        // page's Contents is read once.
        foreach (PdfPage page in input.Pages) _ = output.AddPage(page).Contents;
        output.Save(dest);
    }

    public static void ImagesToPdf(IReadOnlyList<string> files, string dest)
    {
        if (files.Count == 0) throw new InvalidOperationException("Select at least one image.");
        using var doc = new PdfDocument();
        foreach (var path in files)
        {
            using var image = XImage.FromFile(path);
            var page = doc.AddPage();
            // Each image gets its own page sized to the image's size in points, so it fills the
            // page exactly.
            page.Width = XUnit.FromPoint(image.PointWidth);
            page.Height = XUnit.FromPoint(image.PointHeight);
            using var gfx = XGraphics.FromPdfPage(page);
            gfx.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
        }
        doc.Save(dest);
    }

    public static void WordToPdf(string file, string folder)
    {
        // With UseShellExecute off, soffice is looked up on PATH, and ArgumentList passes each
        // argument separately, so paths containing spaces need no quoting.
        var startInfo = new ProcessStartInfo("soffice") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true, RedirectStandardOutput = true };
        foreach (var argument in new[] { "--headless", "--convert-to", "pdf", "--outdir", folder, file }) startInfo.ArgumentList.Add(argument);
        try
        {
            using var process = Process.Start(startInfo) ?? throw new InvalidOperationException("Could not start LibreOffice.");
            // Both pipes are read while soffice runs, so a full pipe can't block it.
            var error = process.StandardError.ReadToEndAsync();
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // A nonzero exit reports whatever soffice wrote to standard error.
            if (process.ExitCode != 0) throw new InvalidOperationException(error.Result);
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // Raised when the executable cannot be started at all, for example when it is not on
            // PATH.
            throw new InvalidOperationException("Could not start LibreOffice. Install LibreOffice and ensure soffice.exe is on PATH.");
        }
    }

    public static void Watermark(string file, string text, string dest)
    {
        using var doc = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
        foreach (var page in doc.Pages)
        {
            // Append mode draws on top of the existing page content instead of replacing it.
            using var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            var font = new XFont("Arial", 42, XFontStyleEx.Bold);
            // An alpha of 90 out of 255 makes the grey text translucent, centred over the whole
            // page.
            gfx.DrawString(text, font, new XSolidBrush(XColor.FromArgb(90, 130, 130, 130)),
                new XRect(0, 0, page.Width.Point, page.Height.Point), XStringFormats.Center);
        }
        doc.Save(dest);
    }

    public static void PageNumbers(string file, string dest)
    {
        using var doc = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
        var font = new XFont("Arial", 10);
        for (int i = 0; i < doc.PageCount; i++)
        {
            var page = doc.Pages[i];
            using var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            // Writes text such as "3 / 10", centred horizontally in an 18-point band whose top
            // sits 30 points above the bottom edge.
            gfx.DrawString($"{i + 1} / {doc.PageCount}", font, XBrushes.Black,
                new XRect(0, page.Height.Point - 30, page.Width.Point, 18), XStringFormats.Center);
        }
        doc.Save(dest);
    }

    public static void Protect(string file, string password, string dest)
    {
        // Whitespace-only passwords are rejected along with empty ones.
        if (string.IsNullOrWhiteSpace(password)) throw new ArgumentException("Password cannot be empty.");
        using var doc = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
        // The same value serves as both user and owner password.
        doc.SecuritySettings.UserPassword = password;
        doc.SecuritySettings.OwnerPassword = password;
        doc.Save(dest);
    }

    public static void Unlock(string file, string password, string dest)
    {
        // The password opens the file; copying its pages into a fresh document gives an output
        // without the source's security settings, and only these four info fields are carried
        // over.
        using var locked = PdfReader.Open(file, password, PdfDocumentOpenMode.Import);
        using var output = new PdfDocument();
        foreach (PdfPage page in locked.Pages) output.AddPage(page);
        output.Info.Title = locked.Info.Title;
        output.Info.Author = locked.Info.Author;
        output.Info.Subject = locked.Info.Subject;
        output.Info.Keywords = locked.Info.Keywords;
        output.Save(dest);
    }

    public static string Metadata(string file)
    {
        using var doc = PdfReader.Open(file, PdfDocumentOpenMode.Import);
        var info = doc.Info;
        // One field per line, followed by the page count.
        return $"Title: {info.Title}{Environment.NewLine}Author: {info.Author}{Environment.NewLine}Subject: {info.Subject}{Environment.NewLine}Keywords: {info.Keywords}{Environment.NewLine}Creator: {info.Creator}{Environment.NewLine}Producer: {info.Producer}{Environment.NewLine}Pages: {doc.PageCount}";
    }
    public static void EditMetadata(string file, string title, string author, string subject, string keywords, string dest)
    {
        using var doc = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
        // Each field is overwritten with the given value.
        doc.Info.Title = title; doc.Info.Author = author; doc.Info.Subject = subject; doc.Info.Keywords = keywords;
        doc.Save(dest);
    }

    public static string ExtractText(string file)
    {
        using var doc = UglyToad.PdfPig.PdfDocument.Open(file);
        // Each page's text follows a "--- Page N ---" heading using PdfPig's page number, with a
        // blank line between pages.
        return string.Join(Environment.NewLine + Environment.NewLine, doc.GetPages().Select(p => $"--- Page {p.Number} ---{Environment.NewLine}{p.Text}"));
    }

    /// <summary>
    /// For example, "1, 3-5" with total 6 gives [0, 2, 3, 4]. Whitespace and empty entries are
    /// dropped, order and duplicates are kept, and a reversed range such as "5-3" adds nothing. A
    /// part with more than one dash, or a non-numeric one, raises FormatException. An empty result
    /// or any page outside 1..total raises ArgumentOutOfRangeException.
    /// </summary>
    public static List<int> ParsePages(string value, int total)
    {
        var result = new List<int>();
        foreach (var part in value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var range = part.Split('-');
            if (range.Length == 1) result.Add(int.Parse(range[0]) - 1);
            else if (range.Length == 2)
            {
                var start = int.Parse(range[0]); var end = int.Parse(range[1]);
                for (int i = start; i <= end; i++) result.Add(i - 1);
            }
            else throw new FormatException("Invalid page range.");
        }
        if (result.Count == 0 || result.Any(x => x < 0 || x >= total)) throw new ArgumentOutOfRangeException(nameof(value), $"Pages must be between 1 and {total}.");
        return result;
    }

    /// <summary>
    /// Import mode is what lets callers copy pages out of the document.
    /// </summary>
    private static PdfDocument OpenImport(string path) => PdfReader.Open(path, PdfDocumentOpenMode.Import);
}

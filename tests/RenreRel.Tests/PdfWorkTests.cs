/*
 * Tests PdfWork's PDF operations and SyncfusionWord's licence check. Each test builds input PDFs
 * in its own temporary folder with MakePdf, runs one operation, and reads the output back with
 * PDFsharp (widths, rotation, info) or PdfPig (text). Pages are told apart by their width in
 * points, so a list such as 101, 102, 103 shows the page order after a merge, extract or reorder.
 * Fixed inputs (images and a docx) come from a data folder beside the test assembly.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Xunit;

namespace RenreRel.Tests;

public class PdfWorkTests : IDisposable
{
    // Windows' Arial is not installed here, so PDFsharp's failsafe fonts stand in for it.
    static PdfWorkTests() => PdfSharp.Fonts.GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own uniquely named folder.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("renrerel").FullName;

    /// <summary>
    /// The recursive delete also removes the fake soffice script that the LibreOffice test writes
    /// here.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    private string At(string name) => Path.Combine(dir, name);

    private static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

    /// <summary>
    /// Writes a PDF whose pages are told apart by their widths, with a line of text on each page
    /// where texts are given.
    /// </summary>
    private string MakePdf(string name, double[] widths, string[]? texts = null)
    {
        var path = At(name);
        using var doc = new PdfDocument();
        // Left uncompressed, so that Compress has something to do.
        doc.Options.CompressContentStreams = false;
        for (int i = 0; i < widths.Length; i++)
        {
            var page = doc.AddPage();
            // Only the width is set and the height keeps PDFsharp's default, so the width alone
            // identifies a page.
            page.Width = XUnit.FromPoint(widths[i]);
            using var gfx = XGraphics.FromPdfPage(page);
            // The gray square gives every page drawn content, even a page with no text.
            gfx.DrawRectangle(XBrushes.Gray, 10, 10, 20, 20);
            // When texts is given, it needs at least as many entries as widths.
            if (texts != null) gfx.DrawString(texts[i], new XFont("Arial", 12), XBrushes.Black, 40, 60);
        }
        doc.Save(path);
        return path;
    }

    private static double[] Widths(string path)
    {
        using var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        // Import mode reads the pages without editing them; the widths come back in document
        // order.
        return doc.Pages.Cast<PdfPage>().Select(p => p.Width.Point).ToArray();
    }

    private static string[] Texts(string path)
    {
        using var doc = UglyToad.PdfPig.PdfDocument.Open(path);
        // PdfPig reads the text independently of PDFsharp, which wrote the file.
        return doc.GetPages().Select(p => p.Text).ToArray();
    }

    [Fact]
    public void MergeKeepsEveryPageInOrderAndNeedsTwoFiles()
    {
        var first = MakePdf("a.pdf", [101, 102, 103]);
        var second = MakePdf("b.pdf", [201, 202]);
        PdfWork.Merge([first, second], At("out.pdf"));
        // The three pages of the first file come before the two of the second.
        Assert.Equal([101, 102, 103, 201, 202], Widths(At("out.pdf")));
        // The exact message is part of what is checked.
        var error = Assert.Throws<InvalidOperationException>(() => PdfWork.Merge([first], At("one.pdf")));
        Assert.Equal("Select at least two PDF files.", error.Message);
    }

    [Fact]
    public void SplitWritesOneFileAPage()
    {
        var source = MakePdf("report.pdf", [101, 102, 103]);
        var folder = Directory.CreateDirectory(At("split")).FullName;
        Assert.Equal(3, PdfWork.Split(source, folder));
        // Output files are named after the source's base name, "report", with page numbers
        // starting at 1.
        for (int i = 1; i <= 3; i++) Assert.Equal([100 + i], Widths(Path.Combine(folder, $"report_page_{i}.pdf")));
    }

    [Fact]
    public void ExtractKeepsTheGivenOrder()
    {
        // "3,1-2" gives indices 2, 0, 1, so the widths are 103, 101, 102.
        PdfWork.Extract(MakePdf("in.pdf", [101, 102, 103]), "3,1-2", At("out.pdf"));
        Assert.Equal([103, 101, 102], Widths(At("out.pdf")));
    }

    [Fact]
    public void RotateAddsToTheCurrentAngle()
    {
        var source = MakePdf("in.pdf", [101, 102, 103]);
        PdfWork.Rotate(source, "2", 270, At("once.pdf"));
        // Page 2 gets 270 and then 180 is added to every page: 0+180=180, 270+180=450, which wraps
        // to 90, and 0+180=180.
        PdfWork.Rotate(At("once.pdf"), "ALL", 180, At("twice.pdf"));
        using (var doc = PdfReader.Open(At("twice.pdf"), PdfDocumentOpenMode.Import))
            Assert.Equal([180, 90, 180], doc.Pages.Cast<PdfPage>().Select(p => p.Rotate));
        // A call with lowercase "all" and an angle of 45 must throw ArgumentException.
        Assert.Throws<ArgumentException>(() => PdfWork.Rotate(source, "all", 45, At("bad.pdf")));
    }

    [Fact]
    public void ReorderNeedsEveryPageOnce()
    {
        var source = MakePdf("in.pdf", [101, 102, 103]);
        PdfWork.Reorder(source, "3,1,2", At("out.pdf"));
        Assert.Equal([103, 101, 102], Widths(At("out.pdf")));
        // A repeated page and a missing page are both rejected.
        Assert.Throws<ArgumentException>(() => PdfWork.Reorder(source, "1,1,2", At("repeat.pdf")));
        Assert.Throws<ArgumentException>(() => PdfWork.Reorder(source, "1,2", At("short.pdf")));
    }

    [Fact]
    public void CompressKeepsPagesAndCompressesContent()
    {
        // MakePdf leaves the streams uncompressed, so a FlateDecode filter here shows that
        // Compress added it.
        PdfWork.Compress(MakePdf("in.pdf", [101, 102]), At("out.pdf"));
        using var doc = PdfReader.Open(At("out.pdf"), PdfDocumentOpenMode.Import);
        Assert.Equal(2, doc.PageCount);
        // Read raw, as page.Contents would decode the streams.
        foreach (PdfPage page in doc.Pages)
            Assert.Equal("/FlateDecode", ((PdfDictionary)((PdfReference)page.Elements["/Contents"]!).Value).Elements.GetName("/Filter"));
    }

    [Fact]
    public void ImagesToPdfSizesEachPageToItsImage()
    {
        // The PNG is 24 x 16 pixels with no resolution (72 dpi); the JPEG is 32 x 24 at 144 dpi.
        PdfWork.ImagesToPdf([Data("image.png"), Data("image.jpg")], At("out.pdf"));
        using (var doc = PdfReader.Open(At("out.pdf"), PdfDocumentOpenMode.Import))
            Assert.Equal([(24.0, 16.0), (16.0, 12.0)], doc.Pages.Cast<PdfPage>().Select(p => (p.Width.Point, p.Height.Point)));
        // An empty image list throws.
        Assert.Throws<InvalidOperationException>(() => PdfWork.ImagesToPdf([], At("none.pdf")));
    }

    // The converter that floods its pipes below is a shell script.
    [Fact, System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    public async Task WordToPdfWithLibreOffice()
    {
        // The output goes into dir, named after the input with a .pdf extension.
        PdfWork.WordToPdf(Data("letter.docx"), dir);
        Assert.Contains("Hello from Word", Texts(At("letter.pdf"))[0]);
        // A converter that writes more than a pipe holds must not hang the wait.
        File.WriteAllText(At("soffice"), "#!/bin/sh\nyes converting | head -n 100000\nyes converting | head -n 100000 >&2\n");
        File.SetUnixFileMode(At("soffice"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        // Putting dir first on PATH makes WordToPdf find the fake soffice ahead of the real one.
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        // The call must finish without throwing within 60 seconds, or WaitAsync fails the test
        // with a timeout.
        try { await Task.Run(() => PdfWork.WordToPdf(Data("letter.docx"), dir)).WaitAsync(TimeSpan.FromSeconds(60)); }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }

    [Fact]
    public void WordToPdfWithSyncfusionNeedsALicenseKey()
    {
        Environment.SetEnvironmentVariable("SYNCFUSION_LICENSE", null);
        var error = Assert.Throws<InvalidOperationException>(() => SyncfusionWord.ToPdf(Data("letter.docx"), At("out.pdf")));
        Assert.StartsWith("Syncfusion license key was not found.", error.Message);
        // A failed check must leave no output file behind.
        Assert.False(File.Exists(At("out.pdf")));
    }

    [Fact]
    public void ExtractTextHeadsEachPage()
    {
        var text = PdfWork.ExtractText(MakePdf("in.pdf", [300, 300], ["Alpha", "Beta"]));
        // Each marker must be found, and the ascending indices show each page header comes before
        // that page's text.
        var marks = new[] { "--- Page 1 ---", "Alpha", "--- Page 2 ---", "Beta" }.Select(m => text.IndexOf(m)).ToArray();
        Assert.DoesNotContain(-1, marks);
        Assert.Equal(marks.Order(), marks);
    }

    [Fact]
    public void WatermarkIsOnEveryPage()
    {
        PdfWork.Watermark(MakePdf("in.pdf", [300, 300]), "DRAFT", At("out.pdf"));
        Assert.All(Texts(At("out.pdf")), text => Assert.Contains("DRAFT", text));
    }

    [Fact]
    public void PageNumbersCountThePages()
    {
        PdfWork.PageNumbers(MakePdf("in.pdf", [300, 300, 300]), At("out.pdf"));
        var texts = Texts(At("out.pdf"));
        // Page i+1 carries "i+1 / 3".
        for (int i = 0; i < 3; i++) Assert.Contains($"{i + 1} / 3", texts[i]);
    }

    [Fact]
    public void ProtectNeedsThePasswordToOpen()
    {
        var source = MakePdf("in.pdf", [101]);
        PdfWork.Protect(source, "secret", At("out.pdf"));
        using (PdfReader.Open(At("out.pdf"), "secret", PdfDocumentOpenMode.Import)) { }
        // Opening without the password must fail with any exception.
        Assert.ThrowsAny<Exception>(() => PdfReader.Open(At("out.pdf"), PdfDocumentOpenMode.Import).Dispose());
        Assert.Throws<ArgumentException>(() => PdfWork.Protect(source, "", At("empty.pdf")));
        // Empty and whitespace-only passwords are both rejected.
        Assert.Throws<ArgumentException>(() => PdfWork.Protect(source, "  ", At("blank.pdf")));
    }

    [Fact]
    public void UnlockRemovesThePasswordAndKeepsTheInfo()
    {
        PdfWork.EditMetadata(MakePdf("in.pdf", [101]), "Title", "Author", "Subject", "Keywords", At("info.pdf"));
        PdfWork.Protect(At("info.pdf"), "secret", At("locked.pdf"));
        PdfWork.Unlock(At("locked.pdf"), "secret", At("out.pdf"));
        using (var doc = PdfReader.Open(At("out.pdf"), PdfDocumentOpenMode.Import))
            Assert.Equal(("Title", "Author", "Subject", "Keywords"), (doc.Info.Title, doc.Info.Author, doc.Info.Subject, doc.Info.Keywords));
        Assert.ThrowsAny<Exception>(() => PdfWork.Unlock(At("locked.pdf"), "wrong", At("wrong.pdf")));
    }

    [Fact]
    public void EditedMetadataComesBack()
    {
        PdfWork.EditMetadata(MakePdf("in.pdf", [101, 102]), "My title", "Me", "Tests", "pdf, tools", At("out.pdf"));
        var lines = PdfWork.Metadata(At("out.pdf")).Split(Environment.NewLine);
        // Subset allows Metadata to return further lines beyond the five checked.
        Assert.Subset(lines.ToHashSet(), new HashSet<string> { "Title: My title", "Author: Me", "Subject: Tests", "Keywords: pdf, tools", "Pages: 2" });
    }

    [Fact]
    public void ParsePagesRules()
    {
        // Pages are given from 1 and come back as indices from 0, and spaces are allowed.
        Assert.Equal([0, 2, 3, 4], PdfWork.ParsePages("1, 3-5", 5));
        // Order and duplicates are kept, and a reversed range adds nothing.
        Assert.Equal([2, 0, 0], PdfWork.ParsePages("3,1,1,5-4", 5));
        Assert.Throws<FormatException>(() => PdfWork.ParsePages("1-2-3", 5));
        Assert.Throws<ArgumentOutOfRangeException>(() => PdfWork.ParsePages("0", 5));
        Assert.Throws<ArgumentOutOfRangeException>(() => PdfWork.ParsePages("4-6", 5));
        // On its own, "5-4" throws, although inside the list above it only added nothing.
        Assert.Throws<ArgumentOutOfRangeException>(() => PdfWork.ParsePages("5-4", 5));
    }
}

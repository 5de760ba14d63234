// Stand-in for Syncfusion's Word to PDF renderer, which no registry here serves. The renderer is
// not rebuilt, so it refuses to render.
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;

namespace Syncfusion.DocIORenderer;

public sealed class DocIORenderer : IDisposable
{
    public PdfDocument ConvertToPDF(WordDocument document) => throw new NotSupportedException("Syncfusion's renderer is a stand-in here and cannot render Word documents.");

    public void Dispose() { }
}

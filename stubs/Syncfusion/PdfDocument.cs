// Stand-in for Syncfusion's PDF document, which no registry here serves. Nothing renders one, so
// it has nothing to save.
namespace Syncfusion.Pdf;

public sealed class PdfDocument : IDisposable
{
    public void Save(Stream stream) => throw new NotSupportedException("Syncfusion's PDF library is a stand-in here and has nothing to save.");

    public void Dispose() { }
}

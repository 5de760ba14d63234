// Stand-in for Syncfusion DocIO's Word document, which no registry here serves. The Word engine
// is not rebuilt, so it refuses to load.
using Syncfusion.DocIO;

namespace Syncfusion.DocIO.DLS;

public sealed class WordDocument : IDisposable
{
    public WordDocument(Stream stream, FormatType type) => throw new NotSupportedException("Syncfusion DocIO is a stand-in here and cannot load Word documents.");

    public void Dispose() { }
}

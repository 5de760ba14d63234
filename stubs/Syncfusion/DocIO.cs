// Stand-in for Syncfusion DocIO's format types, which no registry here serves.
namespace Syncfusion.DocIO;

public enum FormatType { Automatic }

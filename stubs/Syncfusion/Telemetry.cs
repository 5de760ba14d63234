// Stand-in for Syncfusion's telemetry switch, which no registry here serves.
namespace Syncfusion.Telemetry;

public static class Telemetry
{
    public static bool IsTelemetryEnabled { get; set; } = true;
}

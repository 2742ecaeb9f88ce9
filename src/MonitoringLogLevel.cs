/*
 * Severity levels in ascending order; the service's level comparisons rely on this order.
 */
namespace Jalvavik.Monitoring;

public enum MonitoringLogLevel
{
    Trace,
    Debug,
    Information,
    Warning,
    Error,
    Critical,
    None
}

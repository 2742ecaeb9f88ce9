/*
 * No-op service returned by the factory when no provider is set: every call is discarded, so
 * callers can log before setup without checks.
 */
using Jalvavik.Monitoring.Abstract;

namespace Jalvavik.Monitoring;

internal class NullMonitoringService : IMonitoringService
{
    /// <summary>
    /// Level defaults to Trace, the first enum value, so IsLevelEnabled returns true for every
    /// level even though nothing is written.
    /// </summary>
    public MonitoringLogLevel Level { get; set; }
    public string ContextName => "ApiNullMonitoringContext";
    public void UpdateOrAddGlobalAttributes((string name, object? value)[] attributes) 
    {
        
    }
    public void ClearGlobalAttributes() { }
    public void Log(string context, MonitoringLogLevel logLevel, (string name, object? value)[]? attributes, string message, params object[] messageArgs) {}
    public void AddTraceEvent(string context, string message, (string name, object? value)[]? tags) {}
    public void AddTraceTags((string name, object? value)[] tags) {}
    public void LogException(string context, Exception exception, (string name, object? value)[]? attributes) {}
    public void RecordCounter(string name, long value, string? unit, (string name, object? value)[]? tags, string? description) {}
    public void RecordDuration(string name, TimeSpan timeSpan, string? unit, (string name, object? value)[]? tags, string? description) {}
}

/// <summary>
/// Lets the factory return a no-op for typed requests too.
/// </summary>
internal class NullMonitoringService<TMonitoring> : NullMonitoringService, IMonitoringService<TMonitoring>
{
}

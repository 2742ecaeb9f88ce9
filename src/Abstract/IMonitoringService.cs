/*
 * Defines the monitoring API that callers use: leveled logging, exception logging, trace events
 * and tags, counters, durations, and attributes attached to every log entry. Implementers supply
 * only the core members, which take an explicit context and the full argument list. The default
 * methods below fill in ContextName, a fixed level, or a null unit and description, then forward
 * to those core members. Default interface members can only be called through an
 * IMonitoringService-typed reference. The generic form adds no members and lets dependency
 * injection give each consumer type its own service.
 */
using System;
using Jalvavik.Monitoring.Factory;

namespace Jalvavik.Monitoring.Abstract;

public interface IMonitoringService
{
    string ContextName { get; }
    MonitoringLogLevel Level { get; set; }
    /// <summary>
    /// How attributes are stored is left to the implementation; in MonitoringService they are
    /// shared by every instance.
    /// </summary>
    void UpdateOrAddGlobalAttributes((string name, object? value)[]attributes);
    void ClearGlobalAttributes();
    void AddTraceEvent(string context, string message, (string name, object? value)[]? tags = null);
    void AddTraceTags((string name, object? value)[] tags);
    void LogException(string context, Exception exception, (string name, object? value)[]? attributes = null);
    /// <summary>
    /// Core log member that every level shortcut forwards to; messageArgs go to sinks together with
    /// the template.
    /// </summary>
    void Log(string context, MonitoringLogLevel logLevel, (string name, object? value)[]? attributes, string message, params object[] messageArgs);
    void RecordCounter(string name, long value, string? unit = null, (string name, object? value)[]? tags = null, string? description = null);
    void RecordDuration(string name, TimeSpan timeSpan, string? unit = null, (string name, object? value)[]? tags = null, string? description = null);

    /// <summary>
    /// Level is the lowest severity that passes, using enum order. With Level = Warning,
    /// Information gives false and Error gives true.
    /// </summary>
    public bool IsLevelEnabled(MonitoringLogLevel logLevel)
    {
        return Level <= logLevel;
    }
    
    /// <summary>
    /// The context-free overloads take ContextName from the implementation, so a typed service tags
    /// entries with its own context.
    /// </summary>
    public void AddTraceEvent(string message, (string name, object? value)[]? tags = null) => 
        AddTraceEvent(ContextName, message, tags);
    public void AddTraceTag(string name, object? value ) => AddTraceTags([(name, value)]);
    public void LogException(Exception exception, (string name, object? value)[]? attributes = null) => 
        LogException(ContextName, exception, attributes);
    public void Log(MonitoringLogLevel logLevel, (string name, object? value)[]? attributes, string message, params object[] messageArgs) =>
        Log(ContextName, logLevel, attributes, message, messageArgs);
    public void Log(MonitoringLogLevel logLevel, string message, params object[] messageArgs) =>
        Log(ContextName, logLevel, null, message, messageArgs);
        
    /// <summary>
    /// Each level shortcut fixes the level and passes null attributes when none are given;
    /// filtering by Level is left to the core Log.
    /// </summary>
    public void LogTrace((string name, object? value)[]? attributes, string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Trace, attributes, message, messageArgs);
    public void LogTrace(string message, params object[] messageArgs) => 
        Log(ContextName, MonitoringLogLevel.Trace, null, message, messageArgs);

    public void LogDebug((string name, object? value)[]? attributes, string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Debug, attributes, message, messageArgs);
    public void LogDebug(string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Debug, null, message, messageArgs);
        
    public void LogInformation((string name, object? value)[]? attributes, string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Information, attributes, message, messageArgs);
    public void LogInformation(string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Information, null, message, messageArgs);

    public void LogWarning((string name, object? value)[]? attributes, string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Warning, attributes, message, messageArgs);
    public void LogWarning(string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Warning, null, message, messageArgs);

    public void LogError((string name, object? value)[]? attributes, string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Error, attributes, message, messageArgs);
    public void LogError(string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Error, null, message, messageArgs);
        
    public void LogCritical((string name, object? value)[]? attributes, string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Critical, attributes, message, messageArgs);
    public void LogCritical(string message, params object[] messageArgs) =>
        Log(ContextName, MonitoringLogLevel.Critical, null, message, messageArgs);

    /// <summary>
    /// The short forms pass null for unit and description, which implementations receive unchanged.
    /// </summary>
    public void RecordCounter(string name, long value, (string name, object? value)[]? tags = null) =>
        RecordCounter(name, value, null, tags, null);
    public void RecordDuration(string name, TimeSpan timeSpan, (string name, object? value)[]? tags = null) => 
        RecordDuration(name, timeSpan, null, tags, null);
}

/// <summary>
/// Marker interface keyed by a consumer type; it adds no members.
/// </summary>
public interface IMonitoringService<TMonitoring> : IMonitoringService
{
}

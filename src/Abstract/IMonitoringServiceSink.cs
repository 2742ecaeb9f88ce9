/*
 * Contract for an output backend: it receives already-merged attribute and tag dictionaries, and
 * takes part in two setup stages, registering services before the container is built and reading
 * from the provider afterwards.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Monitoring.Abstract;

public interface IMonitoringServiceSink
{
    /// <summary>
    /// Name is the key for the sink in MonitoringServiceOptions, so two sinks cannot share one.
    /// </summary>
    public string Name { get; }
    void LogException(string context, Exception exception, IDictionary<string, object?> attributes);
    void Log(string context, MonitoringLogLevel logLevel, IDictionary<string, object?> attributes, string message, params object[] messageArgs);
    void AddTraceEvent(string context, string message, IDictionary<string, object?> tags);
    void AddTraceTags(IDictionary<string, object?> tags);
    void RecordCounter(string name, long value, string unit, IDictionary<string, object?> tags, string description);
    void RecordDuration(string name, TimeSpan timeSpan, string unit, IDictionary<string, object?> tags, string description);
    
    void ConfigureForServices(IServiceCollection services);
    void ConfigureForBuiltServices(IServiceProvider provider);
}

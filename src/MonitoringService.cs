/*
 * Default IMonitoringService: converts tuple arrays into dictionaries and sends each call to every
 * sink in the configured options. Log and LogException build attributes in layers: ambient
 * MonitoringLogContext properties, then per-call attributes, then process-wide global attributes,
 * with later layers overwriting earlier keys. Counters, durations and trace calls skip the level
 * check and both of those extra layers.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Options;
using Jalvavik.Core.Utils;
using Jalvavik.Monitoring.Abstract;
using Jalvavik.Monitoring.Dependency;
using Jalvavik.Monitoring.Factory;

namespace Jalvavik.Monitoring;

public class MonitoringService : IMonitoringService
{
    /// <summary>
    /// Static, so global attributes are shared by every MonitoringService instance, including typed
    /// ones, and across threads.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> _globalAttributes = new ConcurrentDictionary<string, object>();

    private const string LogContextName = "DefaultContextName";
    private readonly MonitoringServiceOptions _options;

    public MonitoringService(IOptions<MonitoringServiceOptions> options)
    {
        _options = options.Value ?? throw new ArgumentNullException(nameof(options));
        // Resolving the service fails here until both setup stages of the options have run.
        if (!_options.Configured) {
            throw new InvalidOperationException("Monitoring not configured!");
        }
        // Level is copied here, so a later change to options.LogLevel does not affect this
        // instance.
        this.Level = _options.LogLevel;
    }

    /// <summary>
    /// Goes through the factory, so it yields a no-op service until a provider has been set.
    /// </summary>
    public static IMonitoringService Instance => MonitoringServiceFactory.GetInstance();

    public MonitoringLogLevel Level { get; set; }
    string IMonitoringService.ContextName => LogContextName;

    public void UpdateOrAddGlobalAttributes((string name, object? value)[] attributes)
    {
        foreach (var attribute in attributes)
        {
            // A repeated name overwrites the earlier value.
            _globalAttributes[attribute.name] = attribute.value!;
        }
    }

    public void ClearGlobalAttributes()
    {
        _globalAttributes.Clear();
    }

    public void RecordCounter(string name, long value, string? unit, (string name, object? value)[]? tags, string? description) {
        // A repeated tag name keeps the last value, and null tags give an empty dictionary; a null
        // unit or description reaches the sinks as null.
        var tagsDict = new Dictionary<string, object?>();
        if(tags != null) {
            foreach (var tag in tags)
            {
                tagsDict[tag.name] = tag.value;
            }
        }
        foreach (var sink in _options.GetSinks())
        {
            sink.RecordCounter(name, value, unit!, tagsDict, description!);
        }
    }

    public void RecordDuration(string name, TimeSpan timeSpan, string? unit, (string name, object? value)[]? tags, string? description) {
        var tagsDict = new Dictionary<string, object?>();
        if(tags != null) {
            foreach (var tag in tags)
            {
                tagsDict[tag.name] = tag.value;
            }
        }
        foreach (var sink in _options.GetSinks())
        {
            sink.RecordDuration(name, timeSpan, unit!, tagsDict, description!);
        }
    }

    void IMonitoringService.Log(string context, MonitoringLogLevel logLevel, (string name, object? value)[]? attributes, string message, params object[] messageArgs)
    {
        // Entries below Level are dropped before any work is done; for example, Level Information
        // drops Debug.
        if (this.Level > logLevel) {
            return;
        }
        
        // Copied so that per-call and global keys never alter the ambient context.
        var updatedAttributes = new Dictionary<string, object?>(MonitoringLogContext.Current.AdditionalProperties);
        if(attributes != null) {
            foreach (var attribute in attributes)
            {
                updatedAttributes[attribute.name] = attribute.value;
            }
        }
        
        // Global attributes run last and win: a call passing ("env", "x") is overridden by a
        // global "env".
        foreach (var attribute in _globalAttributes)
        {
            updatedAttributes[attribute.Key] = attribute.Value;
        }

        // Set after all layers, so it replaces any attribute with that key.
        updatedAttributes["messageTemplate"] = message;

        foreach (var sink in _options.GetSinks())
        {
            // Every sink receives the same dictionary instance.
            sink.Log(context, logLevel, updatedAttributes, message, messageArgs);
        }
    }

    void IMonitoringService.AddTraceEvent(string context, string message, (string name, object? value)[]? tags)
    {
        var tagsDict = new Dictionary<string, object?>();
        if(tags != null) {
            foreach (var tag in tags)
            {
                tagsDict[tag.name] = tag.value;
            }
        }
        foreach (var sink in _options.GetSinks())
        {
            sink.AddTraceEvent(context, message, tagsDict);
        }
    }

    void IMonitoringService.AddTraceTags((string name, object? value)[] tags)
    {
        var tagsDict = new Dictionary<string, object?>();
        foreach (var tag in tags)
        {
            tagsDict[tag.name] = tag.value;
        }
        foreach (var sink in _options.GetSinks())
        {
            sink.AddTraceTags(tagsDict);
        }
    }

    /// <summary>
    /// Unlike Log, exceptions are sent regardless of Level, and no messageTemplate is added.
    /// </summary>
    void IMonitoringService.LogException(string context, Exception exception, (string name, object? value)[]? attributes)
    {
        var updatedAttributes = new Dictionary<string, object?>(MonitoringLogContext.Current.AdditionalProperties);
        if(attributes != null) {
            foreach (var attribute in attributes)
            {
                updatedAttributes[attribute.name] = attribute.value;
            }
        }
        
        foreach (var attribute in _globalAttributes)
        {
            updatedAttributes[attribute.Key] = attribute.Value;
        }
        
        foreach (var sink in _options.GetSinks())
        {
            sink.LogException(context, exception, updatedAttributes);
        }
    }
}

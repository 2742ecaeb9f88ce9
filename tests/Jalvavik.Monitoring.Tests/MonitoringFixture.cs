/*
 * Builds the shared state for the tests once, since the library can only be configured once per
 * process. The constructor first captures what exists before setup: it takes no-op services from
 * the factory, logs through them, and builds a MonitoringService early to record its error. Only
 * then does it call UseMonitoringService, so that the unconfigured state is observed before it is
 * lost for good. Two recording sinks at Information level let Capture check that every call fans
 * out identically.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Jalvavik.Monitoring.Abstract;
using Jalvavik.Monitoring.Dependency;
using Jalvavik.Monitoring.Factory;

namespace Jalvavik.Monitoring.Tests;

/// <summary>
/// Configures once per process, as the library allows, and keeps what was seen before that.
/// </summary>
public class MonitoringFixture
{
    public RecordingSink Sink { get; } = new("first");
    public RecordingSink OtherSink { get; } = new("second");
    public IServiceProvider Provider { get; }
    public IMonitoringService[] NullServices { get; }
    public int NullServiceCalls { get; }
    public Exception? NotConfiguredError { get; }

    public MonitoringFixture()
    {
        // These are fetched before the factory has a provider, so they are the no-op services the
        // tests check.
        NullServices = [MonitoringServiceFactory.GetInstance(), MonitoringServiceFactory.GetInstance<MonitoringFixture>()];
        var provider = new ServiceCollection()
            .AddMonitoringService(options =>
            {
                options.LogLevel = MonitoringLogLevel.Information;
                options.AddSink(Sink);
                options.AddSink(OtherSink);
            })
            .BuildServiceProvider();
        foreach (var service in NullServices)
        {
            service.LogCritical("dropped");
        }
        // No-op services reach no sink, so this count is expected to stay 0.
        NullServiceCalls = Sink.Calls.Count;
        // Building a service before UseMonitoringService throws; Record.Exception keeps the
        // exception, or null if nothing was thrown.
        NotConfiguredError = Record.Exception(() => new MonitoringService(provider.GetRequiredService<IOptions<MonitoringServiceOptions>>()));
        Provider = provider.UseMonitoringService();
    }

    public IMonitoringService Service => Provider.GetRequiredService<IMonitoringService>();

    /// <summary>
    /// Runs the calls and returns what the first sink received, checking the second got the same.
    /// </summary>
    public List<object?[]> Capture(Action calls)
    {
        Sink.Calls.Clear();
        OtherSink.Calls.Clear();
        calls();
        // Both sinks must have received the same calls in the same order with the same arguments.
        Assert.Equal(Sink.Calls, OtherSink.Calls);
        // Returns a copy, so a later Capture that clears the sink leaves the returned list intact.
        return [.. Sink.Calls];
    }
}

public class RecordingSink(string name) : IMonitoringServiceSink
{
    public string Name => name;
    /// <summary>
    /// Each entry is the method name followed by that call's arguments, in the sink method's
    /// parameter order.
    /// </summary>
    public List<object?[]> Calls { get; } = [];
    /// <summary>
    /// Counts how often each hook ran, so the tests can require exactly one call each.
    /// </summary>
    public int ServicesConfigured { get; private set; }
    public int BuiltServicesConfigured { get; private set; }

    public void LogException(string context, Exception exception, IDictionary<string, object?> attributes) =>
        Calls.Add([nameof(LogException), context, exception, attributes]);
    public void Log(string context, MonitoringLogLevel logLevel, IDictionary<string, object?> attributes, string message, params object[] messageArgs) =>
        Calls.Add([nameof(Log), context, logLevel, attributes, message, messageArgs]);
    public void AddTraceEvent(string context, string message, IDictionary<string, object?> tags) =>
        Calls.Add([nameof(AddTraceEvent), context, message, tags]);
    public void AddTraceTags(IDictionary<string, object?> tags) => Calls.Add([nameof(AddTraceTags), tags]);
    public void RecordCounter(string name, long value, string unit, IDictionary<string, object?> tags, string description) =>
        Calls.Add([nameof(RecordCounter), name, value, unit, tags, description]);
    public void RecordDuration(string name, TimeSpan timeSpan, string unit, IDictionary<string, object?> tags, string description) =>
        Calls.Add([nameof(RecordDuration), name, timeSpan, unit, tags, description]);
    public void ConfigureForServices(IServiceCollection services) => ServicesConfigured++;
    public void ConfigureForBuiltServices(IServiceProvider provider) => BuiltServicesConfigured++;
}

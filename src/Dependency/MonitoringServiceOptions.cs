/*
 * Holds the named sinks and the starting log level, and runs each of the two setup stages across
 * all sinks, at most once per process.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Monitoring.Abstract;

namespace Jalvavik.Monitoring.Dependency;

public class MonitoringServiceOptions
{
    /// <summary>
    /// These flags are static, so the once-only checks apply across every options instance, and
    /// Configured stays true for instances created later.
    /// </summary>
    private static bool _configuredForServices;
    private static bool _configuredForBuiltServices;

    private Dictionary<string, IMonitoringServiceSink> Sinks { get; } = [];
    public MonitoringLogLevel LogLevel { get; set; } = MonitoringLogLevel.Debug;

    public bool Configured => _configuredForBuiltServices && _configuredForServices;

    public void AddSink(IMonitoringServiceSink sink)
    {
        ArgumentNullException.ThrowIfNull(sink);

        // Dictionary.Add throws ArgumentException when a second sink has the same Name.
        Sinks.Add(sink.Name, sink);
    }

    internal IList<IMonitoringServiceSink> GetSinks()
    {
        // Returns a new list on each call, so iterating it is unaffected by later AddSink calls.
        return Sinks.Values.ToList();
    }

    public void ConfigureForServices(IServiceCollection services)
    {
        if (_configuredForServices)
        {
            throw new InvalidOperationException("Already configured for services");
        }

        // The flag is set before the sinks run, so if a sink throws, the stage is still marked
        // done and a retry throws.
        _configuredForServices = true;

        foreach (var sink in GetSinks())
        {
            sink.ConfigureForServices(services);
        }
    }
    
    public void ConfigureForBuiltServices(IServiceProvider provider)
    {
        if (_configuredForBuiltServices)
        {
            throw new InvalidOperationException("Already configured for built services");
        }

        _configuredForBuiltServices = true;

        foreach (var sink in GetSinks())
        {
            sink.ConfigureForBuiltServices(provider);
        }
    }
}

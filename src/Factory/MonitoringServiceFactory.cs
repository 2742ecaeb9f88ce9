using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Monitoring.Abstract;

namespace Jalvavik.Monitoring.Factory;

public static class MonitoringServiceFactory
{
    /// <summary>
    /// Static and unset until SetServiceProvider is called, normally once after the provider is
    /// built.
    /// </summary>
    private static IServiceProvider? _provider;

    public static void SetServiceProvider(IServiceProvider provider) {
        _provider = provider;
    }

    /// <summary>
    /// This should be obtained as IMonitoringService via dependency injection,
    /// this is only a helper method in case its not possible to have it injected
    /// </summary>
    public static IMonitoringService GetInstance() {
        // Before a provider is set, each call returns a new no-op instance, so a Level set on it
        // is not kept.
        if (_provider == null) {
            return new NullMonitoringService();
        }
        // Throws if IMonitoringService is not registered.
        return _provider.GetRequiredService<IMonitoringService>();
    }

    /// <summary>
    /// This should be obtained as IMonitoringService of T via dependency injection,
    /// this is only a helper method in case its not possible to have it injected
    /// </summary>
    public static IMonitoringService<TMonitoring> GetInstance<TMonitoring>() {
        if (_provider == null) {
            return new NullMonitoringService<TMonitoring>();
        }
        return _provider.GetRequiredService<IMonitoringService<TMonitoring>>();
    }
}

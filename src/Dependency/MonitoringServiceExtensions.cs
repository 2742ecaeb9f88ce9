/*
 * Sets monitoring up in two phases. AddMonitoringService builds the options, lets each sink
 * register its services and adds the options and the singletons. UseMonitoringService, called on
 * the built provider, finishes each sink's setup and hands the provider to the factory. Call both,
 * in that order.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Jalvavik.Monitoring.Abstract;
using Jalvavik.Monitoring.Factory;

namespace Jalvavik.Monitoring.Dependency;

public static class MonitoringServiceExtensions
{
    public static IServiceCollection AddMonitoringService(this IServiceCollection services, Action<MonitoringServiceOptions> configure)
    {
        var options = new MonitoringServiceOptions();
        configure(options);
        // Runs after configure, so that every sink added there takes part in service registration.
        options.ConfigureForServices(services);

        services.AddSingleton(Options.Create(options));
        services.AddSingleton<IMonitoringService, MonitoringService>();
        // The open generic registration lets any IMonitoringService<T> be resolved.
        services.AddSingleton(typeof(IMonitoringService<>), typeof(MonitoringService<>));
        return services;
    }

    public static IServiceProvider UseMonitoringService(this IServiceProvider provider)
    {
        provider.GetRequiredService<IOptions<MonitoringServiceOptions>>().Value.ConfigureForBuiltServices(provider);
        MonitoringServiceFactory.SetServiceProvider(provider);
        return provider;
    }
}

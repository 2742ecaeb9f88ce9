/*
 * Typed service whose ContextName is the display name of TMonitoring, so entries from the
 * context-free overloads carry that type as their context.
 */
using Microsoft.Extensions.Options;
using Jalvavik.Core.Utils;
using Jalvavik.Monitoring.Abstract;
using Jalvavik.Monitoring.Dependency;

namespace Jalvavik.Monitoring;

public class MonitoringService<TMonitoring> : MonitoringService, IMonitoringService<TMonitoring>
{
    private readonly string LogContextName = TypeUtils.GetTypeDisplayName(typeof(TMonitoring));

    public MonitoringService(IOptions<MonitoringServiceOptions> options) : base(options)
    {
    }

    string IMonitoringService.ContextName => LogContextName;
}

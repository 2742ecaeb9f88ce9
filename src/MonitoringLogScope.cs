using System.Threading;

namespace Jalvavik.Monitoring;

/// <summary>
/// Properties are kept per async flow, so values pushed in a request follow its awaits but are not
/// seen by unrelated flows.
/// </summary>
public static class MonitoringLogContext
{
    private static readonly AsyncLocal<MonitoringLogContextData> _currentContext = new();

    public static MonitoringLogContextData Current
    {
        // Created on the first read in a flow, so Current is never null.
        get => _currentContext.Value ??= new();
        set => _currentContext.Value = value;
    }

    public static IDisposable PushProperty(string key, object value)
    {
        // Each scope snapshots the whole dictionary and Dispose swaps the snapshot back in.
        // Dispose scopes in reverse order, or an outer scope's keys can reappear.
        var originalProperties = new Dictionary<string, object>(Current.AdditionalProperties);
        // An existing key is overwritten here, and its old value returns on Dispose.
        Current.AdditionalProperties[key] = value;
        return new DisposableScope(() => Current.AdditionalProperties = originalProperties);
    }

    public static IDisposable PushProperties((string key, object value)[] properties)
    {
        var originalProperties = new Dictionary<string, object>(Current.AdditionalProperties);
        foreach (var property in properties)
        {
            Current.AdditionalProperties[property.key] = property.value;
        }
        return new DisposableScope(() => Current.AdditionalProperties = originalProperties);
    }

    class DisposableScope: IDisposable
    {
        private readonly Action _onDispose;

        public DisposableScope(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose() => _onDispose();
    }
}

public class MonitoringLogContextData
{
    public Dictionary<string, object> AdditionalProperties { get; set; } = [];
}

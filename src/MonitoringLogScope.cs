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
        // Each scope gives this flow a copy of the context, so other flows sharing the old one
        // are untouched, and Dispose puts the old one back.
        // Dispose scopes in reverse order, or an outer scope's keys can reappear.
        var originalContext = Current;
        Current = new() { AdditionalProperties = new Dictionary<string, object>(originalContext.AdditionalProperties) };
        // An existing key is overwritten here, and its old value returns on Dispose.
        Current.AdditionalProperties[key] = value;
        return new DisposableScope(() => Current = originalContext);
    }

    public static IDisposable PushProperties((string key, object value)[] properties)
    {
        var originalContext = Current;
        Current = new() { AdditionalProperties = new Dictionary<string, object>(originalContext.AdditionalProperties) };
        foreach (var property in properties)
        {
            Current.AdditionalProperties[property.key] = property.value;
        }
        return new DisposableScope(() => Current = originalContext);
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

/*
 * Shows the library end to end: it registers monitoring with one console sink at Information
 * level, finishes setup on the built provider, then makes one call of each kind. Those calls cover
 * logs under a scope and global attributes, an exception, trace data, metrics and a typed instance
 * from the factory. ConsoleSink turns each sink call into one printed line with its attributes.
 * AddMonitoringService runs before BuildServiceProvider, and UseMonitoringService runs on the
 * built provider before the service is resolved.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalvavik.Monitoring;
using Jalvavik.Monitoring.Abstract;
using Jalvavik.Monitoring.Dependency;
using Jalvavik.Monitoring.Extensions;
using Jalvavik.Monitoring.Factory;

var provider = new ServiceCollection()
    .AddMonitoringService(options =>
    {
        options.LogLevel = MonitoringLogLevel.Information;
        options.AddSink(new ConsoleSink());
    })
    .BuildServiceProvider()
    .UseMonitoringService();

var monitoring = provider.GetRequiredService<IMonitoringService>();
// Global attributes are shared by every service and are added to each later log, so "app" appears
// on the lines below.
monitoring.UpdateOrAddGlobalAttributes([("app", "example")]);
using (MonitoringLogContext.PushProperty("requestId", 42))
{
    // The sink receives the scope's requestId, the call's user, the global app and the message
    // template; the template is passed unformatted, with 1001 as a separate argument.
    monitoring.LogInformation([("user", "ada")], "Order {OrderId} placed", 1001);
}
// Debug is below the configured Information level, so no line is printed for this call.
monitoring.LogDebug("Dropped by the Information level");
monitoring.LogException(new InvalidOperationException("Payment failed"));
monitoring.AddTraceEvent("Checkout started");
monitoring.AddTraceTag("cart.size", 3);
monitoring.RecordCounter("orders", 1, [("region", "north")]);
monitoring.RecordDuration("checkout", TimeSpan.FromMilliseconds(250), "ms", null, "Time to check out");
// Typed instances log under their type's display name rather than the default context.
MonitoringServiceFactory.GetInstance<ConsoleSink>().LogWarning("Logged under the type's name");

ConsoleSink.Print("object attributes", new { UserName = "ada", Response = new { Id = 5, Status = "ok" } }.GetObjectLogAttributes());
// Text that is not JSON gives failedParse and failedParseReason entries instead of parsed
// attributes.
ConsoleSink.Print("text attributes", "not json".GetObjectLogAttributes());

/// <summary>
/// Sink names must be unique within one options object, and "console" is the only sink here; both
/// configure hooks are left empty because this sink needs no services.
/// </summary>
class ConsoleSink : IMonitoringServiceSink
{
    public string Name => "console";

    /// <summary>
    /// Prints the template and its arguments side by side, e.g. "log Information [ctx] Order
    /// {OrderId} placed (1001)".
    /// </summary>
    public void Log(string context, MonitoringLogLevel logLevel, IDictionary<string, object?> attributes, string message, params object[] messageArgs) =>
        Print($"log {logLevel} [{context}] {message} ({string.Join(", ", messageArgs)})", attributes);
    public void LogException(string context, Exception exception, IDictionary<string, object?> attributes) =>
        Print($"exception [{context}] {exception.Message}", attributes);
    public void AddTraceEvent(string context, string message, IDictionary<string, object?> tags) =>
        Print($"trace event [{context}] {message}", tags);
    public void AddTraceTags(IDictionary<string, object?> tags) => Print("trace tags", tags);
    public void RecordCounter(string name, long value, string unit, IDictionary<string, object?> tags, string description) =>
        Print($"counter {name} = {value} {unit}", tags);
    public void RecordDuration(string name, TimeSpan timeSpan, string unit, IDictionary<string, object?> tags, string description) =>
        Print($"duration {name} = {timeSpan.TotalMilliseconds} {unit} ({description})", tags);
    public void ConfigureForServices(IServiceCollection services) { }
    public void ConfigureForBuiltServices(IServiceProvider provider) { }

    /// <summary>
    /// The "{{" escapes write a literal brace around the pairs, so values a=1 and b=2 print as
    /// "text {a=1, b=2}".
    /// </summary>
    public static void Print(string text, IDictionary<string, object?> values) =>
        Console.WriteLine($"{text} {{{string.Join(", ", values.Select(v => $"{v.Key}={v.Value}"))}}}");
}

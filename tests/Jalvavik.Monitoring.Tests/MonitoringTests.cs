/*
 * Checks the library's behaviour through the shared fixture: registration, level filtering,
 * attribute merging, tracing, metrics, scopes, typed context names, the factory and flattening
 * objects into attributes. Each test runs its calls inside fixture.Capture and compares the
 * recorded arrays of method name plus arguments. Global attributes are shared by every service, so
 * tests that set them clear them in a finally block. Tests that change Level do so on a new
 * instance and leave the shared singleton untouched.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Jalvavik.Monitoring.Abstract;
using Jalvavik.Monitoring.Dependency;
using Jalvavik.Monitoring.Extensions;
using Jalvavik.Monitoring.Factory;

namespace Jalvavik.Monitoring.Tests;

public class MonitoringTests(MonitoringFixture fixture) : IClassFixture<MonitoringFixture>
{
    private readonly IMonitoringService _service = fixture.Service;

    // A fresh instance over the registered options, for tests that change Level.
    private IMonitoringService NewService() =>
        new MonitoringService(fixture.Provider.GetRequiredService<IOptions<MonitoringServiceOptions>>());

    /// <summary>
    /// Builds the attributes a log is expected to carry: the given pairs plus messageTemplate set
    /// to the message, e.g. Attributes("Up") gives {messageTemplate = "Up"}; a repeated name makes
    /// ToDictionary throw.
    /// </summary>
    private static Dictionary<string, object?> Attributes(string message, params (string name, object? value)[] values) =>
        values.Append(("messageTemplate", message)).ToDictionary(v => v.name, v => v.value);

    [Fact]
    public void Registration_ConfiguresEachSinkOnceAndOnlyOnce()
    {
        Assert.Equal("Monitoring not configured!", Assert.IsType<InvalidOperationException>(fixture.NotConfiguredError).Message);
        Assert.All(new[] { fixture.Sink, fixture.OtherSink }, sink =>
            Assert.Equal((1, 1), (sink.ServicesConfigured, sink.BuiltServicesConfigured)));

        // Even a new options object refuses to configure, since configuration happens once per
        // process.
        var options = new MonitoringServiceOptions();
        Assert.StartsWith("Already configured", Assert.Throws<InvalidOperationException>(() => options.ConfigureForServices(new ServiceCollection())).Message);
        Assert.StartsWith("Already configured", Assert.Throws<InvalidOperationException>(() => options.ConfigureForBuiltServices(fixture.Provider)).Message);
        // The same sink name twice in one options object is rejected.
        options.AddSink(new RecordingSink("same"));
        Assert.Throws<ArgumentException>(() => options.AddSink(new RecordingSink("same")));
    }

    [Fact]
    public void Log_FiltersByLevelAndReachesEverySink()
    {
        // Debug is below Information, so neither sink is called.
        Assert.Empty(fixture.Capture(() => _service.LogDebug("dropped")));
        // An untyped service logs under "DefaultContextName" and passes the template and its
        // arguments unformatted.
        Assert.Equal([["Log", "DefaultContextName", MonitoringLogLevel.Warning, Attributes("Low {Disk}"), "Low {Disk}", new object[] { "C" }]],
            fixture.Capture(() => _service.LogWarning("Low {Disk}", "C")));
        Assert.False(_service.IsLevelEnabled(MonitoringLogLevel.Debug));
        Assert.True(_service.IsLevelEnabled(MonitoringLogLevel.Information));

        // Level belongs to the instance, so setting None here silences even Critical without
        // touching the shared service.
        var silenced = NewService();
        silenced.Level = MonitoringLogLevel.None;
        Assert.Empty(fixture.Capture(() => silenced.LogCritical("dropped")));
        Assert.False(silenced.IsLevelEnabled(MonitoringLogLevel.Critical));
    }

    [Fact]
    public void Log_MergesScopeThenCallThenGlobalAttributes()
    {
        _service.UpdateOrAddGlobalAttributes([("userId", 3), ("global", true)]);
        try
        {
            using var scope = MonitoringLogContext.PushProperties([("userId", 1), ("scoped", true)]);
            var call = Assert.Single(fixture.Capture(() => _service.LogError([("userId", 2), ("call", true), ("messageTemplate", "x")], "Failed")));
            // userId ends up 3: the scope's 1 is overridden by the call's 2, which the global 3
            // overrides; the call's own messageTemplate "x" is replaced by the real template.
            Assert.Equal(Attributes("Failed", ("userId", 3), ("scoped", true), ("call", true), ("global", true)), call[3]);
        }
        finally
        {
            _service.ClearGlobalAttributes();
        }
    }

    [Fact]
    public void LogException_IgnoresLevelAndMergesAttributes()
    {
        var service = NewService();
        // With every level off the exception still arrives, because LogException does not filter
        // by Level.
        service.Level = MonitoringLogLevel.None;
        var exception = new InvalidOperationException("boom");
        service.UpdateOrAddGlobalAttributes([("global", 1)]);
        try
        {
            using var scope = MonitoringLogContext.PushProperty("scoped", 2);
            // Exception attributes merge scope, call and global values but carry no
            // messageTemplate.
            Assert.Equal([["LogException", "DefaultContextName", exception, new Dictionary<string, object?> { ["scoped"] = 2, ["call"] = 3, ["global"] = 1 }]],
                fixture.Capture(() => service.LogException(exception, [("call", 3)])));
        }
        finally
        {
            service.ClearGlobalAttributes();
        }
    }

    [Fact]
    public void Trace_PassesEventsAndTags()
    {
        Assert.Equal(
            [
                ["AddTraceEvent", "DefaultContextName", "Started", new Dictionary<string, object?> { ["step"] = 1 }],
                ["AddTraceTags", new Dictionary<string, object?> { ["cart"] = "full" }],
            ],
            fixture.Capture(() =>
            {
                _service.AddTraceEvent("Started", [("step", 1)]);
                // A single tag reaches the sink as a one-entry dictionary through AddTraceTags.
                _service.AddTraceTag("cart", "full");
            }));
    }

    [Fact]
    public void Metrics_PassValuesAndShortOverloadsLeaveUnitAndDescriptionNull()
    {
        var tags = new Dictionary<string, object?> { ["region"] = "north" };
        var duration = TimeSpan.FromSeconds(2);
        Assert.Equal(
            [
                ["RecordCounter", "orders", 5L, "items", tags, "Orders placed"],
                ["RecordDuration", "checkout", duration, "s", tags, "Checkout time"],
                ["RecordCounter", "orders", 6L, null, tags, null],
                ["RecordDuration", "checkout", duration, null, tags, null],
            ],
            fixture.Capture(() =>
            {
                _service.RecordCounter("orders", 5, "items", [("region", "north")], "Orders placed");
                _service.RecordDuration("checkout", duration, "s", [("region", "north")], "Checkout time");
                // The short overloads pass null for both unit and description.
                _service.RecordCounter("orders", 6, [("region", "north")]);
                _service.RecordDuration("checkout", duration, [("region", "north")]);
            }));
    }

    [Fact]
    public void GlobalAttributes_AreSharedByServicesUntilCleared()
    {
        var typed = fixture.Provider.GetRequiredService<IMonitoringService<MonitoringTests>>();
        _service.UpdateOrAddGlobalAttributes([("release", "1.2")]);
        try
        {
            // The global attribute was set on the untyped service, yet the typed one logs it, so
            // the store is shared.
            Assert.Equal(Attributes("Up", ("release", "1.2")), Assert.Single(fixture.Capture(() => typed.LogInformation("Up")))[3]);
        }
        finally
        {
            _service.ClearGlobalAttributes();
        }
        Assert.Equal(Attributes("Up"), Assert.Single(fixture.Capture(() => typed.LogInformation("Up")))[3]);
    }

    [Fact]
    public void Scopes_AddPropertiesAndDisposeRestoresThePreviousOnes()
    {
        // Logs once and returns the attributes, which sit at index 3 of a Log entry.
        object? LoggedAttributes() => Assert.Single(fixture.Capture(() => _service.LogInformation("Step")))[3];

        using (MonitoringLogContext.PushProperty("key", "outer"))
        {
            using (MonitoringLogContext.PushProperties([("key", "inner"), ("extra", 1)]))
            {
                // The inner scope overrides "key" and adds "extra"; disposing it brings back the
                // outer value.
                Assert.Equal(Attributes("Step", ("key", "inner"), ("extra", 1)), LoggedAttributes());
            }
            Assert.Equal(Attributes("Step", ("key", "outer")), LoggedAttributes());
        }
        Assert.Equal(Attributes("Step"), LoggedAttributes());

        // A scope pushed in another flow, after this flow has read the context, is not seen here.
        var otherFlow = Task.Run(() => MonitoringLogContext.PushProperty("request", 1)).Result;
        Assert.Equal(Attributes("Step"), LoggedAttributes());
        // Disposes the scope pushed in the other flow.
        otherFlow.Dispose();
    }

    [Fact]
    public void TypedService_LogsUnderTheTypeDisplayName()
    {
        Assert.Equal("Jalvavik.Monitoring.Tests.MonitoringTests",
            Assert.Single(fixture.Capture(() => fixture.Provider.GetRequiredService<IMonitoringService<MonitoringTests>>().LogWarning("Typed")))[1]);
        // Generic arguments are written in angle brackets, each with its full name, at every level
        // of nesting.
        Assert.Equal("System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.List<System.Int32>>",
            Assert.Single(fixture.Capture(() => fixture.Provider.GetRequiredService<IMonitoringService<Dictionary<string, List<int>>>>().LogWarning("Typed")))[1]);
    }

    [Fact]
    public void Factory_HandsOutNoOpBeforeProviderAndRegisteredSingletonsAfter()
    {
        // Factory calls made before a provider was set returned no-op services with this context
        // name.
        Assert.All(fixture.NullServices, service => Assert.Equal("ApiNullMonitoringContext", service.ContextName));
        Assert.Equal(0, fixture.NullServiceCalls);

        // Once the provider is set, the factory and MonitoringService.Instance return the
        // registered singletons.
        Assert.Same(_service, MonitoringServiceFactory.GetInstance());
        Assert.Same(_service, MonitoringService.Instance);
        Assert.Same(fixture.Provider.GetRequiredService<IMonitoringService<MonitoringTests>>(), MonitoringServiceFactory.GetInstance<MonitoringTests>());
    }

    [Fact]
    public void ObjectLogAttributes_CamelCaseAndFlattenResponse()
    {
        static Dictionary<string, string?> Text(Dictionary<string, object?> attributes) =>
            attributes.ToDictionary(a => a.Key, a => a.Value?.ToString());

        // Property names are camel-cased and nested objects flattened with dotted keys; values are
        // compared as text.
        Assert.Equal(new Dictionary<string, string?> { ["userName"] = "ada", ["response.id"] = "5" },
            Text(new { UserName = "ada", Response = new { Id = 5 } }.GetObjectLogAttributes()));
        // A string property holding JSON is parsed and flattened too, so response becomes
        // response.id = 5.
        Assert.Equal(new Dictionary<string, string?> { ["response.id"] = "5" },
            Text(JsonSerializer.Serialize(new { response = "{\"id\":5}" }).GetObjectLogAttributes()));
        // Empty text and a JSON null both give no attributes.
        Assert.Empty("".GetObjectLogAttributes());
        Assert.Empty("null".GetObjectLogAttributes());
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("{\"response.id\":1,\"response\":{\"id\":5}}")]
    public void ObjectLogAttributes_FailedParseReplacesTheResult(string json)
    {
        var attributes = json.GetObjectLogAttributes();
        // Invalid JSON, and a flattened key that clashes with an existing one such as response.id,
        // both leave only these two keys, in this order, with the original text kept.
        Assert.Equal(["failedParse", "failedParseReason"], attributes.Keys);
        Assert.Equal(json, attributes["failedParse"]);
    }
}

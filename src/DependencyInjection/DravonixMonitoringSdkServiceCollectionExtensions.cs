/*
 * Registers the monitoring ingest client in a service collection, either on top of the SDK core
 * configured by a delegate or around a transport the caller supplies. Both overloads finish in
 * AddClients, which registers the concrete client as a singleton and maps the interface to it. The
 * transport overload builds default options itself, replaces any earlier transport registration,
 * and adds a logger and dispatcher only where none is registered yet.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Dravonix.Sdk.Core;
using Dravonix.Sdk.Core.Configuration;
using Dravonix.Sdk.Core.Ingest;
using Dravonix.Sdk.Core.Transport;

namespace Dravonix.Sdk.Monitoring.DependencyInjection;

/// <summary>Service-collection wiring for the ingest SDK.</summary>
public static class DravonixMonitoringSdkServiceCollectionExtensions
{
    /// <summary>Registers the SDK core plus <see cref="IMonitoringIngestClient"/>.</summary>
    public static IServiceCollection AddDravonixMonitoringSdk(
        this IServiceCollection services,
        Action<DravonixSdkOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);
        services.AddDravonixSdkCore(configure);
        AddClients(services);
        return services;
    }

    /// <summary>Supplies a custom transport (tests / advanced wiring; no HTTP pipeline).</summary>
    public static IServiceCollection AddDravonixMonitoringSdk(
        this IServiceCollection services,
        IDravonixTransport transport)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(transport);
        // Options here are a fresh default instance with no configuration delegate; registering it
        // also as IOptions lets the dispatcher factory and AddClients read it the same way as on
        // the core path.
        services.AddSingleton(new DravonixSdkOptions());
        services.AddSingleton<IOptions<DravonixSdkOptions>>(sp => Options.Create(
            sp.GetRequiredService<DravonixSdkOptions>()));
        // Earlier transport registrations are removed before the given instance is added, so this
        // transport is the one resolved even if core wiring was registered first.
        services.RemoveAll<IDravonixTransport>();
        services.AddSingleton(transport);
        // TryAdd keeps a logger or dispatcher already registered; when none exists, the dispatcher
        // gets the null logger.
        services.TryAddSingleton<ILogger<TelemetryBatchDispatcher>>(NullLogger<TelemetryBatchDispatcher>.Instance);
        services.TryAddSingleton(sp => new TelemetryBatchDispatcher(
            sp.GetRequiredService<IDravonixTransport>(),
            sp.GetRequiredService<IOptions<DravonixSdkOptions>>().Value,
            sp.GetRequiredService<ILogger<TelemetryBatchDispatcher>>()));
        AddClients(services);
        return services;
    }

    private static void AddClients(IServiceCollection services)
    {
        services.TryAddSingleton(sp =>
        {
            // TelemetryBatchSize is clamped to at least 1 below, so a configured 0 or -5 becomes 1
            // and the client constructor, which rejects non-positive sizes, does not throw at
            // resolution.
            var opts = sp.GetRequiredService<IOptions<DravonixSdkOptions>>().Value;
            return new MonitoringIngestClient(
                sp.GetRequiredService<IDravonixTransport>(),
                sp.GetRequiredService<TelemetryBatchDispatcher>(),
                Math.Max(1, opts.TelemetryBatchSize));
        });
        // The interface resolves to the same singleton as the concrete type rather than building a
        // second client.
        services.TryAddSingleton<IMonitoringIngestClient>(sp => sp.GetRequiredService<MonitoringIngestClient>());
    }
}

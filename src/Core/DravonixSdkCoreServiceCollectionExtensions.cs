using System;
using Dravonix.Sdk.Core.Configuration;
using Dravonix.Sdk.Core.Ingest;
using Dravonix.Sdk.Core.Transport;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Dravonix.Sdk.Core;

/// <summary>Service-collection wiring for the SDK core.</summary>
public static class DravonixSdkCoreServiceCollectionExtensions
{
    /// <summary>
    /// Binds <see cref="DravonixSdkOptions"/> and adds the HTTP transport and the batch dispatcher;
    /// what the host registered earlier wins.
    /// </summary>
    public static IServiceCollection AddDravonixSdkCore(
        this IServiceCollection services,
        Action<DravonixSdkOptions> configure)
    {
        services.Configure(configure);
        services.TryAddSingleton<IDravonixTransport, HttpDravonixTransport>();
        services.TryAddSingleton<ILogger<TelemetryBatchDispatcher>>(NullLogger<TelemetryBatchDispatcher>.Instance);
        services.TryAddSingleton(sp => new TelemetryBatchDispatcher(
            sp.GetRequiredService<IDravonixTransport>(),
            sp.GetRequiredService<IOptions<DravonixSdkOptions>>().Value,
            sp.GetRequiredService<ILogger<TelemetryBatchDispatcher>>()));
        return services;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravonix.Sdk.Core.Ingest;

/// <summary>The claim-derived tenancy attributes that callers must not supply.</summary>
public static class DravonixIngestTenancy
{
    private static readonly string[] ReservedKeys = { "tenant.id", "dravonix.tenant.id" };

    /// <summary>The first key of <paramref name="resource"/> that is reserved, ignoring case, else null.</summary>
    public static string? FindReservedKey(IReadOnlyDictionary<string, object>? resource) =>
        resource?.Keys.FirstOrDefault(key => ReservedKeys.Contains(key, StringComparer.OrdinalIgnoreCase));
}

/*
 * Splits a list of records into chunks and POSTs each chunk through the transport, wrapped in an
 * object with one Records property. It then combines the responses of all chunks into one
 * TelemetryIngestResult. Each chunk is awaited before the next one is sent. If a send throws, the
 * exception escapes and the counts from earlier chunks are not returned. Submitted is the length
 * of the input list, not a sum taken from the responses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dravonix.Sdk.Core.Configuration;
using Dravonix.Sdk.Core.Transport;
using Microsoft.Extensions.Logging;

namespace Dravonix.Sdk.Core.Ingest;

/// <summary>Sends records in chunks, one POST each, and sums the responses.</summary>
public sealed class TelemetryBatchDispatcher
{
    private readonly IDravonixTransport _transport;
    private readonly ILogger<TelemetryBatchDispatcher> _logger;

    /// <summary>The batch size comes with each call, so <paramref name="options"/> is not read.</summary>
    public TelemetryBatchDispatcher(
        IDravonixTransport transport, DravonixSdkOptions options, ILogger<TelemetryBatchDispatcher> logger)
    {
        _transport = transport;
        _logger = logger;
    }

    /// <summary>Posts <c>{ "records": [...] }</c> per chunk of at most <paramref name="maxBatchSize"/> records.</summary>
    public async Task<TelemetryIngestResult> DispatchAsync(
        string path, IReadOnlyList<object> records, int maxBatchSize, CancellationToken cancellationToken)
    {
        var accepted = 0;
        var rejected = new List<SdkRejection>();
        // Chunk gives arrays of maxBatchSize records with a shorter last array, so 5 records at
        // size 2 make chunks of 2, 2 and 1. An empty list sends nothing and returns zeros, and a
        // size below 1 makes Chunk throw.
        foreach (var chunk in records.Chunk(maxBatchSize))
        {
            var request = new DravonixSdkRequest { Method = "POST", Path = path, Body = new RecordsBody(chunk) };
            var response = await _transport.SendAsync<RecordsResponse>(request, cancellationToken)
                .ConfigureAwait(false);
            _logger.LogDebug("Sent {Count} records to {Path}; {Accepted} accepted.", chunk.Length, path, response.Accepted);
            accepted += response.Accepted;
            // A response without a rejected array reads as null, so that chunk adds no rejections
            // instead of failing.
            rejected.AddRange(response.Rejected ?? new List<SdkRejection>());
        }

        return new TelemetryIngestResult { Submitted = records.Count, Accepted = accepted, Rejected = rejected };
    }

    private sealed class RecordsBody
    {
        public RecordsBody(object[] records) => Records = records;
        public object[] Records { get; }
    }

    private sealed class RecordsResponse
    {
        public int Accepted { get; set; }
        public List<SdkRejection>? Rejected { get; set; }
    }
}

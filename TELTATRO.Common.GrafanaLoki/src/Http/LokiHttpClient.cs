/*
 * Buffers log entries in a concurrent queue and sends them in batches as JSON to the Loki push
 * endpoint. Log enqueues each entry and starts a flush once the queue reaches the batch size, and
 * a timer also flushes on a fixed interval. FlushBuffer drains the queue under a lock, groups
 * entries into streams by their label sets and posts without awaiting, reporting failures to the
 * console. Dispose stops the timer, then runs a last flush and waits for it before releasing the
 * HTTP client. SetBasicAuth and SetTenantId change the client's default headers, so they affect
 * posts sent after they are called.
 */
using TELTATRO.Common.GrafanaLoki.Http;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TELTATRO.Common.GrafanaLoki.Http
{
    /// <summary>
    /// Each level name in lowercase, such as "warning", is used both as the stream's "level" label
    /// and as the "level" field in the line.
    /// </summary>
    public enum LokiLogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }

    public sealed class LokiHttpClient : IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly string _pushURL;
        private readonly Dictionary<string, string> _globalLabels;
        private readonly ConcurrentQueue<LokiLogEntry> _buffer;
        private readonly Timer _flushTimer;
        private readonly int _batchSize;
        /// <summary>
        /// Serialises draining and payload building, so a timer flush and a flush started by Log
        /// cannot split or interleave one batch.
        /// </summary>
        private readonly object _flushLock = new object();
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// batchIntervalMs is both the timer's first delay and its period. batchSize is the queue
        /// length that triggers an immediate flush from Log.
        /// </summary>
        public LokiHttpClient(
            string lokiURL,
            Dictionary<string, string> globalLabels,
            int batchIntervalMs = 2000,
            int batchSize = 100)
        {
            _pushURL = lokiURL.TrimEnd('/') + "/loki/api/v1/push";
            // Null global labels become an empty set, so every stream is labeled only with its
            // level and the entry's own labels.
            _globalLabels = globalLabels ?? new Dictionary<string, string>();
            _batchSize = batchSize;
            _buffer = new ConcurrentQueue<LokiLogEntry>();
            
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Add("Accept", "application/json");

            // Start background timer for flushing
            _flushTimer = new Timer(_ => FlushBuffer(), null, batchIntervalMs, batchIntervalMs);
        }

        public void SetBasicAuth(string username, string password)
        {
            // Basic authentication encodes "username:password" as UTF-8 bytes, then as Base64.
            var bytes = Encoding.UTF8.GetBytes($"{username}:{password}");
            var base64 = Convert.ToBase64String(bytes);
            _httpClient.DefaultRequestHeaders.Authorization = 
                new AuthenticationHeaderValue("Basic", base64);
        }

        public void SetTenantId(string tenantId)
        {
            // Add would append another value to the header rather than replace it, so any earlier
            // tenant is removed first.
            _httpClient.DefaultRequestHeaders.Remove("X-Scope-OrgID");
            _httpClient.DefaultRequestHeaders.Add("X-Scope-OrgID", tenantId);
        }

        public void Log(LokiLogLevel level, string message, Dictionary<string, string>? additionalLabels = null, Dictionary<string, object>? properties = null)
        {
            var entry = new LokiLogEntry
            {
                Timestamp = DateTimeOffset.UtcNow,
                Level = level,
                Message = message,
                Labels = additionalLabels ?? new Dictionary<string, string>(),
                Properties = properties ?? new Dictionary<string, object>()
            };

            _buffer.Enqueue(entry);

            // Flush if buffer is full
            if (_buffer.Count >= _batchSize)
            {
                // The returned post task is ignored, so Log does not wait on the network. Draining
                // and serialising still run on the calling thread.
                FlushBuffer();
            }
        }

        public void Flush()
        {
            FlushBuffer();
        }

        private Task FlushBuffer()
        {
            // This check is made without the lock, so an entry added just after it waits for the
            // next timer tick or size trigger.
            if (_buffer.IsEmpty) return Task.CompletedTask;

            lock (_flushLock)
            {
                var entries = new List<LokiLogEntry>();
                // The whole queue is drained, so one post can hold more entries than the batch
                // size.
                while (_buffer.TryDequeue(out var entry))
                {
                    entries.Add(entry);
                }

                // Another flush may have drained the queue between the emptiness check and taking
                // the lock.
                if (entries.Count == 0) return Task.CompletedTask;

                try
                {
                    var payload = BuildPayload(entries);
                    // The body takes the form
                    // {"streams":[{"stream":{labels},"values":[["ns","line"]]}]}.
                    var json = JsonSerializer.Serialize(payload);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    // Fire and forget with error handling; only Dispose waits for the returned task
                    return _httpClient
                        .PostAsync(_pushURL, content)
                        .ContinueWith(task =>
                        {
                            if (task.IsFaulted)
                            {
                                Console.WriteLine($"[LokiHttpClient] Failed to send logs: {task.Exception?.GetBaseException().Message}");
                            }
                            else if (task.IsCompletedSuccessfully && !task.Result.IsSuccessStatusCode)
                            {
                                // A completed request with a non-success status is reported with
                                // its code and reason.
                                Console.WriteLine($"[LokiHttpClient] Failed to send logs: {(int)task.Result.StatusCode} {task.Result.ReasonPhrase}");
                            }
                        });
                }
                catch (Exception ex)
                {
                    // The drained entries are dropped here and are not put back in the queue.
                    Console.WriteLine($"[LokiHttpClient] Error building payload: {ex.Message}");
                    return Task.CompletedTask;
                }
            }
        }

        private LokiPushPayload BuildPayload(List<LokiLogEntry> entries)
        {
            var streams = entries
                .GroupBy(e => BuildLabelKey(e))
                .Select(g =>
                {
                    var first = g.First();
                    // Global labels are copied first and the level label is added. The entry's
                    // labels then overwrite either of them when a key is the same.
                    var streamLabels = new Dictionary<string, string>(_globalLabels)
                    {
                        ["level"] = first.Level.ToString().ToLowerInvariant()
                    };

                    // Add any additional labels from the first entry in each group
                    foreach (var label in first.Labels)
                    {
                        streamLabels[label.Key] = label.Value;
                    }

                    return new LokiStream
                    {
                        Stream = streamLabels,
                        Values = g.Select(e => new[]
                        {
                            ToNanoseconds(e.Timestamp).ToString(),
                            FormatLogLine(e)
                        }).ToList()
                    };
                })
                .ToList();

            return new LokiPushPayload { Streams = streams };
        }

        /// <summary>
        /// Keys are sorted, so {b=2,a=1} and {a=1,b=2} give the same key and end up in one stream.
        /// </summary>
        private string BuildLabelKey(LokiLogEntry entry)
        {
            var sb = new StringBuilder();
            foreach (var kv in _globalLabels.OrderBy(kv => kv.Key))
            {
                sb.Append($"{kv.Key}={kv.Value};");
            }
            sb.Append($"level={entry.Level};");
            foreach (var kv in entry.Labels.OrderBy(kv => kv.Key))
            {
                sb.Append($"{kv.Key}={kv.Value};");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a one-line JSON body with the time in round-trip format, the level and the
        /// message. A property named "msg", "ts" or "level" replaces that field.
        /// </summary>
        private string FormatLogLine(LokiLogEntry entry)
        {
            var logData = new Dictionary<string, object>
            {
                ["ts"] = entry.Timestamp.ToString("o"),
                ["level"] = entry.Level.ToString().ToLowerInvariant(),
                ["msg"] = entry.Message
            };

            foreach (var prop in entry.Properties)
            {
                logData[prop.Key] = prop.Value;
            }

            return JsonSerializer.Serialize(logData, new JsonSerializerOptions
            {
                WriteIndented = false
            });
        }

        private static long ToNanoseconds(DateTimeOffset timestamp)
        {
            // Precision below a millisecond is dropped: 1.5 s after the epoch is 1500 ms, which
            // becomes 1500000000 ns.
            return timestamp.ToUnixTimeMilliseconds() * 1_000_000;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // The timer is stopped first so no new periodic flush starts, then remaining entries
            // are sent, and the post is delivered or has failed before the client goes.
            _flushTimer.Dispose();
            FlushBuffer().Wait(); // Final flush
            _httpClient.Dispose();
        }
    }

    // Internal models
    internal class LokiLogEntry
    {
        /// <summary>
        /// Set in UTC at the moment Log is called, not when the entry is sent.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }
        public LokiLogLevel Level { get; set; }
        public string Message { get; set; } = string.Empty;
        /// <summary>
        /// These become stream labels, so each distinct value starts a separate stream.
        /// </summary>
        public Dictionary<string, string> Labels { get; set; } = new();
        /// <summary>
        /// These go only into the JSON line body, never into the labels.
        /// </summary>
        public Dictionary<string, object> Properties { get; set; } = new();
    }

    internal class LokiPushPayload
    {
        [JsonPropertyName("streams")]
        public List<LokiStream> Streams { get; set; } = new();
    }

    internal class LokiStream
    {
        [JsonPropertyName("stream")]
        public Dictionary<string, string> Stream { get; set; } = new();

        [JsonPropertyName("values")]
        public List<string[]> Values { get; set; } = new();
    }
}

// Stand-in for the back-office and push hub data: jobs, push subscriptions and everything received, in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    /// <summary>
    /// Holds the signed-in user, the jobs (steps as JSON strings), the push subscriptions and a log
    /// of every POST; one lock guards all of it.
    /// </summary>
    public class Store
    {
        private static readonly JsonNodeOptions NodeOptions = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
        private static readonly JsonDocumentOptions DocumentOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        private readonly object _gate = new object();
        private readonly List<JsonObject> _jobs = new List<JsonObject>();
        private readonly JsonArray _received = new JsonArray();
        private readonly Dictionary<string, JsonObject> _subscriptions = new Dictionary<string, JsonObject>();

        public Store(string path)
        {
            var root = Parse(File.ReadAllText(path)).AsObject();
            User = root["User"].AsObject();

            foreach (var job in root["Jobs"].AsArray())
            {
                _jobs.Add(Normalise(Parse(job.ToJsonString()).AsObject()));
            }
        }

        /// <summary>
        /// The user that the sign-in part signs in: Id, Username and FullName.
        /// </summary>
        public JsonObject User { get; }

        public static JsonNode Parse(string json) => JsonNode.Parse(json, NodeOptions, DocumentOptions);

        public JsonArray Jobs()
        {
            lock (_gate)
            {
                return new JsonArray(_jobs.Select(x => x.DeepClone()).ToArray());
            }
        }

        public JsonObject Find(string id)
        {
            lock (_gate)
            {
                return (JsonObject)FindJob(id)?.DeepClone();
            }
        }

        /// <summary>
        /// A Paged of the jobs changed after since (all when since is null); PageSize 0 puts every job on page 0.
        /// </summary>
        public JsonObject Page(int page, int pageSize, DateTimeOffset? since)
        {
            lock (_gate)
            {
                var items = _jobs.Where(x => since == null || Date(x["ServerUpdated"]) > since).ToList();
                var pageItems = pageSize <= 0 ? (page == 0 ? items : new List<JsonObject>()) : items.Skip(page * pageSize).Take(pageSize).ToList();

                return new JsonObject
                {
                    ["Items"] = new JsonArray(pageItems.Select(x => x.DeepClone()).ToArray()),
                    ["TotalItems"] = items.Count,
                    ["PageIndex"] = page,
                    ["PageSize"] = pageSize
                };
            }
        }

        /// <summary>
        /// Applies a JobSaveCommand: status and NotificationRead, then bumps ServerUpdated.
        /// </summary>
        public void SaveJob(JsonObject command)
        {
            lock (_gate)
            {
                var job = FindJob((string)command["Id"]);

                if (job == null)
                {
                    return;
                }

                job["Status"] = command["JobStatus"]?.DeepClone();
                job["NotificationRead"] = command["NotificationRead"]?.DeepClone() ?? false;
                Bump(job, command["LastUpdated"]);
            }
        }

        /// <summary>
        /// Replaces the step with the given Id inside its job, keeping Order equal to its index.
        /// </summary>
        public void SaveStep(string id, JsonObject step)
        {
            lock (_gate)
            {
                foreach (var job in _jobs)
                {
                    var steps = job["Steps"].AsArray();

                    for (var i = 0; i < steps.Count; i++)
                    {
                        if (string.Equals((string)Parse((string)steps[i])["Id"], id, StringComparison.OrdinalIgnoreCase))
                        {
                            var copy = step.DeepClone();
                            copy["Order"] = i;
                            steps[i] = copy.ToJsonString();
                            Bump(job, step["LastUpdated"]);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds or replaces a job by Id (keeping its Identifier if the new one has none) and bumps ServerUpdated.
        /// </summary>
        public JsonObject Upsert(JsonObject job)
        {
            lock (_gate)
            {
                Normalise(job);
                var existing = FindJob((string)job["Id"]);

                if (existing != null)
                {
                    job["Identifier"] ??= existing["Identifier"]?.DeepClone();
                    _jobs[_jobs.IndexOf(existing)] = job;
                }
                else
                {
                    job["Identifier"] ??= Guid.NewGuid().ToString();
                    _jobs.Add(job);
                }

                Bump(job, null);
                return (JsonObject)job.DeepClone();
            }
        }

        /// <summary>
        /// Keeps a subscription under its RegistrationId (a new one when none was given) and returns that id.
        /// </summary>
        public string Subscribe(JsonObject subscription)
        {
            lock (_gate)
            {
                var id = (string)subscription["RegistrationId"];
                id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString("N") : id;
                subscription["RegistrationId"] = id;
                _subscriptions[id] = (JsonObject)subscription.DeepClone();
                return id;
            }
        }

        public void Unsubscribe(JsonObject subscription)
        {
            lock (_gate)
            {
                _subscriptions.Remove((string)subscription["RegistrationId"] ?? string.Empty);
            }
        }

        public JsonArray Subscriptions()
        {
            lock (_gate)
            {
                return new JsonArray(_subscriptions.Values.Select(x => x.DeepClone()).ToArray());
            }
        }

        public void Record(string method, string route, JsonNode body)
        {
            lock (_gate)
            {
                _received.Add(new JsonObject
                {
                    ["At"] = DateTimeOffset.UtcNow.ToString("o"),
                    ["Method"] = method,
                    ["Route"] = route,
                    ["Body"] = body?.DeepClone()
                });
            }
        }

        public JsonArray Received()
        {
            lock (_gate)
            {
                return (JsonArray)_received.DeepClone();
            }
        }

        /// <summary>
        /// Reads a date as the app may send it: ISO 8601 or the device culture's general format.
        /// Tries several cultures and takes the earliest reading, so an ambiguous date returns more
        /// jobs, not fewer; null when nothing parses.
        /// </summary>
        public static DateTimeOffset? ParseLenient(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // A '+' that arrived unencoded reads as a space before the offset.
            var index = text.LastIndexOf(' ');
            var candidates = text.Contains('+') || index < 0 ? new[] { text } : new[] { text, text.Remove(index, 1).Insert(index, "+") };
            DateTimeOffset? earliest = null;

            foreach (var name in new[] { "", "en-US", "en-GB", "en-ZA", "de-DE", "fr-FR", "nl-NL" })
            {
                foreach (var candidate in candidates)
                {
                    if (DateTimeOffset.TryParse(candidate, CultureInfo.GetCultureInfo(name), DateTimeStyles.AssumeUniversal, out var value) && (earliest == null || value < earliest))
                    {
                        earliest = value;
                    }
                }
            }

            return earliest;
        }

        private JsonObject FindJob(string id) => _jobs.FirstOrDefault(x => string.Equals((string)x["Id"], id, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// ServerUpdated = max(now, the incoming LastUpdated), so the device takes the change; it never goes back.
        /// </summary>
        private static void Bump(JsonObject job, JsonNode lastUpdated)
        {
            var latest = new[] { DateTimeOffset.UtcNow, Date(lastUpdated), Date(job["ServerUpdated"]) }.Max();
            job["ServerUpdated"] = latest.ToString("o");
        }

        private static DateTimeOffset Date(JsonNode node) =>
            node is JsonValue && DateTimeOffset.TryParse((string)node, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value) ? value : DateTimeOffset.MinValue;

        /// <summary>
        /// Steps become JSON strings (an object is accepted too) with Order equal to their index.
        /// </summary>
        private static JsonObject Normalise(JsonObject job)
        {
            job["Steps"] ??= new JsonArray();
            var steps = job["Steps"].AsArray();

            for (var i = 0; i < steps.Count; i++)
            {
                var step = steps[i] is JsonValue ? Parse((string)steps[i]) : steps[i].DeepClone();
                step["Order"] = i;
                steps[i] = step.ToJsonString();
            }

            return job;
        }
    }
}

// Stand-in for the product's redlining service (/redlining/), part of the stub server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
    /// <summary>
    /// Redlining service: redline types, redlines with their transactions of feature edits, and
    /// assignments whose links move them through their lifecycle, all kept in memory.
    /// </summary>
    public partial class Program
    {
        /// <summary>
        /// Raised with each assignment just completed; the bus (Bus.cs) publishes AssignmentCompletedEvent from it.
        /// </summary>
        public static event Action<StubState, JObject> AssignmentCompleted;

        /// <summary>The moves each assignment status allows; each one is a link on the assignment.</summary>
        private static readonly Dictionary<string, string[]> AssignmentMoves = new Dictionary<string, string[]>
        {
            ["Available"] = new[] { "Update", "Delete", "Assign" },
            ["Assigned"] = new[] { "Update", "Delete", "Assign", "Decline", "Start" },
            ["InProgress"] = new[] { "Update", "Decline", "Complete" },
            ["Completed"] = new[] { "Close", "Archive" },
            ["Closed"] = new[] { "Archive" },
            ["Archived"] = new string[0]
        };

        /// <summary>A position in a listing, in the shape of a document store's token (with + # and &amp;).</summary>
        private static readonly Regex ContinuationToken = new Regex(@"^\+RID:~(\d+)#RT:1&TRC:\d+$");

        static partial void MapRedlining(WebApplication app, StubState state)
        {
            var types = new ConcurrentDictionary<Guid, JObject>();
            var redlines = new ConcurrentDictionary<Guid, JObject>();
            var transactions = new ConcurrentDictionary<Guid, JObject>();
            var assignments = new ConcurrentDictionary<Guid, JObject>();

            string Url(string path) => $"{state.BaseUrl}/redlining/api/v1/{path}";
            string Now() => DateTimeOffset.UtcNow.ToString("O");
            string Caller(HttpContext context) => (string)state.Caller(context)["sub"];

            JObject Resource(JObject stored, string path, IEnumerable<JObject> links)
            {
                var result = (JObject)stored.DeepClone();
                result["href"] = Url(path);
                result["links"] = new JArray(links);
                return result;
            }

            IResult Collection(IEnumerable<JObject> values, string path) =>
                StubState.Json(new JObject { ["values"] = new JArray(values), ["href"] = Url(path), ["links"] = new JArray() });

            IResult Found(ConcurrentDictionary<Guid, JObject> store, Guid id, Func<JObject, JObject> resource) =>
                store.TryGetValue(id, out var stored) ? StubState.Json(resource(stored)) : Results.NotFound();

            JObject TypeResource(JObject type)
            {
                var path = $"redlineTypes/{type["id"]}";
                return Resource(type, path, new[] { StubState.Link("Update", Url(path), "PUT"), StubState.Link("Delete", Url(path), "DELETE") });
            }

            JObject RedlineResource(JObject redline)
            {
                var path = $"redlines/{redline["id"]}";
                return Resource(redline, path, new[] { StubState.Link("Delete", Url(path), "DELETE"), StubState.Link("GetTransactions", Url(path + "/transactions"), "GET") });
            }

            JObject TransactionResource(JObject transaction, bool withEdits)
            {
                var result = Resource(transaction, $"redlines/{transaction["redlineId"]}/transactions/{transaction["id"]}", new JObject[0]);
                if (!withEdits)
                {
                    result.Remove("edits");
                }
                return result;
            }

            JObject AssignmentResource(JObject assignment)
            {
                var path = $"assignments/{assignment["id"]}";
                return Resource(assignment, path, AssignmentMoves[(string)assignment["status"]].Select(move =>
                    move == "Update" ? StubState.Link(move, Url(path), "PUT")
                    : move == "Delete" ? StubState.Link(move, Url(path), "DELETE")
                    : move == "Assign" ? StubState.Link(move, Url(path + "/assign/{assignedTo}"), "POST")
                    : StubState.Link(move, Url(path + "/" + move.ToLowerInvariant()), "POST")));
            }

            IResult Move(HttpContext context, Guid id, string move, Action<JObject, string> change)
            {
                if (!assignments.TryGetValue(id, out var assignment))
                {
                    return Results.NotFound();
                }
                JObject result;
                lock (assignment)
                {
                    if (!AssignmentMoves[(string)assignment["status"]].Contains(move))
                    {
                        return Results.Conflict();
                    }
                    change(assignment, Caller(context));
                    result = AssignmentResource(assignment);
                }
                if (move == "Complete")
                {
                    AssignmentCompleted?.Invoke(state, result);
                }
                return StubState.Json(result);
            }

            var api = app.MapGroup("/redlining/api/v1").AddEndpointFilter(state.RequireCaller);

            // Redline types: a changed member replaces the kept one; members sent as null are left as they are.
            void Modify(JObject type, JObject changes)
            {
                foreach (var change in changes.Properties().Where(p => p.Value.Type != JTokenType.Null))
                {
                    type[change.Name] = change.Value;
                }
            }
            api.MapGet("/redlineTypes", () => Collection(types.Values.Select(TypeResource), "redlineTypes"));
            api.MapGet("/redlineTypes/{id:guid}", (Guid id) => Found(types, id, TypeResource));
            api.MapPost("/redlineTypes", async (HttpRequest request) =>
            {
                var type = new JObject { ["id"] = Guid.NewGuid(), ["displayName"] = null, ["defaultSettings"] = new JObject(), ["serviceSettings"] = new JObject() };
                Modify(type, await ReadBody(request));
                types[(Guid)type["id"]] = type;
                return StubState.Json(TypeResource(type), StatusCodes.Status201Created);
            });
            api.MapPut("/redlineTypes/{id:guid}", async (HttpRequest request, Guid id) =>
            {
                if (!types.TryGetValue(id, out var type))
                {
                    return Results.NotFound();
                }
                Modify(type, await ReadBody(request));
                return StubState.Json(TypeResource(type));
            });
            api.MapDelete("/redlineTypes/{id:guid}", (Guid id) => types.TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());

            // Redlines keep every member they are created with (the custom attributes among them).
            api.MapGet("/redlines", () => Collection(redlines.Values.Select(RedlineResource), "redlines"));
            api.MapGet("/redlines/{id:guid}", (Guid id) => Found(redlines, id, RedlineResource));
            api.MapPost("/redlines", async (HttpContext context) =>
            {
                var redline = await ReadBody(context.Request);
                redline["id"] = Guid.NewGuid();
                redline["createdBy"] = Caller(context);
                redline["createdOn"] = Now();
                redlines[(Guid)redline["id"]] = redline;
                return StubState.Json(RedlineResource(redline), StatusCodes.Status201Created);
            });
            api.MapDelete("/redlines/{id:guid}", (Guid id) =>
            {
                if (!redlines.TryRemove(id, out _))
                {
                    return Results.NotFound();
                }
                foreach (var transaction in transactions.Values.Where(t => (Guid)t["redlineId"] == id))
                {
                    transactions.TryRemove((Guid)transaction["id"], out _);
                }
                return Results.NoContent();
            });

            // Transactions: the list leaves the edits out; each one read alone has them, as they were sent.
            api.MapGet("/redlines/{id:guid}/transactions", (Guid id) => redlines.ContainsKey(id)
                ? Collection(transactions.Values.Where(t => (Guid)t["redlineId"] == id).OrderBy(t => (string)t["createdOn"]).Select(t => TransactionResource(t, false)), $"redlines/{id}/transactions")
                : Results.NotFound());
            api.MapGet("/redlines/{id:guid}/transactions/{transactionId:guid}", (Guid id, Guid transactionId) =>
                transactions.TryGetValue(transactionId, out var transaction) && (Guid)transaction["redlineId"] == id
                    ? StubState.Json(TransactionResource(transaction, true))
                    : Results.NotFound());
            api.MapPost("/redlines/{id:guid}/transactions", async (HttpContext context, Guid id) =>
            {
                if (!redlines.ContainsKey(id))
                {
                    return Results.NotFound();
                }
                var body = await ReadBody(context.Request);
                var transaction = new JObject
                {
                    ["id"] = Guid.NewGuid(),
                    ["createdBy"] = Caller(context),
                    ["createdOn"] = Now(),
                    ["redlineId"] = id,
                    ["featureServiceUri"] = body["featureServiceUri"],
                    ["edits"] = body["edits"] ?? new JArray()
                };
                transactions[(Guid)transaction["id"]] = transaction;
                return StubState.Json(TransactionResource(transaction, true), StatusCodes.Status201Created);
            });

            // Assignments: listed through an OData-like filter and order, a page at a time.
            api.MapGet("/assignments", (HttpRequest request) =>
            {
                var query = request.Query;
                Func<JObject, bool> filter;
                try
                {
                    filter = ParseFilter(query["filter"]);
                }
                catch (FormatException e)
                {
                    return Results.BadRequest(e.Message);
                }
                var pageSize = string.IsNullOrEmpty(query["pageSize"]) ? 10 : int.Parse(query["pageSize"], CultureInfo.InvariantCulture);
                var skip = 0;
                if (!string.IsNullOrEmpty(query["continuationToken"]))
                {
                    var token = ContinuationToken.Match(query["continuationToken"]);
                    if (!token.Success)
                    {
                        return Results.BadRequest("Invalid continuation token.");
                    }
                    skip = int.Parse(token.Groups[1].Value, CultureInfo.InvariantCulture);
                }
                if (pageSize < 1)
                {
                    return Results.BadRequest("pageSize must be positive.");
                }
                var matches = Sort(assignments.Values.Where(filter), query["orderBy"]).ToList();
                // The token carries only the number of matches already served. For example, with
                // pageSize 10 the first page returns +RID:~10#RT:1&TRC:10, and a request sending
                // that token skips 10 matches of the freshly sorted list.
                var next = skip + pageSize;
                return StubState.Json(new JObject
                {
                    ["values"] = new JArray(matches.Skip(skip).Take(pageSize).Select(AssignmentResource)),
                    ["continuationToken"] = next < matches.Count ? $"+RID:~{next}#RT:1&TRC:{next}" : null,
                    ["href"] = $"{state.BaseUrl}{request.Path}{request.QueryString}",
                    ["links"] = new JArray()
                });
            });
            api.MapGet("/assignments/{id:guid}", (Guid id) => Found(assignments, id, AssignmentResource));
            api.MapPost("/assignments", async (HttpContext context) =>
            {
                var body = await ReadBody(context.Request);
                var assignment = new JObject
                {
                    ["id"] = Guid.NewGuid(),
                    ["assignmentType"] = body["assignmentType"],
                    ["status"] = "Available",
                    ["title"] = body["title"],
                    ["createdBy"] = Caller(context),
                    ["createdOn"] = Now(),
                    ["dueOn"] = body["dueOn"],
                    ["instructions"] = body["instructions"],
                    ["associatedRedline"] = body["associatedRedline"],
                    ["parent"] = body["parent"]
                };
                assignments[(Guid)assignment["id"]] = assignment;
                return StubState.Json(AssignmentResource(assignment), StatusCodes.Status201Created);
            });
            api.MapPut("/assignments/{id:guid}", async (HttpContext context, Guid id) =>
            {
                var body = await ReadBody(context.Request);
                return Move(context, id, "Update", (assignment, by) =>
                {
                    foreach (var member in new[] { "title", "dueOn", "instructions", "workNotes" })
                    {
                        assignment[member] = body[member];
                    }
                });
            });
            api.MapDelete("/assignments/{id:guid}", (Guid id) =>
                !assignments.TryGetValue(id, out var assignment) ? Results.NotFound()
                : !AssignmentMoves[(string)assignment["status"]].Contains("Delete") ? Results.Conflict()
                : assignments.TryRemove(id, out _) ? Results.NoContent() : Results.NotFound());
            api.MapPost("/assignments/{id:guid}/assign/{assignedTo}", (HttpContext context, Guid id, string assignedTo) =>
                Move(context, id, "Assign", (assignment, by) =>
                {
                    assignment["status"] = "Assigned";
                    assignment["assignedTo"] = assignedTo;
                    assignment["assignedBy"] = by;
                    assignment["assignedOn"] = Now();
                }));
            var stamps = new Dictionary<string, Action<JObject, string>>(StringComparer.OrdinalIgnoreCase)
            {
                ["Decline"] = (assignment, by) =>
                {
                    assignment["status"] = "Available";
                    assignment["assignedTo"] = null;
                    assignment["declinedBy"] = by;
                    assignment["declinedOn"] = Now();
                },
                ["Start"] = (assignment, by) =>
                {
                    assignment["status"] = "InProgress";
                    assignment["startedOn"] = Now();
                },
                ["Complete"] = (assignment, by) =>
                {
                    assignment["status"] = "Completed";
                    assignment["completedBy"] = by;
                    assignment["completedOn"] = Now();
                },
                ["Close"] = (assignment, by) =>
                {
                    assignment["status"] = "Closed";
                    assignment["closedOn"] = Now();
                },
                ["Archive"] = (assignment, by) =>
                {
                    assignment["status"] = "Archived";
                    assignment["archivedOn"] = Now();
                }
            };
            api.MapPost("/assignments/{id:guid}/{move}", (HttpContext context, Guid id, string move) =>
                stamps.TryGetValue(move, out var stamp)
                    ? Move(context, id, CultureInfo.InvariantCulture.TextInfo.ToTitleCase(move.ToLowerInvariant()), stamp)
                    : Results.NotFound());
        }

        /// <summary>Reads a JSON body, keeping dates as the strings sent.</summary>
        private static async Task<JObject> ReadBody(HttpRequest request)
        {
            using var reader = new JsonTextReader(new StreamReader(request.Body)) { DateParseHandling = DateParseHandling.None };
            return await JObject.LoadAsync(reader);
        }

        /// <summary>
        /// Numbers compare as numbers and dates as dates (an unquoted literal such as 2026-01-01T00:00:00Z
        /// against a kept date); anything else compares as text, ordinally.
        /// </summary>
        private static int CompareValues(string left, string right)
        {
            // The type comes from the text alone: a quoted '10' in a filter and a stored "9" both
            // parse as numbers, so 9 sorts below 10, whereas OData compares two strings as text.
            if (decimal.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out var leftNumber) &&
                decimal.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out var rightNumber))
            {
                return leftNumber.CompareTo(rightNumber);
            }
            if (DateTimeOffset.TryParse(left, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var leftDate) &&
                DateTimeOffset.TryParse(right, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var rightDate))
            {
                return leftDate.CompareTo(rightDate);
            }
            return string.CompareOrdinal(left, right);
        }

        private static string Member(JObject item, string name) =>
            item.GetValue(name, StringComparison.OrdinalIgnoreCase) is JValue value && value.Type != JTokenType.Null ? (string)value : null;

        /// <summary>
        /// Parses a filter such as <c>assignmentType eq 'FieldAssignment' AND (assignedTo eq null OR status lt 'Completed')</c>:
        /// comparisons eq, ne, lt, le, gt, ge of a member with a quoted text, null or a bare literal, joined by AND and OR
        /// (AND binds first) and grouped by parentheses. An empty filter matches everything.
        /// </summary>
        private static Func<JObject, bool> ParseFilter(string filter)
        {
            // The tokens are parentheses, single-quoted texts with '' standing for one quote, and
            // runs of other non-space characters, so a member, an operator and a literal must be
            // set apart by spaces.
            var tokens = Regex.Matches(filter ?? "", @"\(|\)|'(?:[^']|'')*'|[^\s()]+").Select(m => m.Value).ToList();
            var position = 0;
            string Next() => position < tokens.Count ? tokens[position++] : throw new FormatException("The filter ends too early.");
            bool Peek(string word) => position < tokens.Count && string.Equals(tokens[position], word, StringComparison.OrdinalIgnoreCase);

            Func<JObject, bool> Or()
            {
                var left = And();
                while (Peek("or"))
                {
                    position++;
                    var first = left;
                    var second = And();
                    left = item => first(item) || second(item);
                }
                return left;
            }

            Func<JObject, bool> And()
            {
                var left = Comparison();
                while (Peek("and"))
                {
                    position++;
                    var first = left;
                    var second = Comparison();
                    left = item => first(item) && second(item);
                }
                return left;
            }

            Func<JObject, bool> Comparison()
            {
                if (Peek("("))
                {
                    position++;
                    var inner = Or();
                    if (Next() != ")")
                    {
                        throw new FormatException("A ')' is missing in the filter.");
                    }
                    return inner;
                }
                // Only member, operator and literal, in that order, are understood; OData's not,
                // arithmetic and functions such as contains or startswith put a word such as
                // "status" or "(" where the operator is read, which throws FormatException and
                // gives 400.
                var member = Next();
                var op = Next().ToLowerInvariant();
                var literal = Next();
                var value = literal == "null" ? null : literal.StartsWith("'") ? literal.Substring(1, literal.Length - 2).Replace("''", "'") : literal;
                Func<int, bool> holds = op switch
                {
                    "eq" => c => c == 0,
                    "ne" => c => c != 0,
                    "lt" => c => c < 0,
                    "le" => c => c <= 0,
                    "gt" => c => c > 0,
                    "ge" => c => c >= 0,
                    _ => throw new FormatException($"Unknown operator '{op}' in the filter.")
                };
                return item =>
                {
                    var actual = Member(item, member);
                    return actual == null || value == null
                        ? (op == "eq" && actual == value) || (op == "ne" && actual != value)
                        : holds(CompareValues(actual, value));
                };
            }

            if (tokens.Count == 0)
            {
                return item => true;
            }
            var result = Or();
            if (position < tokens.Count)
            {
                throw new FormatException($"Unexpected '{tokens[position]}' in the filter.");
            }
            return result;
        }

        /// <summary>Orders by "member [asc|desc], …"; without an order, oldest first.</summary>
        private static IEnumerable<JObject> Sort(IEnumerable<JObject> items, string orderBy)
        {
            var comparer = Comparer<string>.Create((x, y) => x == null ? (y == null ? 0 : -1) : y == null ? 1 : CompareValues(x, y));
            IOrderedEnumerable<JObject> sorted = null;
            foreach (var part in (orderBy ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var descending = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Func<JObject, string> key = item => Member(item, words[0]);
                sorted = sorted == null
                    ? (descending ? items.OrderByDescending(key, comparer) : items.OrderBy(key, comparer))
                    : (descending ? sorted.ThenByDescending(key, comparer) : sorted.ThenBy(key, comparer));
            }
            return sorted ?? items.OrderBy(item => (string)item["createdOn"], StringComparer.Ordinal);
        }
    }
}

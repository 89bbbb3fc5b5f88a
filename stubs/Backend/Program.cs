// Stand-in for the back-office jobs API, the push notification hub and the OpenID Connect sign-in server, in one host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Backend
{
    /// <summary>
    /// Maps the routes: jobs API under /api/, push hub under /push/, sign-in at the root, read-back under /_stub/.
    /// Start: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 --jobs stubs/Backend/sample-jobs.json
    /// </summary>
    public static class Program
    {
        private const int Lifetime = 8 * 60 * 60;

        /// <summary>
        /// An authorization code waiting for its exchange at the token endpoint.
        /// </summary>
        private record Grant(string ClientId, string RedirectUri, string Challenge, string ChallengeMethod, string Nonce, string Scope, DateTimeOffset Expires);

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The host with its routes, not yet started; tests start it in their own process.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var store = new Store(builder.Configuration["jobs"] ?? Path.Combine(AppContext.BaseDirectory, "sample-jobs.json"));
            var tokens = new Tokens();
            var grants = new ConcurrentDictionary<string, Grant>();

            // The job routes and userinfo want a bearer token this process signed.
            app.Use(async (context, next) =>
            {
                var path = context.Request.Path;
                var guarded = (path.StartsWithSegments("/api") && !path.StartsWithSegments("/api/status")) || path.StartsWithSegments("/connect/userinfo");

                if (guarded && tokens.Validate(Bearer(context.Request)) == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    context.Response.Headers.WWWAuthenticate = "Bearer";
                    return;
                }

                await next();
            });

            // Jobs API.
            app.MapMethods("/api/status", new[] { "HEAD", "GET" }, () => Results.Ok());
            app.MapMethods("/push/status", new[] { "HEAD", "GET" }, () => Results.Ok());
            app.MapGet("/api/Job", (HttpRequest request) =>
            {
                int.TryParse(request.Query["Page"], out var page);
                int.TryParse(request.Query["PageSize"], out var pageSize);

                return Json(store.Page(page, pageSize, Store.ParseLenient(request.Query["LastUpdatedSince"])));
            });
            app.MapGet("/api/Job/{id}", (string id) => store.Find(id) is JsonObject job ? Json(job) : Results.NotFound());
            app.MapPost("/api/Job", async (HttpRequest request) => Accepted(await ReceiveAsync(store, request), store.SaveJob));
            app.MapPost("/api/JobStepDetail/{id}", async (string id, HttpRequest request) => Accepted(await ReceiveAsync(store, request), x => store.SaveStep(id, x)));
            app.MapPost("/api/Job/ShareLoadInfo", async (HttpRequest request) => Accepted(await ReceiveAsync(store, request), null));
            app.MapPost("/api/telemetary", async (HttpRequest request) => Accepted(await ReceiveAsync(store, request), null));
            app.MapPost("/api/diagnostics", async (HttpRequest request) => Accepted(await ReceiveAsync(store, request), null));

            // Push hub.
            app.MapPost("/push/subscriptions", async (HttpRequest request) =>
                Json(new JsonObject { ["RegistrationId"] = store.Subscribe(await ReceiveAsync(store, request)) }));
            app.MapPost("/push/subscriptions/unsubscribe", async (HttpRequest request) => Accepted(await ReceiveAsync(store, request), store.Unsubscribe));

            // Sign-in.
            app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
            {
                var issuer = Issuer(request);

                return Json(new JsonObject
                {
                    ["issuer"] = issuer,
                    ["jwks_uri"] = issuer + "/.well-known/openid-configuration/jwks",
                    ["authorization_endpoint"] = issuer + "/connect/authorize",
                    ["token_endpoint"] = issuer + "/connect/token",
                    ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                    ["scopes_supported"] = new JsonArray("openid", "profile"),
                    ["claims_supported"] = new JsonArray("sub", "name", "preferred_username", "id", "username", "full_name"),
                    ["response_types_supported"] = new JsonArray("code", "id_token", "code id_token"),
                    ["response_modes_supported"] = new JsonArray("query", "fragment"),
                    ["grant_types_supported"] = new JsonArray("authorization_code"),
                    ["subject_types_supported"] = new JsonArray("public"),
                    ["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
                    ["code_challenge_methods_supported"] = new JsonArray("plain", "S256"),
                    ["token_endpoint_auth_methods_supported"] = new JsonArray("client_secret_post", "client_secret_basic")
                });
            });
            app.MapGet("/.well-known/openid-configuration/jwks", () => Json(tokens.Jwks()));

            // No form: the sample user is signed in at once and sent back to the redirect URI.
            app.MapGet("/connect/authorize", (HttpRequest request) =>
            {
                var query = request.Query;
                // The redirect URI and client_id are taken as sent. Any value is accepted, whereas
                // an OpenID Connect server only redirects to URIs registered for that client.
                var redirectUri = (string)query["redirect_uri"];
                var responseType = ((string)query["response_type"] ?? string.Empty).Split(' ');

                if (string.IsNullOrEmpty(redirectUri) || !responseType.Contains("code"))
                {
                    return Results.BadRequest(new { error = "unsupported_response_type" });
                }

                var code = Guid.NewGuid().ToString("N");
                var grant = new Grant(query["client_id"], redirectUri, query["code_challenge"], query["code_challenge_method"], query["nonce"], query["scope"], DateTimeOffset.UtcNow.AddMinutes(5));
                grants[code] = grant;

                var values = new List<KeyValuePair<string, string>> { new("code", code) };

                if (responseType.Contains("id_token"))
                {
                    values.Add(new("id_token", IdToken(tokens, store, Issuer(request), grant, code, null)));
                }

                values.Add(new("scope", grant.Scope ?? "openid"));
                values.Add(new("state", query["state"]));
                values.Add(new("session_state", Guid.NewGuid().ToString("N")));

                // Query when asked for (or for a plain code flow), else the fragment as hybrid wants.
                var mode = (string)query["response_mode"] ?? (responseType.Length == 1 ? "query" : "fragment");
                var separator = mode == "query" ? (redirectUri.Contains('?') ? "&" : "?") : "#";

                return Results.Redirect(redirectUri + separator + string.Join("&", values.Where(x => x.Value != null).Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value))));
            });

            app.MapPost("/connect/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();

                if (form["grant_type"] != "authorization_code")
                {
                    return Results.BadRequest(new { error = "unsupported_grant_type" });
                }

                // The code is exchanged without checking the client_id or a client secret, even
                // though discovery lists client_secret_post and client_secret_basic. An OpenID
                // Connect server authenticates a confidential client at this step.
                if (!grants.TryRemove((string)form["code"] ?? string.Empty, out var grant) || grant.Expires < DateTimeOffset.UtcNow || grant.RedirectUri != form["redirect_uri"] || !VerifierMatches(grant, form["code_verifier"]))
                {
                    return Results.BadRequest(new { error = "invalid_grant" });
                }

                var issuer = Issuer(request);
                var access = Claims(store, issuer, "api");
                access["client_id"] = grant.ClientId;
                access["scope"] = grant.Scope;
                var accessToken = tokens.Create(access);

                return Json(new JsonObject
                {
                    ["id_token"] = IdToken(tokens, store, issuer, grant, null, accessToken),
                    ["access_token"] = accessToken,
                    ["token_type"] = "Bearer",
                    ["expires_in"] = Lifetime,
                    ["scope"] = grant.Scope
                });
            });
            app.MapMethods("/connect/userinfo", new[] { "GET", "POST" }, () => Json(UserClaims(store)));

            // Read-back and changes while running.
            app.MapGet("/_stub/received", () => Json(store.Received()));
            app.MapGet("/_stub/jobs", () => Json(store.Jobs()));
            app.MapPost("/_stub/jobs", async (HttpRequest request) => Json(store.Upsert(Store.Parse(await new StreamReader(request.Body).ReadToEndAsync()).AsObject())));
            app.MapGet("/_stub/subscriptions", () => Json(store.Subscriptions()));
            app.MapPost("/_stub/revoke", () =>
            {
                tokens.NotBefore = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1;
                return Json(new JsonObject());
            });

            return app;
        }

        private static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

        /// <summary>
        /// Every POST answers 200 with {} after the action (if any) has run on the body.
        /// </summary>
        private static IResult Accepted(JsonObject body, Action<JsonObject> action)
        {
            action?.Invoke(body);

            return Json(new JsonObject());
        }

        /// <summary>
        /// Reads the JSON body and logs it with its route.
        /// </summary>
        private static async Task<JsonObject> ReceiveAsync(Store store, HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? null : Store.Parse(text);
            store.Record(request.Method, request.Path + request.QueryString, body);

            return body as JsonObject ?? new JsonObject();
        }

        private static string Bearer(HttpRequest request)
        {
            var header = (string)request.Headers.Authorization;

            return header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        /// <summary>
        /// The issuer is the authority the caller used, so discovery always matches it.
        /// </summary>
        private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

        private static bool VerifierMatches(Grant grant, string verifier)
        {
            if (string.IsNullOrEmpty(grant.Challenge))
            {
                return true;
            }

            return verifier != null && (grant.ChallengeMethod == "S256" ? Tokens.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) : verifier) == grant.Challenge;
        }

        /// <summary>
        /// The user's claims: standard names plus id, username and full_name as the app's account stores them.
        /// </summary>
        private static JsonObject UserClaims(Store store)
        {
            var user = store.User;

            return new JsonObject
            {
                ["sub"] = (string)user["Id"],
                ["name"] = (string)user["FullName"],
                ["preferred_username"] = (string)user["Username"],
                ["id"] = (string)user["Id"],
                ["username"] = (string)user["Username"],
                ["full_name"] = (string)user["FullName"]
            };
        }

        private static JsonObject Claims(Store store, string issuer, string audience)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = UserClaims(store);
            claims["iss"] = issuer;
            claims["aud"] = audience;
            claims["iat"] = now;
            claims["nbf"] = now;
            claims["exp"] = now + Lifetime;
            claims["auth_time"] = now;

            return claims;
        }

        /// <summary>
        /// An id_token for the client with the nonce, plus c_hash for a code or at_hash for an access token.
        /// </summary>
        private static string IdToken(Tokens tokens, Store store, string issuer, Grant grant, string code, string accessToken)
        {
            var claims = Claims(store, issuer, grant.ClientId);

            if (grant.Nonce != null)
            {
                claims["nonce"] = grant.Nonce;
            }

            if (code != null)
            {
                claims["c_hash"] = Tokens.HalfHash(code);
            }

            if (accessToken != null)
            {
                claims["at_hash"] = Tokens.HalfHash(accessToken);
            }

            return tokens.Create(claims);
        }
    }
}

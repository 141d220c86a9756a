// Stand-in for the product's backend server: every route the app's WebServicesRouting builds
// (shared/notes/api.md), answered from the seed and from what the app posted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static MITEVEX.Server.Store;

namespace MITEVEX.Server
{
    /// <summary>One request: its raw body, its route and query values, and the user of its token.</summary>
    internal sealed class Req
    {
        public HttpContext Ctx;
        public string Raw;
        public string Login;
        JToken body;

        public JToken Body => body ?? (body = string.IsNullOrWhiteSpace(Raw) ? JValue.CreateNull() : Parse(Raw));
        public string Route(string key) => Uri.UnescapeDataString(Ctx.Request.RouteValues[key]?.ToString() ?? "");
        public int Id => int.Parse(Route("id"));
        public string Query(string key) => Ctx.Request.Query.TryGetValue(key, out var v) ? v.ToString() : null;
        public IEnumerable<JToken> Items => Body as JArray ?? new JArray();
    }

    internal static class Routes
    {
        public static void Map(WebApplication app, Store s)
        {
            // A handler returns the JSON to send (200) or null (204). Every route but the
            // anonymous ones needs a valid access token; the user is always the token's.
            void On(string method, string pattern, Func<Req, JToken> handler, bool anonymous = false) =>
                app.MapMethods(pattern, new[] { method }, async (HttpContext ctx) =>
                {
                    string raw;
                    using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                        raw = await reader.ReadToEndAsync();
                    JToken result;
                    lock (s.Gate)
                    {
                        var req = new Req { Ctx = ctx, Raw = raw };
                        req.Login = anonymous ? s.TryAuthenticate(ctx) : s.Authenticate(ctx);
                        result = handler(req);
                    }
                    if (result == null)
                    {
                        ctx.Response.StatusCode = 204;
                        return;
                    }
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    await ctx.Response.WriteAsync(result.ToString(Formatting.None));
                });

            JToken Seed(string key) => s.Seed[key].DeepClone();
            ApiError NotFound(string what) => new ApiError(404, "not_found", what + " introuvable");
            JObject VisibleRequest(Req r) => s.Requests.FirstOrDefault(x => I(x, "interventionRequestID") == r.Id && s.Visible(r.Login, x)) ?? throw NotFound("Demande");

            // ---- Users and authentication
            On("POST", "/api/users/login", r =>
            {
                var user = s.User(S(r.Body, "login")?.TrimEnd());
                if (user == null || S(user, "_passwordSha512") != Sha512(S(r.Body, "password") ?? ""))
                    throw new ApiError(401, "wrong_credentials", "Identifiant ou mot de passe incorrect");
                s.OpenConnection(S(user, "login"), S(r.Body, "deviceid"), S(r.Body, "appversion"));
                return s.IssueTokens(S(user, "login"));
            }, anonymous: true);
            On("POST", "/api/users/access-token/refresh", r => s.Refresh(S(r.Body, "refresh_token"), S(r.Body, "old_access_token")), anonymous: true);
            On("GET", "/api/users/my-info", r => Out(s.User(r.Login)));
            On("GET", "/api/users/infos/fromName/{**names}", r =>
            {
                var names = r.Ctx.Request.RouteValues["names"]?.ToString().Split('/').Select(Uri.UnescapeDataString).ToArray() ?? new string[0];
                var user = names.Length == 2 ? s.Users.FirstOrDefault(u => Eq(S(u, "lastName"), names[0]) && Eq(S(u, "firstName"), names[1])) : null;
                return Out(user ?? throw NotFound("Utilisateur"));
            });

            // ---- Connections and utilizations
            On("GET", "/api/connection/last", r =>
            {
                var c = s.Mine(s.Connections, r.Login).LastOrDefault();
                return c == null ? new JObject { ["id"] = 0 } : s.ConnectionOut(c);
            });
            On("GET", "/api/utilization/last", r => Out(s.Mine(s.Utilizations, r.Login).LastOrDefault() ?? new JObject { ["id"] = 0 }));
            On("POST", "/api/utilization", r =>
            {
                var c = s.Mine(s.Connections, r.Login).LastOrDefault(x => S(x, "deconnectionHour") == null);
                var u = new JObject
                {
                    ["id"] = s.NextId(), ["beginning"] = S(r.Body, "beginning") ?? Iso(DateTime.UtcNow), ["end"] = G(r.Body, "end") ?? JValue.CreateNull(),
                    ["_login"] = r.Login, ["_connection"] = c?["id"] ?? 0
                };
                s.Utilizations.Add(u);
                return Out(u);
            });
            On("POST", "/api/utilization/{id:int}/end", r =>
            {
                var u = s.Mine(s.Utilizations, r.Login).FirstOrDefault(x => I(x, "id") == r.Id) ?? throw NotFound("Utilisation");
                if (S(u, "end") == null)
                    u["end"] = Iso(DateTime.UtcNow);
                return null;
            });
            On("POST", "/api/connection/sync", r =>
            {
                foreach (var posted in G(r.Body, "connections")?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    var c = s.Mine(s.Connections, r.Login).FirstOrDefault(x => I(posted, "id") > 0 && I(x, "id") == I(posted, "id"));
                    if (c == null)
                        s.Connections.Add(c = new JObject
                        {
                            ["id"] = s.NextId(), ["connectionHour"] = G(posted, "connectionHour"),
                            ["deviceIdentifier"] = G(posted, "deviceIdentifier"), ["_login"] = r.Login
                        });
                    c["deconnectionHour"] = G(posted, "deconnectionHour") ?? JValue.CreateNull();
                    c["lastOperation"] = G(posted, "lastOperation") ?? JValue.CreateNull();
                    foreach (var pu in G(posted, "utilizations")?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                    {
                        var u = s.Mine(s.Utilizations, r.Login).FirstOrDefault(x => I(pu, "id") > 0 && I(x, "id") == I(pu, "id"));
                        if (u == null)
                            s.Utilizations.Add(u = new JObject { ["id"] = s.NextId(), ["_login"] = r.Login, ["_connection"] = c["id"] });
                        u["beginning"] = G(pu, "beginning");
                        u["end"] = G(pu, "end") ?? JValue.CreateNull();
                    }
                }
                return null;
            });
            On("POST", "/api/connection/{id:int}/logout", r =>
            {
                var c = s.Mine(s.Connections, r.Login).FirstOrDefault(x => I(x, "id") == r.Id) ?? throw NotFound("Connexion");
                var now = Iso(DateTime.UtcNow);
                c["deconnectionHour"] = now;
                foreach (var u in s.Utilizations.Where(u => I(u, "_connection") == r.Id && S(u, "end") == null))
                    u["end"] = now;
                return null;
            });

            // ---- Version check: "ko" below the seed's minimum version
            On("GET", "/api/version/check", r =>
            {
                var rule = s.Seed["version"];
                var current = Version.TryParse(r.Query("version"), out var v) && v >= Version.Parse(S(rule, "minimum"));
                return new JObject { ["code"] = current ? "ok" : "ko", ["newversion"] = S(rule, "latest") };
            }, anonymous: true);

            // ---- Instruments
            On("GET", "/api/instruments/barcode/{**code}", r =>
                Out(s.ByCode(r.Route("code"), r.Query("type")?.ToLowerInvariant()).FirstOrDefault() ?? throw NotFound("Instrument")));
            On("PUT", "/api/instruments/barcode", r =>
                s.Update(r.Login, G(r.Body, "instrumentsToUpdateMarquage") ?? new JArray(), G(r.Body, "instrumentsToUpdateFields")));
            On("GET", "/api/instruments/my", r => new JArray(s.InstrumentsOf(r.Login).Select(i => S(i, "marquage"))));
            On("GET", "/api/instruments/list-update", r =>
            {
                long.TryParse(r.Query("timestamp"), out var since);
                return new JArray(s.InstrumentsOf(r.Login).Where(i => (long)i["Sync_TimestampUpdate"] > since).Select(i => S(i, "marquage")));
            });
            On("POST", "/api/instruments/list-from-marquages", r => Outs(r.Items.Select(m => s.ByMarquage(m.ToString())).Where(i => i != null)));
            On("GET", "/api/instruments/last-version", r =>
                Outs((r.Query("marquages") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s.ByMarquage).Where(i => i != null)));
            On("GET", "/api/instruments/favorite", r => new JArray(s.Favorites(r.Login)));
            On("POST", "/api/instruments/favorite", r =>
            {
                s.Favorites(r.Login).Add(S(s.ByMarquage(S(r.Body, "marquage")) ?? throw NotFound("Instrument"), "marquage"));
                return null;
            });
            On("DELETE", "/api/instruments/favorite", r =>
            {
                s.Favorites(r.Login).Remove(S(r.Body, "marquage") ?? "");
                return null;
            });
            On("POST", "/api/instruments/favorite/sync", r =>
            {
                var favorites = s.Favorites(r.Login);
                favorites.Clear();
                favorites.UnionWith(r.Items.Select(m => S(s.ByMarquage(m.ToString()), "marquage")).Where(m => m != null));
                return null;
            });
            On("POST", "/api/update/sync/push", r =>
            {
                var items = G(r.Body, "items")?.Children<JObject>().ToList() ?? new List<JObject>();
                var applied = items.Sum(item => (int)s.Update(r.Login, G(item, "instruments") ?? new JArray(), item)["updated"]);
                return new JObject { ["received"] = items.Count, ["applied"] = applied };
            });

            // ---- Notifications
            On("GET", "/api/instrument-notification/my", r => Outs(s.Notifications.Where(n =>
                Eq(S(n, "userLogin"), r.Login) && s.ByMarquage(S(n, "marquage")) is JObject i && s.InPerimeter(r.Login, i))));
            On("DELETE", "/api/instrument-notification/many", r =>
            {
                var ids = r.Items.Select(t => (int)t).ToList();
                s.Notifications.RemoveAll(n => Eq(S(n, "userLogin"), r.Login) && ids.Contains(I(n, "id")));
                return null;
            });

            // ---- Scans
            On("POST", "/api/scans", r => Out(s.AddScan(r.Login, r.Body, single: true)));
            On("POST", "/api/scans/counter", r =>
            {
                var scan = s.Scans.FirstOrDefault(x => I(x, "id") == I(r.Body, "scanId") && Eq(S(x, "userLogin"), r.Login)) ?? throw NotFound("Scan");
                scan["_counter"] = G(r.Body, "scanCounterData");
                return null;
            });
            On("POST", "/api/scans/many", r => Outs(r.Items.Select(scan => s.AddScan(r.Login, scan, single: false)).ToList()));
            On("POST", "/api/scans/fetch", r =>
            {
                var known = r.Items.Select(t => (int)t).ToHashSet();
                var since = DateTimeOffset.Now.AddDays(-30);
                return new JArray(s.Scans
                    .Where(x => Eq(S(x, "userLogin"), r.Login) && G(x, "_single") == null && !known.Contains(I(x, "id")) && (Date(S(x, "date")) ?? since) >= since)
                    .OrderByDescending(x => Date(S(x, "date"))).Take(1000)
                    .Select(x => { var o = Out(x); o["locale_id"] = 0; return o; }));
            });

            // ---- Inventory interventions
            On("POST", "/api/interventions", r =>
                s.Update(r.Login, G(r.Body, "instruments") ?? new JArray(),
                    r.Ctx.Request.Query.ContainsKey("updateInstruments") ? G(r.Body, "updateFields") : null, S(r.Body, "generalComments") ?? ""));

            // ---- Intervention requests: configuration lists from the seed
            On("GET", "/api/intervention-requests/configuration/intervention-types", r => Seed("interventionTypes"));
            On("GET", "/api/intervention-requests/locations", r => Seed("locations"));
            On("GET", "/api/intervention-requests/provider-types", r => Seed("providerTypes"));
            On("GET", "/api/intervention-requests/configuration/internal-recipients", r => Seed("internalProviders"));
            On("GET", "/api/intervention-requests/configuration/external-recipients", r => Seed("externalProviders"));
            On("GET", "/api/intervention-requests/external-provider-details/{id:int}", r => s.ProviderDetail(r.Id));
            On("GET", "/api/intervention-requests/senders", r => Seed("senders"));
            On("GET", "/api/intervention-requests/carrier-modes", r => Seed("carrierModes"));
            On("GET", "/api/intervention-requests/carriers", r => Seed("carriers"));
            On("GET", "/api/intervention-requests/unelligibles-instruments", r => new JArray(s.Ineligible()));
            On("GET", "/api/intervention-requests/elligibles-instruments", r => new JArray(Eligible(s, r).Select(i => S(i, "marquage"))));
            On("GET", "/api/intervention-requests/elligibles-instruments/count", r => Eligible(s, r).Count());

            // ---- Intervention requests
            On("POST", "/api/intervention-requests", r => s.CreateRequest(r.Login, r.Body, withPdf: true));
            On("POST", "/api/intervention-requests/many", r =>
            {
                foreach (var model in r.Items)
                {
                    try
                    {
                        s.CreateRequest(r.Login, model, withPdf: false);
                    }
                    catch (ApiError)
                    {
                        // an incomplete request made offline is dropped, as the app deletes it anyway
                    }
                }
                return null;
            });
            On("GET", "/api/intervention-requests", r => Outs(s.Requests.Where(x => s.Visible(r.Login, x))));
            On("DELETE", "/api/intervention-requests/{id:int}", r =>
            {
                var request = VisibleRequest(r);
                if (!Eq(S(request, "_login"), r.Login))
                    throw new ApiError(403, "not_applicant", "Seul le demandeur peut annuler cette demande");
                if (S(request, "status") != "awaiting_dispatch")
                    throw new ApiError(409, "not_cancellable", "Cette demande ne peut plus être annulée");
                foreach (var m in request["instruments"].Values<string>())
                {
                    var i = s.ByMarquage(m);
                    s.Set(i, "encoursBool", false, r.Login);
                    s.Set(i, "etat", request["_states"][m], r.Login);
                }
                s.Requests.Remove(request);
                return null;
            });
            On("PUT", "/api/intervention-requests/{id:int}/expedition-date", r =>
            {
                var request = VisibleRequest(r);
                request["expectedDate"] = DateTime.Now.ToString("yyyy-MM-dd'T'00:00:00");
                request["status"] = "in_progress";
                foreach (var m in request["instruments"].Values<string>())
                    s.Set(s.ByMarquage(m), "etat", "En attente de prise en charge", r.Login);
                return new JObject { ["pdf"] = Pdf(request) };
            });

            // ---- Intervention-request preferences (saved forms)
            IEnumerable<JObject> Prefs(string login, string name, int type) =>
                s.Mine(s.Preferences, login).Where(p => Eq(S(p, "saveName"), name) && I(p, "interventionTypeID") == type);
            On("GET", "/api/preferences/interventions/{typeId:int}/{login}", r =>
            {
                if (!Eq(r.Route("login"), r.Login))
                    throw new ApiError(403, "forbidden", "Ces préférences appartiennent à un autre utilisateur");
                return Outs(s.Mine(s.Preferences, r.Login).Where(p => I(p, "interventionTypeID") == int.Parse(r.Route("typeId"))));
            });
            On("POST", "/api/preferences/interventions", r =>
            {
                var pref = (JObject)r.Body.DeepClone();
                pref.Remove("Id");
                if (string.IsNullOrWhiteSpace(S(pref, "saveName")))
                    throw new ApiError(400, "missing_name", "Le nom de la sauvegarde est obligatoire");
                if (Prefs(r.Login, S(pref, "saveName"), I(pref, "interventionTypeID")).Any())
                    throw new ApiError(409, "duplicate_name", "Une sauvegarde porte déjà ce nom");
                pref["userLogin"] = S(s.User(r.Login), "login");
                pref["_login"] = r.Login;
                s.Preferences.Add(pref);
                return null;
            });
            On("PUT", "/api/preferences/interventions", r =>
            {
                var data = G(r.Body, "preferencesData") as JObject ?? throw new ApiError(400, "invalid_request", "Données de sauvegarde absentes");
                var pref = Prefs(r.Login, S(r.Body, "name"), I(data, "interventionTypeID")).FirstOrDefault() ?? throw NotFound("Sauvegarde");
                foreach (var p in data.Properties())
                    pref[p.Name] = p.Value.DeepClone();
                return null;
            });
            On("DELETE", "/api/preferences/interventions", r =>
            {
                foreach (var p in Prefs(r.Login, S(r.Body, "saveName"), I(r.Body, "interventionTypeID")).ToList())
                    s.Preferences.Remove(p);
                return null;
            });

            // ---- Feedbacks and bugs
            On("GET", "/api/feedbacks/my", r => Outs(s.Mine(s.Feedbacks, r.Login).Reverse()));
            On("POST", "/api/feedbacks", r =>
            {
                var message = S(r.Body, "message")?.Trim();
                if (string.IsNullOrEmpty(message))
                    throw new ApiError(400, "empty_feedback", "Le message est vide");
                s.Feedbacks.Add(new JObject { ["id"] = s.NextId(), ["message"] = message, ["date"] = Iso(DateTime.UtcNow), ["_login"] = r.Login });
                return null;
            });
            On("POST", "/api/bugs", r =>
            {
                s.Bugs.Add(new JObject { ["id"] = s.NextId(), ["date"] = Iso(DateTime.UtcNow), ["content"] = r.Raw, ["_login"] = r.Login });
                return null;
            }, anonymous: true);

            // ---- Instrument pictures, served from images/{scale}/ beside the seed when present
            app.MapGet("/images/{scale}/{name}", (string scale, string name) =>
            {
                var file = Path.Combine(s.Dir, "images", Path.GetFileName(scale), Path.GetFileName(name));
                return File.Exists(file) ? Results.File(file, "image/jpeg") : throw NotFound("Image");
            });
        }

        /// <summary>
        /// Instruments of the user's perimeter not already in a request, filtered by the query:
        /// key=v1,v2 on an instrument field, Favorite, startDate/endDate on the next operation,
        /// then offset and limit.
        /// </summary>
        static IEnumerable<JObject> Eligible(Store s, Req r)
        {
            var ineligible = s.Ineligible();
            var found = s.InstrumentsOf(r.Login).Where(i => !ineligible.Contains(S(i, "marquage")));
            foreach (var pair in r.Ctx.Request.Query)
            {
                var key = pair.Key;
                var values = pair.Value.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                var bound = Date(pair.Value.ToString());
                if (Eq(key, "limit") || Eq(key, "offset"))
                    continue;
                else if (Eq(key, "Favorite"))
                    found = found.Where(i => s.Favorites(r.Login).Contains(S(i, "marquage")));
                else if (Eq(key, "startDate") && bound != null)
                    found = found.Where(i => Date(S(i, "periodiciteProchaineOperationDatetime")) >= bound);
                else if (Eq(key, "endDate") && bound != null)
                    found = found.Where(i => Date(S(i, "periodiciteProchaineOperationDatetime")) < bound.Value.AddDays(1));
                else if (values.Length > 0)
                    found = found.Where(i => values.Any(v => Eq(S(i, key), v)));
            }
            int.TryParse(r.Query("offset"), out var offset);
            return int.TryParse(r.Query("limit"), out var limit) ? found.Skip(offset).Take(limit) : found.Skip(offset);
        }
    }
}

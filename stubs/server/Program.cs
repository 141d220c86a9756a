// Stand-in for the product's backend server: start-up, the JSON error body the app parses, and the
// in-process entry the tests use.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MITEVEX.Tests")]

namespace MITEVEX.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerHost.Create(null, null, null, args).Run();
        }
    }

    /// <summary>
    /// Builds the server. Every server built holds its own state, loaded from the seed, so
    /// disposing one and starting another is a reset. editSeed may change the seed before it is
    /// loaded (version rule, token lifetimes, users...).
    /// </summary>
    public static class ServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:3000";

        public static WebApplication Create(string url = null, string seedPath = null, Action<JObject> editSeed = null, string[] args = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? new string[0], ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url ?? builder.Configuration["urls"] ?? DefaultUrl);
            var store = new Store(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), editSeed);
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            app.Use(async (ctx, next) =>
            {
                try
                {
                    await next();
                }
                catch (ApiError e)
                {
                    await WriteError(ctx, e.Status, e.Code, e.Message);
                }
                catch (JsonException)
                {
                    await WriteError(ctx, 400, "invalid_json", "Le corps de la requête n'est pas un JSON valide");
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    await WriteError(ctx, 400, "invalid_request", "Requête mal formée");
                }
                catch (Exception)
                {
                    await WriteError(ctx, 500, "internal_error", "Erreur interne du serveur");
                }
            });
            // Answers the framework's own empty replies (404, 405, 415...) with the error body too.
            app.UseStatusCodePages(async sc =>
            {
                var status = sc.HttpContext.Response.StatusCode;
                await WriteError(sc.HttpContext, status, status == 405 ? "method_not_allowed" : "http_" + status,
                    status == 405 ? "Méthode non autorisée" : "Requête refusée");
            });
            Routes.Map(app, store);
            app.MapFallback(ctx => throw new ApiError(404, "not_found", "Ressource introuvable"));
            return app;
        }

        /// <summary>Builds and starts the server; dispose the result to stop it.</summary>
        public static async Task<WebApplication> Start(string url = null, string seedPath = null, Action<JObject> editSeed = null)
        {
            var app = Create(url, seedPath, editSeed);
            await app.StartAsync();
            return app;
        }

        static async Task WriteError(HttpContext ctx, int status, string code, string message)
        {
            if (ctx.Response.HasStarted)
                return;
            ctx.Response.Clear();
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            var body = new JObject { ["code"] = code, ["error"] = code, ["status"] = status, ["message"] = message };
            await ctx.Response.WriteAsync(body.ToString(Formatting.None));
        }
    }
}

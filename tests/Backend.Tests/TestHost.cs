/*
 * Starts a copy of the web application for one test, wired to its own SQLite files and to an
 * in-process OutsideServicesApp. The constructor must start the outside app first, because its
 * real address is only known once it is listening, and every external-service URL setting is then
 * built from that address. Recurring jobs are all given a never-firing schedule so background work
 * cannot change data during a test. Tests post through Client, read and seed through Db in the
 * host's scope, query the outside app through Outside, and Dispose tears everything down in
 * reverse.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Infrastructure.Persistence.Contexts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using WebApi.Services;

// Each test's program registers Hangfire in its global configuration, so programs run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// The program as it starts, on SQLite files of its own, with the outside-services stand-in
    /// started in-process on a free loopback port. One per test.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder per host, so the three SQLite files of one test never meet
        /// another test's data.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("backend-tests").FullName;
        private readonly WebApplicationFactory<Program> _factory;
        public readonly WebApplication OutsideServices;
        public readonly HttpClient Outside;
        public readonly HttpClient Client;
        public readonly IServiceScope Scope;

        public TestHost()
        {
            // Port 0 lets the operating system pick a free port, and after StartAsync the Urls
            // list holds the address actually bound.
            OutsideServices = global::OutsideServices.OutsideServicesApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            OutsideServices.StartAsync().GetAwaiter().GetResult();
            var outside = OutsideServices.Urls.First();
            Outside = new HttpClient { BaseAddress = new Uri(outside) };
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
            {
                builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={_folder}/application.db");
                builder.UseSetting("ConnectionStrings:RevenueConnection", $"Data Source={_folder}/revenue.db");
                builder.UseSetting("ConnectionStrings:LogsConnection", $"Data Source={_folder}/logs.db");
                // Every public method name of ServiceScheduler, inherited ones included, gets a
                // JobSchedules key. Distinct folds overloads into one key, and Cron.Never keeps
                // each job from running.
                foreach (var job in typeof(ServiceScheduler).GetMethods().Select(method => method.Name).Distinct())
                {
                    builder.UseSetting("JobSchedules:" + job, Hangfire.Cron.Never());
                }
                foreach (var (setting, prefix) in new[] { ("VISServiceUrl", "/vis"), ("VisServiceBaseUrl", "/vis-jobs"), ("AutoRegServiceBaseUrl", "/autoreg"), ("AssessmentRepositoryServiceBaseUrl", "/assessment"), ("PayValueServiceBaseUrl", "/payvalue"), ("PaymentNormalizationBaseUrl", "/normalization"), ("RemitaServiceUrl", "/remita") })
                {
                    builder.UseSetting("AppSettings:" + setting, outside + prefix);
                }
            });
            Client = _factory.CreateClient();
            // One scope for the life of the host, from which Db and Scheduler are resolved.
            Scope = _factory.Services.CreateScope();
        }

        public ApplicationDbContext Db => Scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();

        public ServiceScheduler Scheduler => Scope.ServiceProvider.GetRequiredService<ServiceScheduler>();

        /// <summary>
        /// Adds the rows and saves them.
        /// </summary>
        public void Seed(params object[] rows)
        {
            Db.AddRange(rows);
            Db.SaveChanges();
            // Clearing the tracker makes later reads through Db load rows from the database, so
            // assertions see what request handlers wrote in their own request scopes rather than
            // the seeded objects.
            Db.ChangeTracker.Clear();
        }

        /// <summary>
        /// POST /api/{requestName} with the request as JSON; the handler's Response as JSON.
        /// </summary>
        public async Task<JsonElement> Send(string requestName, object request)
        {
            var reply = await Client.PostAsJsonAsync("/api/" + requestName, request);
            // A non-success status throws and fails the test, so handler refusals are expected as
            // success replies carrying succeeded false.
            reply.EnsureSuccessStatusCode();
            return await reply.Content.ReadFromJsonAsync<JsonElement>();
        }

        public void Dispose()
        {
            // The scope goes before the factory whose services it came from. The outside app is
            // stopped last.
            Scope.Dispose();
            _factory.Dispose();
            OutsideServices.StopAsync().GetAwaiter().GetResult();
        }
    }
}

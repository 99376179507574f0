/*
 * Starts the web host: it registers logging, settings, two EF Core contexts, Dapper, HTTP and name
 * services, AutoMapper, MediatR and Hangfire, then creates the databases before serving. Requests
 * reach MediatR through one generic POST route keyed by request class name. Each parameterless
 * ServiceScheduler method becomes a recurring Hangfire job, and those taking one string can be
 * queued by hand. The database step runs before app.Run, so a failure there stops startup.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Application;
using Application.Interfaces;
using Application.Mappings;
using Hangfire;
using Hangfire.Common;
using Hangfire.States;
using Infrastructure.Persistence.Contexts;
using Infrastructure.Persistence.Repositories;
using Infrastructure.Shared.ApiNegotiator;
using Infrastructure.Shared.DapperHelper;
using Infrastructure.Shared.Helpers;
using Infrastructure.Shared.Services.Interfaces;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using WebApi.Services;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseSerilog((context, logger) => logger.ReadFrom.Configuration(context.Configuration));
builder.Services.Configure<AppSettings>(builder.Configuration.GetSection("AppSettings"));
builder.Services.AddDbContext<ApplicationDbContext>(options => options.UseSqlServer(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddDbContext<ValmefenRevenueDbContext>(options => options.UseSqlServer(builder.Configuration.GetConnectionString("RevenueConnection")));
builder.Services.AddScoped<IDapper, DapperServices>();
builder.Services.AddScoped<IGenericHttpClientHandlerService, GenericHttpClientHandlerService>();
builder.Services.AddScoped<ICoreUtils, NameUtils>();
builder.Services.AddHttpContextAccessor();
builder.Services.AddAutoMapper(config => config.AddProfile<GeneralProfile>());
builder.Services.AddMediatR(config => config.RegisterServicesFromAssemblyContaining<GeneralProfile>());
builder.Services.AddScoped<IEntityManager, EntityManagerAsync>();
builder.Services.AddScoped<ServiceScheduler>();
// With in-memory storage, job definitions and queued jobs are lost when the process stops; the
// loop below registers the recurring ones again on each start.
builder.Services.AddHangfire(config => config.UseInMemoryStorage());
builder.Services.AddHangfireServer();

var app = builder.Build();
// The contexts are scoped services, so a scope is opened to resolve them just for the setup and
// disposed afterwards.
using (var scope = app.Services.CreateScope())
{
    DatabaseSetup.EnsureCreated(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>(), scope.ServiceProvider.GetRequiredService<ValmefenRevenueDbContext>(), app.Configuration);
}

// Every request class of the Application assembly, sent by its name through MediatR.
var requestTypes = typeof(GeneralProfile).Assembly.GetTypes().Where(type => typeof(IBaseRequest).IsAssignableFrom(type) && !type.IsInterface).ToDictionary(type => type.Name);
// Web defaults give camelCase names and case-insensitive reading, and enums are written by name,
// for example Status.Success as "Success" rather than 1.
var jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
app.MapPost("/api/{requestName}", async (string requestName, HttpRequest httpRequest, IMediator mediator) =>
{
    // Lookup uses the short class name with ordinal, case-sensitive matching. Two request classes
    // with the same name in different namespaces would make the ToDictionary above throw at
    // startup.
    if (!requestTypes.TryGetValue(requestName, out var requestType))
        return Results.NotFound();
    var request = await JsonSerializer.DeserializeAsync(httpRequest.Body, requestType, jsonOptions);
    // Send(object) dispatches on the request's runtime type, and the handler's response is written
    // back with the same options.
    return Results.Json(await mediator.Send(request), jsonOptions);
});

// Every public job of ServiceScheduler without parameters recurs; the two that take a
// transaction reference are enqueued on demand by POST /jobs/{jobName}/{transactionRefNo}.
app.UseHangfireDashboard("/hangfire");
var recurringJobs = app.Services.GetRequiredService<IRecurringJobManager>();
// Only methods declared on ServiceScheduler itself, not inherited ones such as ToString, are
// picked. Each job id is the method name, so on restart AddOrUpdate replaces the earlier
// definition instead of adding a second one.
foreach (var job in typeof(ServiceScheduler).GetMethods().Where(method => method.DeclaringType == typeof(ServiceScheduler) && method.GetParameters().Length == 0))
{
    // The cron expression comes from JobSchedules:<method name>; a method with no such entry runs
    // hourly.
    recurringJobs.AddOrUpdate(job.Name, new Job(typeof(ServiceScheduler), job), app.Configuration[$"JobSchedules:{job.Name}"] ?? Cron.Hourly());
}

app.MapPost("/jobs/{jobName}/{transactionRefNo}", (string jobName, string transactionRefNo, IBackgroundJobClient jobs) =>
{
    // Needs an exact name match and exactly one string parameter. An unknown name, or a
    // parameterless job, gives 404.
    var job = typeof(ServiceScheduler).GetMethods().FirstOrDefault(method => method.DeclaringType == typeof(ServiceScheduler) && method.Name == jobName && method.GetParameters().Select(parameter => parameter.ParameterType).SequenceEqual(new[] { typeof(string) }));
    // The EnqueuedState queues the job at once, and the 200 body carries the new Hangfire job id.
    return job == null ? Results.NotFound() : Results.Ok(jobs.Create(new Job(typeof(ServiceScheduler), job, transactionRefNo), new EnqueuedState()));
});

app.Run();

public partial class Program
{
}

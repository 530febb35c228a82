using System.Net;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelteRia.Data.Context;

namespace PelteRia.Tests;

/// <summary>
/// Starts the stand-in hosts in this process and the client API through its own Program.cs, with the
/// stand-in settings pointed at them and at a new stand-in database.
/// </summary>
public class ApiFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("pelteria-tests-").FullName;
    public WebApplication Hosts { get; private set; } = null!;
    public string HostsUrl => Hosts.Urls.First() + "/";

    public async Task InitializeAsync()
    {
        Hosts = StandInHosts.Hosts.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await Hosts.StartAsync();
        _ = Server;
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Production");
        builder.ConfigureAppConfiguration((context, config) => config
            .AddJsonFile(Path.Combine(context.HostingEnvironment.ContentRootPath, "appsettings.StandIn.json"))
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["SiteSettings:ConnectionString"] = $"Data Source={Folder}/standin.db",
                ["SiteSettings:SmsApiSetting:Url"] = HostsUrl,
            }));
        builder.ConfigureServices(services => services.AddSingleton<IStartupFilter, RemoteAddressFilter>());
    }

    /// <summary>A client whose requests come from the given address (the API limits requests per address).</summary>
    public HttpClient Client(string address = "10.0.0.1", string? token = null)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Add(RemoteAddressFilter.Header, address);
        if (token != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public T Db<T>(Func<TalroVanContext, T> query)
    {
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<TalroVanContext>());
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        await Hosts.DisposeAsync();
        await base.DisposeAsync();
        Directory.Delete(Folder, true);
    }

    private class RemoteAddressFilter : IStartupFilter
    {
        public const string Header = "X-Test-Remote-Address";

        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                if (IPAddress.TryParse(context.Request.Headers[Header], out var address))
                    context.Connection.RemoteIpAddress = address;
                return nextMiddleware(context);
            });
            next(app);
        };
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}

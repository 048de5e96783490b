// Stand-in for the cloud-desktop service's server: builds the web app over one in-memory StubState.
using Microsoft.Extensions.Logging;

namespace ApiServer;

public static partial class StubServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Warning);
        builder.Services.AddSingleton<StubState>();
        var app = builder.Build();
        var state = app.Services.GetRequiredService<StubState>();

        MapUser(app, state);
        MapWallet(app, state);
        MapMachine(app, state);
        MapSecurity(app, state);
        MapSetting(app, state);
        MapLogs(app, state);
        MapNotification(app, state);
        MapAttendance(app, state);
        MapBusiness(app, state);
        MapMonitor(app, state);
        MapDomain(app, state);
        MapBanner(app, state);
        return app;
    }

    static partial void MapWallet(WebApplication app, StubState state);
    static partial void MapMachine(WebApplication app, StubState state);
    static partial void MapSecurity(WebApplication app, StubState state);
    static partial void MapSetting(WebApplication app, StubState state);
    static partial void MapLogs(WebApplication app, StubState state);
    static partial void MapNotification(WebApplication app, StubState state);
    static partial void MapAttendance(WebApplication app, StubState state);
    static partial void MapBusiness(WebApplication app, StubState state);
    static partial void MapMonitor(WebApplication app, StubState state);
    static partial void MapDomain(WebApplication app, StubState state);
    static partial void MapBanner(WebApplication app, StubState state);
}

// Part of the stand-in hosts (see README): builds the app with every stand-in host mapped.
namespace StandInHosts;

public static class Hosts
{
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        Sms.Map(app);
        Payments.Map(app);
        Arvan.Map(app);
        Recaptcha.Map(app);
        DownloadHost.Map(app);
        return app;
    }
}

/*
 * Sends SMS through an HTTP API whose key, template and sender come from site settings. The async
 * methods use the factory's named "smsservice" client and rely on its configured base address. The
 * synchronous method builds its own client from the configured Url and blocks until the request
 * completes. Every request is a GET with its parameters in the query string, and no response is
 * inspected.
 */
using Microsoft.Extensions.Options;
using PelteRia.Services.Interfaces;
using PelteRia.ViewModels;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelteRia.Services.Implementaions;

public class SmsService : ISmsService
{
    private readonly IOptionsSnapshot<SiteSettings> _setting;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly HttpClient _httpClient;

    public SmsService(IOptionsSnapshot<SiteSettings> setting, IHttpClientFactory httpClientFactory)
    {
        _setting = setting;
        _httpClientFactory = httpClientFactory;
        _httpClient = httpClientFactory.CreateClient("smsservice");
    }

    public async Task SendVerificationCodeAsync(string number, int token)
    {
        // Numbers matching the configured test account receive no SMS. When TestAccount is null,
        // the check is false and sending goes ahead.
        if (_setting.Value.TestAccount?.Is(number) == true)
        {
            return;
        }
        var apiSetting = _setting.Value.SmsApiSetting;
        await _httpClient.GetAsync($"v1/{apiSetting.ApiKey}/verify/lookup.json?receptor={number}&token={token}&template={apiSetting.LoginTemplate}");
    }

    public void SendVerificationCode(string number, int token)
    {
        var apiSetting = _setting.Value.SmsApiSetting;
        using (HttpClient client = new HttpClient())
        {
            client.BaseAddress = new System.Uri(apiSetting.Url);
            var response =
                client.GetAsync($"v1/{apiSetting.ApiKey}/verify/lookup.json?receptor={number}&token={token}&template={apiSetting.LoginTemplate}");
            // Blocks until the request finishes, so the client is not disposed while the call is
            // still in flight.
            response.Wait();
        }
    }

    public async Task SendMessageAsync(string number, string message)
    {
        var apiSetting = _setting.Value.SmsApiSetting;

        // Only the message text is escaped, and a null message is sent as empty.
        await _httpClient.GetAsync($"v1/{apiSetting.ApiKey}/sms/send.json?receptor={number}&sender={apiSetting.Sender}&message={System.Uri.EscapeDataString(message ?? string.Empty)}");
    }
}

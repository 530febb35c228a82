/*
 * Settings for one payment gateway: URLs, an API key and an enable flag. SiteSettings holds a list
 * of these, each tagged by its PaymentGateway value in IPG.
 */
using PelteRia.Entities.Enums;

namespace PelteRia.ViewModels;

public class PaymentApiSetting
{
    public string Url { get; set; }
    public string ApiKey { get; set; }
    public string RedirectUrl { get; set; }
    public string DeveloperRedirectUrl { get; set; }
    public bool Enable { get; set; }
    public PaymentGateway IPG { get; set; }
}

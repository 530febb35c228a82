/*
 * A single string Id returned for a channel.
 */
namespace PelteRia.ViewModels.Vod;

public class ChannelApiResult
{
    public string Id { get; set; }
}

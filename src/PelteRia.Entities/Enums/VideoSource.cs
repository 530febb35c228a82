/*
 * Possible sources of a video, stored as ints from 0 in declaration order.
 */
namespace PelteRia.Entities.Enums;

public enum VideoSource
{
    Arvan,
    DownloadHost
}

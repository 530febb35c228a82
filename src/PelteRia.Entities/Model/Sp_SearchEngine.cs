/*
 * Search results split into three strings: cartoons, videos and tags.
 */
namespace PelteRia.Entities.Model;

public class Sp_SearchEngine
{
    public string Cartoon { get; set; } = null!;

    public string Video { get; set; } = null!;

    public string Tag { get; set; } = null!;
}

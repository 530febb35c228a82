/*
 * Paging inputs, page number and page size, for a tag query.
 */
namespace PelteRia.ViewModels.Tag;

public class TagQueryViewModel
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}

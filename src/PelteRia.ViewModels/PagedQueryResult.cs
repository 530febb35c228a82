/*
 * One page of Items together with a TotalItems count, used for paging.
 */
namespace PelteRia.ViewModels;

public class PagedQueryResult<T>
{
    public int TotalItems { get; set; }
    public IEnumerable<T> Items { get; set; }
}

/*
 * Paging inputs, page number and page size, for a subject query.
 */
namespace PelteRia.ViewModels.Subject;

public class SubjectQueryViewModel
{
    public int Page { get; set; }
    public int PageSize { get; set; }
}

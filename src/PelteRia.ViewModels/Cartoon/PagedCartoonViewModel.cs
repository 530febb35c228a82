using PelteRia.ViewModels.Language;

namespace PelteRia.ViewModels.Cartoon;

public class PagedCartoonViewModel
{
    public int CartoonQty { get; set; }
    public int PageSize { get; set; }
    public List<CartoonRelatedViewModel> Cartoons { get; set; }
    public List<AgeDto> Ages { get; set; }
    public List<SubjectDto> Subjects { get; set; }
    public List<LanguageViewModel> Languages { get; set; }
}

public class AgeDto
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public class SubjectDto
{
    public string Id { get; set; }
    public string Name { get; set; }
}

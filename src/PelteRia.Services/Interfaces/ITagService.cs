using PelteRia.ViewModels;
using PelteRia.ViewModels.Tag;

namespace PelteRia.Services.Interfaces;

public interface ITagService
{
    List<TagViewModel> GetList();

    List<TagViewModel> GetTagByUsed(string name);

    List<int> AddRange(List<string> names);

    PagedQueryResult<TagViewModel> GetPagedTag(TagQueryViewModel viewModel);

    void Add(TagViewModel viewModel);

    void Edit(TagViewModel viewModel);

    TagViewModel GetByName(string name, int? id = null);

    TagViewModel GetById(int id);

    List<ViewModels.Video.Tags> GetByCartoonId(int cartoonId);

    string GenerateUniqueId();
}

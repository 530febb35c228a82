using PelteRia.ViewModels;
using PelteRia.ViewModels.Subject;

namespace PelteRia.Services.Interfaces;

public interface ISubjectService
{
    SubjectViewModel GetByName(string name, string title, int? id = null);

    PagedQueryResult<SubjectViewModel> GetPagedSubject(SubjectQueryViewModel viewModel);

    void Add(SubjectViewModel viewModel);

    void Delete(int id);

    SubjectViewModel GetById(int id);

    void Edit(SubjectViewModel viewModel);

    void SetStatus(int id);

    List<SubjectViewModel> GetList(bool isActive = false);

    List<SubjectListViewModel> Get();

    List<Api_SubjectViewModel> GetSubjectByActiveVideo();

    List<ViewModels.Video.Subjects> GetByCartoonId(int cartoonId);
}

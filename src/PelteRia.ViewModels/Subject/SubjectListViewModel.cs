/*
 * Id and name pair used when listing subjects.
 */
namespace PelteRia.ViewModels.Subject;

public class SubjectListViewModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}

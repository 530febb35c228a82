using PelteRia.Entities.Enums;

namespace PelteRia.ViewModels.User;

public class EditUserViewModel
{
    public int UserId { get; set; }
    public string Name { get; set; }
    public DateTime BirthDate { get; set; }
    public Gender Gender { get; set; }
}

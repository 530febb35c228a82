/*
 * Id and name pair identifying an operator.
 */
namespace PelteRia.ViewModels.User;

public class GetOperatorViewModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}

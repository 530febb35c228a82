namespace PelteRia.ViewModels.Cartoon;

public class CartoonBookmarkViewModel : CartoonRelatedViewModel
{
}

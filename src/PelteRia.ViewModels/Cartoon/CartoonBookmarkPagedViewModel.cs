namespace PelteRia.ViewModels.Cartoon;

public class CartoonBookmarkPagedViewModel
{
    public int CartoonQty { get; set; }
    public int PageSize { get; set; }
    public List<CartoonBookmarkViewModel> CartoonBookmarks { get; set; }
}

namespace PelteRia.ViewModels.Season;

public class SeasonViewModel
{
}

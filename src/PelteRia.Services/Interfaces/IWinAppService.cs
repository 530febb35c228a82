namespace PelteRia.Services.Interfaces;

public interface IWinAppService
{
}

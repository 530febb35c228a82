namespace PelteRia.Services.Interfaces;

public interface ISmsService
{
    Task SendVerificationCodeAsync(string number, int token);

    void SendVerificationCode(string number, int token);

    Task SendMessageAsync(string number, string message);
}

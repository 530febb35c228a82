/*
 * Response wrappers that pair a Data payload with a message. In the one-argument form the message
 * is a string set after construction. In the two-argument form the message's type is chosen by the
 * caller and set in the constructor.
 */
namespace PelteRia.ViewModels;

public class ApiResult<T>
{
    public ApiResult(T data)
    {
        Data = data;
    }

    public string message { get; set; }
    public T Data { get; set; }
}

public class ApiResult<T, TMessage>
{
    public ApiResult(T data, TMessage message)
    {
        Data = data;
        // The property is lower-case, so `this.` is needed to tell it apart from the constructor
        // parameter of the same name.
        this.message = message;
    }

    public TMessage message { get; set; }
    public T Data { get; set; }
}

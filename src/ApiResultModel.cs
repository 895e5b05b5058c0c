/*
 * Carries a call's Data and Message. Success starts true, and ToFailResult flips it on this same
 * instance.
 */
namespace RALVAVEX.ExternalApi;

/// <summary>接口返回结果</summary>
public class ApiResultModel<T>
{
    public bool Success { get; set; } = true;

    public string? Message { get; set; }

    public T? Data { get; set; }

    public ApiResultModel<T> ToFailResult(string message)
    {
        Success = false;
        Message = message;
        return this;
    }
}

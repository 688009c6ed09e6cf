/*
 * Wraps an API outcome: either data with an optional message or an error text. IsOk requires
 * non-null Data and an empty Error.
 */
namespace LorneVex.Core.Mobile.Models
{
    public class ApiResult<TData>
    {
        public TData Data { get; private set; }

        public string Error { get; private set; }

        public string Message { get; private set; }

        public bool IsOk => Data != null && string.IsNullOrEmpty(Error);

        public ApiResult(TData data, string message = "")
        {
            Data = data;
            Message = message;
        }

        public ApiResult(string error)
        {
            Error = error;
        }
    }
}

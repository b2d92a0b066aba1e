// Stand-in for the maker's shared library: success or failure with a message, optionally a value.
namespace Core.Shared.Interfaces.Generics
{
    public class Result
    {
        protected Result(bool succeeded, string message)
        {
            Succeeded = succeeded;
            Message = message ?? string.Empty;
        }

        public bool Succeeded { get; }

        public string Message { get; }

        public static Result OK() => new Result(true, null);

        public static Result<T> OK<T>(T value) => new Result<T>(true, null, value);

        public static Result Failed(string message) => new Result(false, message);

        public static Result<T> Failed<T>(string message) => new Result<T>(false, message, default);
    }

    public sealed class Result<T>
    {
        internal Result(bool succeeded, string message, T value)
        {
            Succeeded = succeeded;
            Message = message ?? string.Empty;
            Value = value;
        }

        public bool Succeeded { get; }

        public string Message { get; }

        public T Value { get; }

        /// <summary>
        /// A plain failure converts to a failure of any value type.
        /// </summary>
        public static implicit operator Result<T>(Result result) => new Result<T>(result.Succeeded, result.Message, default);
    }
}

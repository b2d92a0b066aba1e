// Stand-in for the maker's shared library: reading a private field.
using System.Reflection;

namespace Core.Shared.Utilities
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// The value of the private instance field declared by T.
        /// </summary>
        public static TValue GetPrivateFieldValue<T, TValue>(this T item, string fieldName)
            => (TValue)typeof(T).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
    }
}

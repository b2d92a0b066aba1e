// Stand-in for the maker's shared library: general helpers that callers use without a using.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class CoreExtensions
{
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

    public static string FormatInvariant(this string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);

    public static string ToDelimitedString<T>(this IEnumerable<T> items, string delimiter) => string.Join(delimiter, items);

    public static bool ContentIsSameAs<T>(this T[] first, T[] second) => first.AsSpan().SequenceEqual(second);

    public static DateTime ToStartOfDay(this DateTime dateTime) => dateTime.Date;

    public static DateTime ToEndOfDay(this DateTime dateTime) => dateTime.Date.AddDays(1).AddTicks(-1);
}

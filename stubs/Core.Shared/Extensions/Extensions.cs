// Stand-in for the maker's shared library: helpers for enums, assemblies, text, time spans and queries.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Core.Shared.Translations;

namespace Core.Shared.Utilities.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value's [Description], else its name.
        /// </summary>
        public static string GetDescription(this Enum value)
            => value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();

        /// <summary>
        /// The translation of the value's [Description] key.
        /// </summary>
        public static string ToLocalizedString(this Enum value) => Strings.Lookup(value.GetDescription());
    }

    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's version with the given number of components, e.g. 1.2.3.
        /// </summary>
        public static string ToVersionString(this Assembly assembly, int fieldCount)
            => (assembly.GetName().Version ?? new Version(0, 0, 0, 0)).ToString(fieldCount);
    }
}

namespace Core.Shared.Utilities
{
    public static class UtilityExtensions
    {
        /// <summary>
        /// A span as "1d 02:03:04.005" with the needless leading parts left out, e.g. "2.500 s".
        /// </summary>
        public static string Format(this TimeSpan timeSpan)
        {
            var sign = timeSpan < TimeSpan.Zero ? "-" : string.Empty;
            var span = timeSpan.Duration();
            if (span.TotalMinutes < 1)
                return sign + span.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " s";
            if (span.TotalDays < 1)
                return sign + span.ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);

            return sign + span.ToString(@"d\d\ hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A span as a clock time, e.g. 00:00:02.500.
        /// </summary>
        public static string FormatAsTimeStamp(this TimeSpan timeSpan)
            => (timeSpan < TimeSpan.Zero ? "-" : string.Empty) + timeSpan.Duration().ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);

        /// <summary>
        /// Keeps letters, digits, '-', '_' and '.', so the text can serve as a file name.
        /// </summary>
        public static string RemoveSpecialCharacters(this string text)
        {
            var builder = new StringBuilder();
            foreach (var character in text)
            {
                if (char.IsLetterOrDigit(character) || character == '-' || character == '_' || character == '.')
                    builder.Append(character);
            }

            return builder.ToString();
        }

        /// <summary>
        /// An ordered parallel query over the items.
        /// </summary>
        public static ParallelQuery<T> InParallel<T>(this IEnumerable<T> items, int maxDegreeOfParallelism)
            => items.AsParallel().AsOrdered().WithDegreeOfParallelism(Math.Max(1, maxDegreeOfParallelism));
    }
}

namespace Core.Shared.Utilities.Formatters
{
    [Flags]
    public enum DateTimeFormatOptions
    {
        None = 0,
        LongDate = 2,
        LongTime = 8,
        Milliseconds = 16,
        Prefix = 32,
        Detailed = LongDate | LongTime | Milliseconds
    }

    public static class DateTimeFormatter
    {
        /// <summary>
        /// Date and time in the invariant culture, e.g. "2026-12-01 10:00:00.123"; with Prefix the
        /// text starts with prefix, "at " when none is given.
        /// </summary>
        public static string Format(DateTime dateTime, string prefix = null, DateTimeFormatOptions options = DateTimeFormatOptions.Detailed)
        {
            var parts = new List<string>();
            if (options.HasFlag(DateTimeFormatOptions.LongDate))
                parts.Add(dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

            if (options.HasFlag(DateTimeFormatOptions.LongTime))
                parts.Add(dateTime.ToString(options.HasFlag(DateTimeFormatOptions.Milliseconds) ? "HH:mm:ss.fff" : "HH:mm:ss", CultureInfo.InvariantCulture));

            var text = string.Join(" ", parts);
            return options.HasFlag(DateTimeFormatOptions.Prefix) ? (string.IsNullOrEmpty(prefix) ? "at " : prefix) + text : text;
        }
    }
}

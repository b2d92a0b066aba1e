// Stand-in for the maker's shared library: filter expressions over log entries, sorting and list helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Shared.Interfaces.Log;

namespace Core.Shared.Utilities.Log
{
    /// <summary>
    /// A parsed expression; the parameterless (empty) one matches every item.
    /// </summary>
    public class Expression<T> : Empty
    {
        private readonly Func<T, bool> predicate = _ => true;

        public Expression()
        {
        }

        public Expression(string rawExpression, Func<T, bool> predicate)
        {
            RawExpression = rawExpression;
            this.predicate = predicate;
        }

        public string RawExpression { get; }

        public bool Evaluate(T item) => predicate(item);
    }

    public static class LogModelUtils
    {
        /// <summary>
        /// Terms [S] severity, [P] process id, [T] thread id (equality), [O] originator, [C] category,
        /// [Cl] class name, [A] audience, [M] message, [F] file name, or bare text found in message,
        /// originator or class name (case-insensitive containment); a value in double quotes is taken
        /// literally ("" for a quote). '!' binds before '&amp;', '&amp;' before '|'; parentheses group.
        /// </summary>
        public static Expression<ILogModel> CreateExpression(string expression)
            => new Expression<ILogModel>(expression, new Parser(expression ?? string.Empty).Parse());

        /// <summary>
        /// Sorted by the ILogModel property of that name (texts case-insensitively); equal keys keep
        /// their order, as does an unknown key.
        /// </summary>
        public static IList<ILogModel> Sort(this IEnumerable<ILogModel> logModels, string sortingKey, bool descending)
        {
            Func<ILogModel, object> key = sortingKey switch
            {
                nameof(ILogModel.TimeStamp) => x => x.TimeStamp,
                nameof(ILogModel.FileName) => x => x.FileName,
                nameof(ILogModel.Originator) => x => x.Originator,
                nameof(ILogModel.Category) => x => x.Category,
                nameof(ILogModel.ClassName) => x => x.ClassName,
                nameof(ILogModel.Audience) => x => x.Audience,
                nameof(ILogModel.Severity) => x => x.Severity,
                nameof(ILogModel.ProcessId) => x => x.ProcessId,
                nameof(ILogModel.ThreadId) => x => x.ThreadId,
                nameof(ILogModel.Message) => x => x.Message,
                _ => null
            };
            if (key == null)
                return logModels.ToList();

            var comparer = Comparer<object>.Create((a, b) => a is string text ? string.Compare(text, (string)b, StringComparison.OrdinalIgnoreCase) : System.Collections.Comparer.Default.Compare(a, b));
            return (descending ? logModels.OrderByDescending(key, comparer) : logModels.OrderBy(key, comparer)).ToList();
        }

        /// <summary>
        /// Adds the items; each takes its position in the list as its Index, the row index the views read.
        /// </summary>
        public static void AddLogModels(this List<ILogModel> logModels, IEnumerable<ILogModel> items)
        {
            foreach (var item in items)
            {
                item.Index = logModels.Count;
                logModels.Add(item);
            }
        }

        private sealed class Parser
        {
            private readonly string text;
            private int position;

            public Parser(string text)
            {
                this.text = text;
            }

            public Func<ILogModel, bool> Parse() => Or();

            private Func<ILogModel, bool> Or()
            {
                var left = And();
                while (Skip('|'))
                {
                    var first = left;
                    var second = And();
                    left = x => first(x) || second(x);
                }

                return left;
            }

            private Func<ILogModel, bool> And()
            {
                var left = Not();
                while (Skip('&'))
                {
                    var first = left;
                    var second = Not();
                    left = x => first(x) && second(x);
                }

                return left;
            }

            private Func<ILogModel, bool> Not()
            {
                if (Skip('!'))
                {
                    var operand = Not();
                    return x => !operand(x);
                }

                if (Skip('('))
                {
                    var group = Or();
                    Skip(')');
                    return group;
                }

                return Term();
            }

            /// <summary>
            /// Up to the next '&amp;', '|' or unmatched ')' outside quotes.
            /// </summary>
            private Func<ILogModel, bool> Term()
            {
                var start = position;
                var depth = 0;
                var quoted = false;
                for (; position < text.Length; position++)
                {
                    var c = text[position];
                    if (c == '"')
                        quoted = !quoted;
                    else if (quoted)
                        continue;
                    else if (c == '(')
                        depth++;
                    else if (c == ')' && depth > 0)
                        depth--;
                    else if (c == '&' || c == '|' || c == ')')
                        break;
                }

                var term = text.Substring(start, position - start).Trim();
                var tag = term.StartsWith('[') && term.IndexOf(']') > 0 ? term.Substring(1, term.IndexOf(']') - 1).ToUpperInvariant() : null;
                var value = tag == null ? term : term.Substring(tag.Length + 2).Trim();
                if (value.Length >= 2 && value.StartsWith('"') && value.EndsWith('"'))
                    value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");

                switch (tag)
                {
                    case "S":
                        return Enum.TryParse<Severity>(value, true, out var severity) ? x => x.Severity == severity : _ => false;
                    case "P":
                        return int.TryParse(value, out var processId) ? x => x.ProcessId == processId : _ => false;
                    case "T":
                        return int.TryParse(value, out var threadId) ? x => x.ThreadId == threadId : _ => false;
                    case "O":
                        return x => Contains(x.Originator, value);
                    case "C":
                        return x => Contains(x.Category, value);
                    case "CL":
                        return x => Contains(x.ClassName, value);
                    case "A":
                        return x => Contains(x.Audience, value);
                    case "M":
                        return x => Contains(x.Message, value);
                    case "F":
                        return x => Contains(x.FileName, value);
                    default:
                        value = tag == null ? value : term;
                        return x => Contains(x.Message, value) || Contains(x.Originator, value) || Contains(x.ClassName, value);
                }
            }

            private bool Skip(char c)
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                    position++;
                if (position >= text.Length || text[position] != c)
                    return false;

                position++;
                return true;
            }

            private static bool Contains(string text, string value) => text != null && text.Contains(value, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Core.Shared.Utilities
{
    using Core.Shared.Interfaces.Log;

    public static class LogModelExtensions
    {
        public static bool IsNullOrEmpty(this ILogModel logModel) => logModel == null || logModel.IsEmpty;
    }
}

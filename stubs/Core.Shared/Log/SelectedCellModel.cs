// Stand-in for the maker's shared library: the grid cell the user picked, as a filter term.
using System;
using System.Globalization;
using System.Linq;
using Core.Shared.Translations;

namespace Core.Shared.Presentation.Models
{
    public class SelectedCellModel : Empty
    {
        /// <summary>
        /// The column's localized header, e.g. Strings.string_Originator.
        /// </summary>
        public string Header { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The expression term for the column and value, e.g. "[O]Service"; a value with operators,
        /// quotes or outer blanks is quoted. Columns without a term give bare text.
        /// </summary>
        public string ToExpression()
        {
            var tags = new (string Header, string Tag)[]
            {
                (Strings.string_Severity, "[S]"), (Strings.string_ProcessId, "[P]"), (Strings.string_Process, "[P]"),
                (Strings.string_ThreadId, "[T]"), (Strings.string_Thread, "[T]"), (Strings.string_Originator, "[O]"),
                (Strings.string_Category, "[C]"), (Strings.string_ClassName, "[Cl]"), (Strings.string_Audience, "[A]"),
                (Strings.string_Message, "[M]"), (Strings.string_FileName, "[F]")
            };
            var text = Convert.ToString(Value, CultureInfo.InvariantCulture) ?? string.Empty;
            if (text.IndexOfAny(new[] { '&', '|', '(', ')', '!', '"' }) >= 0 || text.Trim() != text)
                text = "\"" + text.Replace("\"", "\"\"") + "\"";

            return tags.FirstOrDefault(x => x.Header == Header).Tag + text;
        }
    }
}

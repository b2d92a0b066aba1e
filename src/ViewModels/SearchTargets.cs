/*
 * Lists the fields a search can target, with Unknown as the zero default. Every other member
 * carries a Description holding a "string_SearchTarget_" key rather than display text. These keys
 * come under the translations namespace this file imports. LogViewerConfigurationModel uses
 * Originator as its default target.
 */
using Core.Shared.Translations;
using System.ComponentModel;

namespace Core.Tools.LogViewer.ViewModels
{
    public enum SearchTargets
    {
        Unknown = 0,
        /// <summary>
        /// Changing or reordering members shifts the implicit numeric values that follow, which
        /// matters if those values are stored.
        /// </summary>
        [Description("string_SearchTarget_Text")]
        Text,
        [Description("string_SearchTarget_Warning")]
        Warning,
        [Description("string_SearchTarget_Error")]
        Error,
        [Description("string_SearchTarget_Fatal")]
        Fatal,
        [Description("string_SearchTarget_Flagged")]
        Flagged,
        [Description("string_SearchTarget_Originator")]
        Originator,
        [Description("string_SearchTarget_Process")]
        Process,
        [Description("string_SearchTarget_Thread")]
        Thread,
        [Description("string_SearchTarget_Audience")]
        Audience,
        [Description("string_SearchTarget_Severity")]
        Severity,
        /// <summary>
        /// The key here ends in ClassName while the member is Class, so renaming one does not
        /// rename the other.
        /// </summary>
        [Description("string_SearchTarget_ClassName")]
        Class,
        [Description("string_SearchTarget_Message")]
        Message,
        [Description("string_SearchTarget_Category")]
        Category,
        [Description("string_SearchTarget_Delta")]
        Delta
    }

}

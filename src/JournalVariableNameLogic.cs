using System.Globalization;
using System.Text.RegularExpressions;

namespace Melmedex.Study.Tasks.Logic.Queries
{

    /// <summary>
    /// Logic for building journal variable display names.
    /// </summary>
    public static class JournalVariableNameLogic
    {
        /// <summary>
        /// Build the Journal variable string for a component.
        /// </summary>
        /// <param name="inputName">Input name.</param>
        public static string BuildJournalResultVariableNameForTaskComponent(string inputName)
        {
            // Trimming first means leading spaces cannot become the lowercased first character. An
            // empty or all-space name throws on the indexer below.
            return BuildJournalResultVariableName(inputName.Trim(), "Component");
        }

        /// <summary>
        /// Build the Journal variable string for a group.
        /// </summary>
        /// <param name="inputName">Input name.</param>
        public static string BuildJournalResultVariableNameForTaskGroup(string inputName)
        {
            return BuildJournalResultVariableName(inputName.Trim(), "Group");
        }

        private static string BuildJournalResultVariableName(string trimmedInputName, string suffix)
        {
            // Only the first character is lowercased, and only plain spaces are removed from the
            // rest. Example: "Pump Housing" becomes "pumpHousingComponent".
            return string.Format("{0}{1}{2}", trimmedInputName[0].ToString(CultureInfo.InvariantCulture).ToLowerInvariant(),
                                 Regex.Replace(trimmedInputName, " ", "").Substring(1),
                                 suffix);
        }
    }
}

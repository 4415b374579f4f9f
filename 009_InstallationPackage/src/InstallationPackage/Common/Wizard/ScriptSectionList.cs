/*
 * Holds the parsed sections of one script file in the order AddSection receives them, with the
 * file's path kept alongside.
 */
using System.Collections.Generic;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// The sections of one script file, in file order.
    /// </summary>
    public class ScriptSectionList
    {
        private readonly string _scriptPath;
        private readonly List<ScriptSection> _sections = new List<ScriptSection>();

        public ScriptSectionList(string scriptPath)
        {
            _scriptPath = scriptPath;
        }

        public string ScriptPath { get { return _scriptPath; } }

        public int Count { get { return _sections.Count; } }

        public ScriptSection this[int index] { get { return _sections[index]; } }

        /// <summary>
        /// Appends with no check, so null or repeated sections are kept; the indexer throws
        /// ArgumentOutOfRangeException outside 0 to Count - 1.
        /// </summary>
        public void AddSection(ScriptSection section)
        {
            _sections.Add(section);
        }
    }
}

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// One batch of a script, as sent to the database in a single command.
    /// </summary>
    public class ScriptSection
    {
        private readonly string _action;
        private readonly string _text;
        private readonly int _line;

        public ScriptSection(string action, string text, int line)
        {
            _action = action;
            _text = text;
            _line = line;
        }

        /// <summary>
        /// The text of the comment line that opens the section, or null; shown as the status.
        /// </summary>
        public string Action { get { return _action; } }

        public string Text { get { return _text; } }

        /// <summary>
        /// The number of file lines before the section, so section line n is file line n + Line.
        /// </summary>
        public int Line { get { return _line; } }
    }
}

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// Replaces each search token with the value at the same position; a null value removes the
    /// token.
    /// </summary>
    public class DefaultScriptPreprocessor : IScriptPreprocessor
    {
        private readonly string[] _searches;
        private readonly string[] _replacements;

        public DefaultScriptPreprocessor(string[] searches, string[] replacements)
        {
            _searches = searches;
            _replacements = replacements;
        }

        public string Preprocess(string text)
        {
            for (int i = 0; i < _searches.Length; i++)
            {
                text = text.Replace(_searches[i], _replacements[i] ?? string.Empty);
            }
            return text;
        }
    }
}

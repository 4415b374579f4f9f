using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// Splits a script file into sections at lines holding only GO (any case). The preprocessor
    /// is applied to the whole text first. Sections with no text besides white space are skipped.
    /// </summary>
    public class ScriptReader : IDisposable
    {
        private static readonly Regex _separator = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase);

        private string[] _lines;
        private int _position;

        /// <summary>
        /// A new reader; each caller disposes its own.
        /// </summary>
        public static ScriptReader Default { get { return new ScriptReader(); } }

        public void LoadFile(string path, IScriptPreprocessor preprocessor)
        {
            string text = File.ReadAllText(path);
            if (preprocessor != null)
            {
                text = preprocessor.Preprocess(text);
            }
            _lines = text.Split('\n');
            _position = 0;
        }

        /// <summary>
        /// Returns the next section, or null at the end of the file.
        /// </summary>
        public ScriptSection GetNextSection()
        {
            while (_lines != null && _position < _lines.Length)
            {
                int first = _position;
                StringBuilder text = new StringBuilder();
                string action = null;
                bool empty = true;
                for (; _position < _lines.Length; _position++)
                {
                    string line = _lines[_position].TrimEnd('\r');
                    if (_separator.IsMatch(line))
                    {
                        break;
                    }
                    if (empty && line.Trim().Length > 0)
                    {
                        empty = false;
                        string trimmed = line.Trim();
                        if (trimmed.StartsWith("--"))
                        {
                            action = trimmed.TrimStart('-').Trim();
                        }
                    }
                    if (_position > first)
                    {
                        text.Append("\r\n");
                    }
                    text.Append(line);
                }
                _position++;
                if (!empty)
                {
                    return new ScriptSection(string.IsNullOrEmpty(action) ? null : action, text.ToString(), first);
                }
            }
            return null;
        }

        public void Dispose()
        {
            _lines = null;
        }
    }
}

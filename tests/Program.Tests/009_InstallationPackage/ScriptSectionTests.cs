using System;
using System.IO;
using InstallationPackage.Common.Wizard;
using Xunit;

namespace Program.Tests.InstallationPackageTests
{
    /// <summary>
    /// Rules of the database scripts the installer runs (splitting and tokens are tested with
    /// InstallPage.GetScriptText in InstallationPackageTests): the section offsets the error
    /// report uses, and the version read from a script header.
    /// </summary>
    public class ScriptSectionTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ip009-scripts-" + Guid.NewGuid().ToString("N"));

        public ScriptSectionTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string WriteScript(string text)
        {
            string path = Path.Combine(_folder, "script.sql");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ScriptReader_SectionLineLocatesTheErrorLineInTheFile()
        {
            string path = WriteScript(
                "-- Creating tables\n" +
                "CREATE TABLE T (ID INT)\n" +
                "GO\n" +
                "\n" +
                "CREATE INDEX I ON T (ID)\n" +
                "GO\n");

            using (ScriptReader reader = ScriptReader.Default)
            {
                reader.LoadFile(path, new DefaultScriptPreprocessor(new string[0], new string[0]));
                ScriptSection first = reader.GetNextSection();
                ScriptSection second = reader.GetNextSection();

                Assert.Equal(0, first.Line);
                Assert.Null(second.Action);
                // Section line 2 is file line 5: the error report adds Line to the section's line.
                Assert.Equal(3, second.Line);
                Assert.Equal("CREATE INDEX I ON T (ID)", second.Text.Split('\n')[1].TrimEnd('\r'));
                Assert.Null(reader.GetNextSection());
            }
        }

        [Fact]
        public void ScriptInfo_ReadsTheVersionFromTheJoinedHeaderComments()
        {
            Version version = ScriptInfo.Parse(" Archive schema Version: 7.2.15 Author: x").Version;

            Assert.Equal(new Version(7, 2, 15), version);
            Assert.Throws<FormatException>(() => ScriptInfo.Parse(" no version here"));
        }
    }
}

/*
 * Writes a run log as three rotating text files for succeeded, skipped and failed paths, plus an
 * XML summary. The constructor creates a folder named after the start time and opens the first
 * file of each kind. AddRecordToLog writes one timestamped line and starts a new file after every
 * 10000 lines of a kind. CloseLogs must be called last: it closes the writers and saves
 * summary.xml with the start time, end time and totals.
 */
using System;
using System.IO;
using System.Xml;

namespace PermissionsUpdate
{
    internal class PULogs
    {
        /// <summary>
        /// Lines per file before rotation. The fifth line of the 10000th... with this value, each
        /// file holds exactly 10000 lines before the next number is opened.
        /// </summary>
        const int linesPerFile = 10000;
        XmlDocument summary;
        XmlNode sumNode;
        
        StreamWriter okLogFile;
        StreamWriter skippedLogFile;
        StreamWriter failedLogFile;

        /// <summary>
        /// Totals for the whole run, written to the summary.
        /// </summary>
        int okcount, skipcount, failedcount;
        /// <summary>
        /// Lines in the current file of each kind. They reset to 0 on rotation and start at the
        /// default 0.
        /// </summary>
        int okcountPart, skipcountPart, failedcountPart;
        /// <summary>
        /// Suffix numbers of the current files, formatted with at least three digits, so the files
        /// run UP_OK000.log, UP_OK001.log, and so on.
        /// </summary>
        int okFileNumb, skipFileNumb, failedFileNumb;

        string logDirectory = "";

        public PULogs()
        {
            okcount = skipcount = failedcount = 0;
            okFileNumb = skipFileNumb = failedFileNumb = 0;

            PUCreateDirectory();

            okLogFile = new StreamWriter(logDirectory + "\\UP_OK" + okFileNumb.ToString ("000") + ".log");
            skippedLogFile = new StreamWriter(logDirectory + "\\UP_SKIPPED" + skipFileNumb.ToString("000") + ".log");
            failedLogFile = new StreamWriter(logDirectory + "\\UP_FAILED" + failedFileNumb.ToString("000") + ".log");

            summary = new XmlDocument();
            sumNode = summary.CreateElement("summary");
            summary.AppendChild(sumNode);
            XmlNode time = summary.CreateElement("Start");
            time.AppendChild(summary.CreateTextNode(DateTime.Now.ToString("s")));
            sumNode.AppendChild(time);
        }

        private void TestAndCreateNewFiles()
        {
            if (okcountPart >= linesPerFile)
            {
                okcountPart = 0;
                okLogFile.Close();
                okLogFile = new StreamWriter(logDirectory + "\\UP_OK" + (++okFileNumb).ToString("000") + ".log");

            }
            if (skipcountPart >= linesPerFile)
            {
                skipcountPart = 0;
                skippedLogFile.Close();
                skippedLogFile = new StreamWriter(logDirectory + "\\UP_SKIPPED" + (++skipFileNumb).ToString("000") + ".log");
            }
            if (failedcountPart >= linesPerFile)
            {
                failedcountPart = 0;
                failedLogFile.Close();
                failedLogFile = new StreamWriter(logDirectory + "\\UP_FAILED" + (++failedFileNumb).ToString("000") + ".log");
            }
        }

        private void PUCreateDirectory()
        {

            if (!Directory.Exists("PermissionsUpdateLogs"))
            {
                Directory.CreateDirectory("PermissionsUpdateLogs");
            }

            // The "s" time format with 'T' and ':' replaced gives yyyy-MM-dd-HH-mm-ss. Paths are
            // relative to the current working directory. Two runs started in the same second share
            // a folder, and the new StreamWriters overwrite its files.
            logDirectory = Path.Combine("PermissionsUpdateLogs", DateTime.Now.ToString("s").Replace("T", "-").Replace(":", "-"));

            Directory.CreateDirectory(logDirectory);
        }

        /// <summary>
        /// OK and SKIPPED write "time|path". Every other result goes to the failed log with " |
        /// reason" appended. The rotation check runs after each write.
        /// </summary>
        public void AddRecordToLog(string path, PermissionsUpdateClass.ResultUpdatePermissions result, string failureReason)
        {

            if (result == PermissionsUpdateClass.ResultUpdatePermissions.UP_OK)
            {
                okLogFile.WriteLine(System.DateTime.Now.ToString("s") + "|" + path);
                okcount++;
                okcountPart++;
            }
            else if (result == PermissionsUpdateClass.ResultUpdatePermissions.UP_SKIPPED)
            {
                skippedLogFile.WriteLine(System.DateTime.Now.ToString("s") + "|" + path);
                skipcount++;
                skipcountPart++;
            }
            else
            {
                failedLogFile.WriteLine(System.DateTime.Now.ToString("s") + "|" + path + " | " + failureReason);
                failedcount++;
                failedcountPart++;
            }
            TestAndCreateNewFiles();
        }

        /// <summary>
        /// Adds End, Suceeded, Skipped and Failed elements after Start. The writers are closed
        /// before summary.xml is saved, so nothing reaches disk unflushed if this method is never
        /// called.
        /// </summary>
        public void CloseLogs()
        {
            XmlNode time = summary.CreateElement("End");
            time.AppendChild(summary.CreateTextNode(DateTime.Now.ToString("s")));
            sumNode.AppendChild(time);

            XmlNode suc = summary.CreateElement("Suceeded");
            suc.AppendChild(summary.CreateTextNode(okcount.ToString()));
            sumNode.AppendChild(suc);
            XmlNode skp = summary.CreateElement("Skipped");
            skp.AppendChild(summary.CreateTextNode(skipcount.ToString()));
            sumNode.AppendChild(skp);
            XmlNode fal = summary.CreateElement("Failed");
            fal.AppendChild(summary.CreateTextNode(failedcount.ToString()));
            sumNode.AppendChild(fal);

            okLogFile.Close();
            skippedLogFile.Close();
            failedLogFile.Close();
            summary.Save(logDirectory + "\\summary.xml");
        }
    }
}

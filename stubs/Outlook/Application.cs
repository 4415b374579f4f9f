// Stand-in for Microsoft Outlook (its COM server and interop assembly): the Application coclass
// that FormsPublisher creates. Items are made from .oft templates (compound files) on disk.
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using OpenMcdf;

    [ComImport()]
    [Guid("00063001-0000-0000-C000-000000000046")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
    }

    public class ApplicationClass : Application
    {
        /// <summary>
        /// Opens the template and returns the item its message class (PR_MESSAGE_CLASS) names.
        /// </summary>
        public object CreateItemFromTemplate(string TemplatePath, object InFolder)
        {
            if (!File.Exists(TemplatePath))
                throw new COMException("Cannot open the file '" + TemplatePath + "'.", unchecked((int)0x80030002));

            string messageClass;
            try
            {
                messageClass = ReadMessageClass(TemplatePath);
            }
            catch (Exception ex)
            {
                throw new COMException("Cannot open the file '" + TemplatePath + "': " + ex.Message, unchecked((int)0x80030050));
            }

            if (messageClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase))
                return new AppointmentItemClass(TemplatePath);
            if (messageClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase))
                return new ContactItemClass(TemplatePath);
            if (messageClass.StartsWith("IPM.Task", StringComparison.OrdinalIgnoreCase))
                return new TaskItemClass(TemplatePath);
            if (messageClass.StartsWith("IPM.Note", StringComparison.OrdinalIgnoreCase))
                return new MailItemClass(TemplatePath);
            throw new COMException("The template's message class '" + messageClass + "' is not supported.", unchecked((int)0x80004001));
        }

        // PR_MESSAGE_CLASS as a property stream of the .oft (MSG) compound file: Unicode (001F) or ANSI (001E).
        private static string ReadMessageClass(string path)
        {
            using (RootStorage root = RootStorage.OpenRead(path))
            {
                foreach (var stream in new[] { new { Name = "__substg1.0_001A001F", Encoding = Encoding.Unicode }, new { Name = "__substg1.0_001A001E", Encoding = Encoding.Default } })
                {
                    if (!root.TryOpenStream(stream.Name, out CfbStream cfb))
                        continue;
                    using (StreamReader reader = new StreamReader(cfb, stream.Encoding))
                        return reader.ReadToEnd().TrimEnd('\0');
                }
            }
            throw new InvalidDataException("no PR_MESSAGE_CLASS");
        }
    }
}

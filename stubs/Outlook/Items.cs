// Stand-in for Microsoft Outlook (its COM server and interop assembly): the four item types
// FormsPublisher publishes and their form description. PublishForm keeps the personal forms
// library as a folder: OUTLOOK_PERSONAL_FORMS, else <ApplicationData>/Outlook/Personal Forms.
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    [ComImport()]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface MailItem
    {
        FormDescription FormDescription { [DispId(61589)] get; }

        [DispId(61475)]
        void Close([In()] OlInspectorClose SaveMode);
    }

    [ComImport()]
    [Guid("00063033-0000-0000-C000-000000000046")]
    public interface AppointmentItem
    {
        FormDescription FormDescription { [DispId(61589)] get; }

        [DispId(61475)]
        void Close([In()] OlInspectorClose SaveMode);
    }

    [ComImport()]
    [Guid("00063021-0000-0000-C000-000000000046")]
    public interface ContactItem
    {
        FormDescription FormDescription { [DispId(61589)] get; }

        [DispId(61475)]
        void Close([In()] OlInspectorClose SaveMode);
    }

    [ComImport()]
    [Guid("00063035-0000-0000-C000-000000000046")]
    public interface TaskItem
    {
        FormDescription FormDescription { [DispId(61589)] get; }

        [DispId(61475)]
        void Close([In()] OlInspectorClose SaveMode);
    }

    /// <summary>An item opened from a template; it is never saved, so closing it leaves the template as it was.</summary>
    public abstract class ItemClass
    {
        private readonly FormDescriptionClass formDescription;

        protected ItemClass(string templatePath)
        {
            this.formDescription = new FormDescriptionClass(templatePath);
        }

        public FormDescription FormDescription { get { return this.formDescription; } }

        /// <summary>
        /// Outlook also closes items with olSave or olPromptForSave; this stub throws
        /// NotImplementedException for anything but olDiscard.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode != OlInspectorClose.olDiscard)
                throw new NotImplementedException("This stand-in only discards items.");
        }
    }

    public class MailItemClass : ItemClass, MailItem { public MailItemClass(string templatePath) : base(templatePath) { } }

    public class AppointmentItemClass : ItemClass, AppointmentItem { public AppointmentItemClass(string templatePath) : base(templatePath) { } }

    public class ContactItemClass : ItemClass, ContactItem { public ContactItemClass(string templatePath) : base(templatePath) { } }

    public class TaskItemClass : ItemClass, TaskItem { public TaskItemClass(string templatePath) : base(templatePath) { } }

    public class FormDescriptionClass : FormDescription
    {
        private readonly string templatePath;

        public FormDescriptionClass(string templatePath)
        {
            this.templatePath = templatePath;
        }

        public string DisplayName { get; set; }

        /// <summary>Stores the form as &lt;personal forms folder&gt;/&lt;DisplayName&gt;, replacing one of the same name.</summary>
        public void PublishForm(OlFormRegistry Registry, object Folder)
        {
            if (Registry != OlFormRegistry.olPersonalRegistry)
                throw new NotImplementedException("This stand-in keeps only the personal forms library.");
            if (String.IsNullOrEmpty(this.DisplayName))
                throw new COMException("The form must have a display name before it can be published.", unchecked((int)0x80004005));

            string library = Environment.GetEnvironmentVariable("OUTLOOK_PERSONAL_FORMS");
            if (String.IsNullOrEmpty(library))
                library = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Outlook"), "Personal Forms");
            Directory.CreateDirectory(library);
            File.Copy(this.templatePath, Path.Combine(library, this.DisplayName), true);
        }
    }
}

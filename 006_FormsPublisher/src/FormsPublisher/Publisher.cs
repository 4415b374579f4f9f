/*
 * Publishes eight Outlook form templates from a folder into the user's personal forms registry,
 * one after another in a fixed order. DoAction builds each file path, and PublishForms picks a
 * routine by file name, because the item created from a template must be cast to the matching
 * Outlook item type. Each routine starts its own Outlook Application, opens the template as an
 * item, publishes its form description under the file name, discards the item and releases the COM
 * objects. Every form reports success or failure through PublishingFinished, whose sender carries
 * the message text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;


namespace FormsPublisher
{
    #region Publisher

    /// <summary>
    /// Publish Outlook forms stored in the path location.
    /// Implements IProceeder.
    /// </summary>
    public class Publisher : IProceeder
    {
        private string _formsPath;
        /// <summary>
        /// These names must match the file names FormsDownloader saves, because this list alone
        /// decides which files are read.
        /// </summary>
        private List<String> _formsList = new List<string>();

        /// <summary>
        /// Raised once per form; the sender is a string like "IPM.Task.oft published succesfully\n"
        /// and the arguments are always empty.
        /// </summary>
        public EventHandler PublishingFinished;

        /// <summary>
        /// Initialize a new instance of Publisher class using a forms path
        /// location.
        /// </summary>
        /// <param name="FormsPath">location of the forms to publish</param>
        public Publisher(string FormsPath)
        {
            this._formsPath = FormsPath;

            this.InitializeFormsList();
        }

        /// <summary>
        /// Do forms publishing in the outlook. Whether a forms can not be published, 
        /// the proceeder has not been finished correctly.
        /// </summary>
        public void DoAction()
        {
            // Each form is tried in turn; every publish routine catches its own exceptions, so a
            // missing or bad file is reported and the loop goes on.
            foreach (string form in this._formsList)
                this.PublishForms(this._formsPath + "/" + form);
        }

        /// <summary>
        /// Get the proceeder name.
        /// </summary>
        public string Name
        {
            get
            {
                return "Publishing forms";
            }
        }

        /// <summary>
        /// Initialize a list of strings forms names.
        /// </summary>
        private void InitializeFormsList()
        {
            this._formsList.Add("PamMessage.oft");
            this._formsList.Add("PamMessage.Replied.oft");
            this._formsList.Add("PamMessage.Forwarded.oft");
            this._formsList.Add("PamMessage.Document.oft");
            this._formsList.Add("PamMessage.Post.oft");
            this._formsList.Add("IPM.Appointment.oft");
            this._formsList.Add("IPM.Contact.oft");
            this._formsList.Add("IPM.Task.oft");
        }

        /// <summary>
        /// Publish Outlook forms in the path location depending of its content.
        /// If the form is Apointment.oft, Contact.oft or Task.oft, a new procedure
        /// has to be called because others values has to be used.
        /// </summary>
        /// <param name="path">a path location</param>
        private bool PublishForms(string path)
        {
            // The comparison is exact and case-sensitive on the file name alone; "IPM.Task.oft"
            // goes to PublishTaskItem, while every PamMessage file falls through to
            // PublishMailItem.
            if (Path.GetFileName(path).Equals("IPM.Appointment.oft"))
                return this.PublishAppointmentItem(path);
            else if (Path.GetFileName(path).Equals("IPM.Contact.oft"))
                return this.PublishContactItem(path);
            else if (Path.GetFileName(path).Equals("IPM.Task.oft"))
                return this.PublishTaskItem(path);
            else
                return this.PublishMailItem(path);
        }

        private bool PublishMailItem(string path)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Application outlookApp;
                // A new Outlook Application object is created for every form and released at the
                // end of the method.
                outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                // CreateItemFromTemplate returns a plain object. The 'as' cast yields null when
                // the template is not a mail item, and the next line then throws, which the catch
                // reports as a failed publish.
                Microsoft.Office.Interop.Outlook.MailItem item = outlookApp.CreateItemFromTemplate(path, Type.Missing) as Microsoft.Office.Interop.Outlook.MailItem;
                Microsoft.Office.Interop.Outlook.FormDescription desc = item.FormDescription;
                // The display name is the file name, so "PamMessage.Replied.oft" is published
                // under that name, extension included.
                desc.DisplayName = Path.GetFileName(path);
                // olPersonalRegistry places the form in the current user's personal forms library.
                desc.PublishForm(Microsoft.Office.Interop.Outlook.OlFormRegistry.olPersonalRegistry, Type.Missing);
                // Closing with olDiscard drops the opened item without saving it.
                item.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                // COM references are released in the order item, description, application, and
                // each local is set to null after its release.
                if (item != null && System.Runtime.InteropServices.Marshal.IsComObject(item))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(item); item = null;
                }
                if (desc != null && System.Runtime.InteropServices.Marshal.IsComObject(desc))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(desc); desc = null;
                }
                if (outlookApp != null && System.Runtime.InteropServices.Marshal.IsComObject(outlookApp))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookApp); outlookApp = null;
                }
                // Reported only after publishing and cleanup have both succeeded.
                this.OnEvent(Path.GetFileName(path) + " published succesfully\n");
                System.Diagnostics.Trace.WriteLine("Publisher >> " + Path.GetFileName(path) + " published succesfully");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from creating Outlook, opening the template or publishing lands
                // here, and the method returns false.
                this.OnEvent(Path.GetFileName(path) + " publishing failed\n");
                System.Diagnostics.Trace.WriteLine("Publisher >> Error to publish: " + Path.GetFileName(path) + ": " + ex.Message);
                return false;
            }
        }

        private bool PublishAppointmentItem(string path)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Application outlookApp;
                outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                // Same steps as PublishMailItem, but the template must open as an appointment item
                // for the cast to succeed.
                Microsoft.Office.Interop.Outlook.AppointmentItem item = outlookApp.CreateItemFromTemplate(path, Type.Missing) as Microsoft.Office.Interop.Outlook.AppointmentItem;
                Microsoft.Office.Interop.Outlook.FormDescription desc = item.FormDescription;
                desc.DisplayName = Path.GetFileName(path);
                desc.PublishForm(Microsoft.Office.Interop.Outlook.OlFormRegistry.olPersonalRegistry, Type.Missing);
                item.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                if (item != null && System.Runtime.InteropServices.Marshal.IsComObject(item))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(item); item = null;
                }
                if (desc != null && System.Runtime.InteropServices.Marshal.IsComObject(desc))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(desc); desc = null;
                }
                if (outlookApp != null && System.Runtime.InteropServices.Marshal.IsComObject(outlookApp))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookApp); outlookApp = null;
                }
                this.OnEvent(Path.GetFileName(path) + " published succesfully\n");
                System.Diagnostics.Trace.WriteLine("Publisher >> " + Path.GetFileName(path) + " published succesfully");
                return true;
            }
            catch (Exception ex)
            {
                this.OnEvent(Path.GetFileName(path) + " publishing failed\n");
                System.Diagnostics.Trace.WriteLine("Error: " + ex.Message);
                return false;
            }
        }
        private bool PublishContactItem(string path)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Application outlookApp;
                outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                // Same steps as PublishMailItem, with the template opened as a contact item.
                Microsoft.Office.Interop.Outlook.ContactItem item = outlookApp.CreateItemFromTemplate(path, Type.Missing) as Microsoft.Office.Interop.Outlook.ContactItem;
                Microsoft.Office.Interop.Outlook.FormDescription desc = item.FormDescription;
                desc.DisplayName = Path.GetFileName(path);
                desc.PublishForm(Microsoft.Office.Interop.Outlook.OlFormRegistry.olPersonalRegistry, Type.Missing);
                item.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                if (item != null && System.Runtime.InteropServices.Marshal.IsComObject(item))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(item); item = null;
                }
                if (desc != null && System.Runtime.InteropServices.Marshal.IsComObject(desc))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(desc); desc = null;
                }
                if (outlookApp != null && System.Runtime.InteropServices.Marshal.IsComObject(outlookApp))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookApp); outlookApp = null;
                }
                this.OnEvent(Path.GetFileName(path) + " published succesfully\n");
                System.Diagnostics.Trace.WriteLine("Publisher >> " + Path.GetFileName(path) + " published succesfully");
                return true;
            }
            catch (Exception ex)
            {
                this.OnEvent(Path.GetFileName(path) + " publishing failed\n");
                System.Diagnostics.Trace.WriteLine("Error: " + ex.Message);
                return false;
            }
        }
        private bool PublishTaskItem(string path)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Application outlookApp;
                outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                // Same steps as PublishMailItem, with the template opened as a task item.
                Microsoft.Office.Interop.Outlook.TaskItem item = outlookApp.CreateItemFromTemplate(path, Type.Missing) as Microsoft.Office.Interop.Outlook.TaskItem;
                Microsoft.Office.Interop.Outlook.FormDescription desc = item.FormDescription;
                desc.DisplayName = Path.GetFileName(path);
                desc.PublishForm(Microsoft.Office.Interop.Outlook.OlFormRegistry.olPersonalRegistry, Type.Missing);
                item.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                if (item != null && System.Runtime.InteropServices.Marshal.IsComObject(item))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(item); item = null;
                }
                if (desc != null && System.Runtime.InteropServices.Marshal.IsComObject(desc))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(desc); desc = null;
                }
                if (outlookApp != null && System.Runtime.InteropServices.Marshal.IsComObject(outlookApp))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookApp); outlookApp = null;
                }
                this.OnEvent(Path.GetFileName(path) + " published succesfully\n");
                System.Diagnostics.Trace.WriteLine("Publisher >> " + Path.GetFileName(path) + " published succesfully");
                return true;
            }
            catch (Exception ex)
            {
                this.OnEvent(Path.GetFileName(path) + " publishing failed\n");
                System.Diagnostics.Trace.WriteLine("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Event called after publishing a form.
        /// </summary>
        /// <param name="formName">form name</param>
        private void OnEvent(string formName)
        {
            // Subscribers receive the message text as the sender, not in the event arguments; with
            // no subscriber, as in the silent run, nothing is raised.
            if (this.PublishingFinished != null)
            {
                this.PublishingFinished(formName, EventArgs.Empty);
            }
        }
    }

    #endregion Publisher
}

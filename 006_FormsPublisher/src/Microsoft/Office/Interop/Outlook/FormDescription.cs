/*
 * Declares Outlook's form description COM interface for managed code. It reads or sets a form's
 * display name and publishes the form to a chosen registry. Each call is dispatched by its DispId.
 */
namespace Microsoft.Office.Interop.Outlook {
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Security;
    
    
    [ComImport()]
    [TypeIdentifier()]
    [Guid("00063046-0000-0000-C000-000000000046")]
    public interface FormDescription {
        
        string DisplayName {
            [DispId(12289)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(12289)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Folder is passed as a VARIANT and can be omitted. The registry value chooses where the
        /// form is published.
        /// </summary>
        [DispId(107)]
        void PublishForm([In()] Microsoft.Office.Interop.Outlook.OlFormRegistry Registry, [In(), Optional()] [MarshalAs(UnmanagedType.Struct)] object Folder);
    }
}

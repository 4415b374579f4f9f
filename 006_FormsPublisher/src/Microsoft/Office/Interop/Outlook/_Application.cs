/*
 * Lets managed code ask Outlook to create an item from a template file path, optionally in a given
 * folder. The item comes back as an untyped IDispatch object.
 */
namespace Microsoft.Office.Interop.Outlook {
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    
    
    [ComImport()]
    [Guid("00063001-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface _Application {
        
        [DispId(267)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItemFromTemplate([In()] [MarshalAs(UnmanagedType.BStr)] string TemplatePath, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object InFolder);
    }
}

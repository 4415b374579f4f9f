/*
 * Enumerates how Outlook closes an inspector: save, discard changes, or prompt the user. Values
 * mirror Outlook's constants.
 */
namespace Microsoft.Office.Interop.Outlook {
    using System.Runtime.InteropServices;
    using System.Security;
    
    
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlInspectorClose")]
    public enum OlInspectorClose {
        
        olSave = 0,
        
        olDiscard = 1,
        
        olPromptForSave = 2,
    }
}

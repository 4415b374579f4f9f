/*
 * Lists the Outlook form registries that PublishForm can target. The numbers must match Outlook's
 * constants, so don't renumber them.
 */
namespace Microsoft.Office.Interop.Outlook {
    using System.Runtime.InteropServices;
    using System.Security;
    
    
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlFormRegistry")]
    public enum OlFormRegistry {
        
        olDefaultRegistry = 0,
        
        olPersonalRegistry = 2,
        
        olFolderRegistry = 3,
        
        olOrganizationRegistry = 4,
    }
}

// Stand-in for ActiveDs (the Active Directory Service Interfaces type library, activeds.tlb): the
// security descriptor, ACL and ACE interfaces of a directory object's nTSecurityDescriptor, the
// AccessControlEntry coclass (its values kept in memory until the ACE is added to an ACL) and the
// ADS_* constants the installer uses.
namespace ActiveDs
{
    using System.Collections;

    public enum ADS_ACETYPE_ENUM
    {
        ADS_ACETYPE_ACCESS_ALLOWED = 0,
        ADS_ACETYPE_ACCESS_DENIED = 1,
        ADS_ACETYPE_SYSTEM_AUDIT = 2,
        ADS_ACETYPE_ACCESS_ALLOWED_OBJECT = 5,
        ADS_ACETYPE_ACCESS_DENIED_OBJECT = 6,
        ADS_ACETYPE_SYSTEM_AUDIT_OBJECT = 7
    }

    public enum ADS_ACEFLAG_ENUM
    {
        ADS_ACEFLAG_INHERIT_ACE = 2,
        ADS_ACEFLAG_NO_PROPAGATE_INHERIT_ACE = 4,
        ADS_ACEFLAG_INHERIT_ONLY_ACE = 8,
        ADS_ACEFLAG_INHERITED_ACE = 16,
        ADS_ACEFLAG_VALID_INHERIT_FLAGS = 31
    }

    public enum ADS_FLAGTYPE_ENUM
    {
        ADS_FLAG_OBJECT_TYPE_PRESENT = 1,
        ADS_FLAGTYPE_INHERITED_OBJECT_TYPE_PRESENT = 2
    }

    public interface IADsAccessControlEntry
    {
        int AccessMask { get; set; }
        int AceType { get; set; }
        int AceFlags { get; set; }
        int Flags { get; set; }
        string ObjectType { get; set; }
        string Trustee { get; set; }
    }

    public interface AccessControlEntry : IADsAccessControlEntry
    {
    }

    public class AccessControlEntryClass : AccessControlEntry
    {
        public int AccessMask { get; set; }
        public int AceType { get; set; }
        public int AceFlags { get; set; }
        public int Flags { get; set; }
        public string ObjectType { get; set; }
        public string Trustee { get; set; }
    }

    public interface IADsAccessControlList : IEnumerable
    {
        void AddAce(object AccessControlEntry);
    }

    public interface IADsSecurityDescriptor
    {
        object DiscretionaryAcl { get; set; }
    }
}

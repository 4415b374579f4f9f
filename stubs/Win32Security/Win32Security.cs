// Stand-in for Win32Security (the managed Win32 security library, namespace
// Microsoft.Win32.Security): SIDs, ACEs, DACLs and self-relative security descriptors as the
// installer uses them to edit the DCOM default launch and access permissions (registry blobs).
// It works on the binary forms through System.Security.AccessControl.
namespace Microsoft.Win32.Security
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>COM access rights (COM_RIGHTS_*) as ACE access masks.</summary>
    [Flags]
    public enum AccessType
    {
        Grant = 0x1,
        GrantLocalExecute = 0x1 | 0x2,
        GrantRemoteExecute = 0x1 | 0x4,
        GrantLocalLaunch = 0x1 | 0x2,
        GrantRemoteLaunch = 0x1 | 0x4,
        GrantLocalActivate = 0x1 | 0x8,
        GrantRemoteActivate = 0x1 | 0x10,
        GrantLocalAccess = 0x1 | 0x2,
        GrantRemoteAccess = 0x1 | 0x4
    }

    public static class Win32Consts
    {
        public static readonly byte[] SecurityNTAuthority = new byte[] { 0, 0, 0, 0, 0, 5 };
    }

    public class Sid
    {
        private static readonly Dictionary<string, string> WellKnownNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "S-1-5-10", @"NT AUTHORITY\SELF" },
            { "S-1-5-18", @"NT AUTHORITY\SYSTEM" },
            { "S-1-5-19", @"NT AUTHORITY\LOCAL SERVICE" },
            { "S-1-5-20", @"NT AUTHORITY\NETWORK SERVICE" },
            { "S-1-5-32-544", @"BUILTIN\Administrators" }
        };

        internal Sid(SecurityIdentifier identifier)
        {
            Identifier = identifier;
        }

        /// <summary>The SID of an account name (or of a SID string), as LookupAccountName finds it.</summary>
        public Sid(string account)
        {
            // A name beginning with S- is parsed as a SID string here, which LookupAccountName
            // does not do; the names in the table resolve without any lookup.
            if (account.StartsWith("S-", StringComparison.OrdinalIgnoreCase))
            {
                Identifier = new SecurityIdentifier(account);
                return;
            }
            foreach (KeyValuePair<string, string> known in WellKnownNames)
            {
                if (string.Compare(known.Value, account, true) == 0 || string.Compare(known.Value.Substring(known.Value.IndexOf('\\') + 1), account, true) == 0)
                {
                    Identifier = new SecurityIdentifier(known.Key);
                    return;
                }
            }
            Identifier = (SecurityIdentifier)new NTAccount(account).Translate(typeof(SecurityIdentifier));
        }

        internal SecurityIdentifier Identifier { get; private set; }

        public string AccountName
        {
            get
            {
                string name;
                // Well-known SIDs always get the English names of the table, whereas
                // LookupAccountSid gives localized names on other system languages; a SID that
                // cannot be translated yields its string form.
                if (WellKnownNames.TryGetValue(Identifier.Value, out name))
                    return name;
                try
                {
                    return Identifier.Translate(typeof(NTAccount)).Value;
                }
                catch (Exception)
                {
                    return Identifier.Value;
                }
            }
        }

        public static Sid Create(byte[] authority, params int[] subAuthorities)
        {
            long value = 0;
            foreach (byte b in authority)
                value = (value << 8) | b;
            string sddl = "S-1-" + value;
            foreach (int sub in subAuthorities)
                sddl += "-" + (uint)sub;
            return new Sid(new SecurityIdentifier(sddl));
        }

        public override string ToString()
        {
            return Identifier.Value;
        }
    }

    public static class Sids
    {
        public static Sid Self
        {
            get { return new Sid("S-1-5-10"); }
        }

        public static Sid System
        {
            get { return new Sid("S-1-5-18"); }
        }

        public static Sid Admins
        {
            get { return new Sid("S-1-5-32-544"); }
        }
    }

    public class Ace
    {
        internal Ace(CommonAce ace)
        {
            Native = ace;
        }

        internal CommonAce Native { get; private set; }

        public AccessType AccessType
        {
            get { return (AccessType)Native.AccessMask; }
        }

        public Sid Sid
        {
            get { return new Sid(Native.SecurityIdentifier); }
        }
    }

    public class AceAccessAllowed : Ace
    {
        public AceAccessAllowed(Sid sid, AccessType accessType, int flags)
            : base(new CommonAce((AceFlags)flags, AceQualifier.AccessAllowed, (int)accessType, sid.Identifier, false, null))
        {
        }
    }

    public class Dacl : IEnumerable
    {
        public Dacl()
            : this(new RawAcl(GenericAcl.AclRevision, 0))
        {
        }

        internal Dacl(RawAcl acl)
        {
            Native = acl;
        }

        internal RawAcl Native { get; private set; }

        public void AddAce(Ace ace)
        {
            Native.InsertAce(Native.Count, ace.Native);
        }

        /// <summary>Removes every ACE of the SID.</summary>
        public void RemoveAces(Sid sid)
        {
            for (int i = Native.Count - 1; i >= 0; i--)
            {
                KnownAce ace = Native[i] as KnownAce;
                if (ace != null && ace.SecurityIdentifier == sid.Identifier)
                    Native.RemoveAce(i);
            }
        }

        public IEnumerator GetEnumerator()
        {
            List<Ace> aces = new List<Ace>();
            for (int i = 0; i < Native.Count; i++)
            {
                CommonAce ace = Native[i] as CommonAce;
                if (ace != null)
                    aces.Add(new Ace(ace));
            }
            return aces.GetEnumerator();
        }
    }

    public class SecurityDescriptor
    {
        private RawSecurityDescriptor _native;

        public SecurityDescriptor()
        {
            _native = new RawSecurityDescriptor(ControlFlags.SelfRelative, null, null, null, null);
        }

        /// <summary>Reads a self-relative security descriptor from native memory.</summary>
        public SecurityDescriptor(IntPtr pSecurityDescriptor)
        {
            int length = Win32.GetSelfRelativeLength(pSecurityDescriptor);
            byte[] bytes = new byte[length];
            Marshal.Copy(pSecurityDescriptor, bytes, 0, length);
            _native = new RawSecurityDescriptor(bytes, 0);
        }

        internal RawSecurityDescriptor Native
        {
            get { return _native; }
        }

        public Sid Owner
        {
            get { return _native.Owner == null ? null : new Sid(_native.Owner); }
            set { _native.Owner = value == null ? null : value.Identifier; }
        }

        public Sid Group
        {
            get { return _native.Group == null ? null : new Sid(_native.Group); }
            set { _native.Group = value == null ? null : value.Identifier; }
        }

        public Dacl Dacl
        {
            get
            {
                if (_native.DiscretionaryAcl == null)
                    _native.DiscretionaryAcl = new RawAcl(GenericAcl.AclRevision, 0);
                return new Dacl(_native.DiscretionaryAcl);
            }
            set
            {
                _native.DiscretionaryAcl = value.Native;
                _native.SetFlags(_native.ControlFlags | ControlFlags.DiscretionaryAclPresent);
            }
        }

        /// <summary>The length of the self-relative binary form.</summary>
        public int Size
        {
            get { return _native.BinaryLength; }
        }

        public void MakeSeflRelative()
        {
            _native.SetFlags(_native.ControlFlags | ControlFlags.SelfRelative);
        }
    }

    public class SecurityDescriptorMarshaler
    {
        /// <summary>Copies the self-relative form to memory from AllocCoTaskMem.</summary>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            RawSecurityDescriptor sd = ((SecurityDescriptor)managedObj).Native;
            byte[] bytes = new byte[sd.BinaryLength];
            sd.GetBinaryForm(bytes, 0);
            IntPtr p = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            return p;
        }
    }

    public static class Win32
    {
        private const short SE_DACL_PRESENT = 0x0004;
        private const short SE_DACL_DEFAULTED = 0x0008;

        /// <summary>GetSecurityDescriptorDacl on a self-relative descriptor.</summary>
        public static bool GetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, ref int daclPresent, ref IntPtr pDacl, ref int daclDefaulted)
        {
            // Reads the control word and the DACL offset straight from the self-relative layout
            // and always returns true, whereas the Win32 GetSecurityDescriptorDacl also reads
            // absolute descriptors and fails on an invalid one.
            short control = Marshal.ReadInt16(pSecurityDescriptor, 2);
            daclPresent = (control & SE_DACL_PRESENT) != 0 ? 1 : 0;
            daclDefaulted = (control & SE_DACL_DEFAULTED) != 0 ? 1 : 0;
            int offset = Marshal.ReadInt32(pSecurityDescriptor, 16);
            pDacl = daclPresent == 1 && offset != 0 ? new IntPtr(pSecurityDescriptor.ToInt64() + offset) : IntPtr.Zero;
            return true;
        }

        /// <summary>The end of the farthest part (owner, group, SACL, DACL) of a self-relative descriptor.</summary>
        internal static int GetSelfRelativeLength(IntPtr p)
        {
            int length = 20;
            for (int field = 0; field < 4; field++)
            {
                int offset = Marshal.ReadInt32(p, 4 + 4 * field);
                if (offset == 0)
                    continue;
                int size = field < 2 ? 8 + 4 * Marshal.ReadByte(p, offset + 1) : (ushort)Marshal.ReadInt16(p, offset + 2);
                length = Math.Max(length, offset + size);
            }
            return length;
        }
    }
}

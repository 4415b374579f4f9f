// Stand-in for E2kfdacl (the Exchange public folder ACL library of the PFDAVAdmin tool,
// namespace pfdavadmin.e2kfdacl): reads and writes the permission list of an Exchange folder
// given by its URL. Here each folder's list is a small text file (one "SID<TAB>role" line per
// entity) in the folder named by E2KFDACL_STORE, else <temp>/e2kfdacl.
namespace pfdavadmin.e2kfdacl
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;

    public class Entity
    {
        public enum Roles
        {
            aclNone = 0,
            aclReviewer = 1,
            aclContributor = 2,
            aclAuthor = 3,
            aclEditor = 4,
            aclOwner = 5
        }

        public Entity(string sid, Roles role)
        {
            Sid = sid;
            Role = role;
        }

        public string Sid { get; private set; }

        public Roles Role { get; set; }
    }

    public class EntityCollection
    {
        private readonly List<Entity> _entities = new List<Entity>();

        public int Count
        {
            get { return _entities.Count; }
        }

        public Entity this[int index]
        {
            get { return _entities[index]; }
        }

        public bool Contains(string sid)
        {
            return _entities.Exists(e => string.Compare(e.Sid, sid, true) == 0);
        }

        public Entity AddNewEntity(string sid)
        {
            if (Contains(sid))
                throw new ArgumentException("The entity is already in the list.", "sid");
            Entity entity = new Entity(sid, Entity.Roles.aclNone);
            _entities.Add(entity);
            return entity;
        }

        internal List<Entity> Items
        {
            get { return _entities; }
        }
    }

    public class ExchFolderDACL
    {
        private readonly string _file;
        private readonly EntityCollection _entities = new EntityCollection();

        /// <summary>Reads the permission list of the folder at the URL.</summary>
        public ExchFolderDACL(string url, NetworkCredential cred, DirectoryEntry gcRoot)
        {
            if (string.IsNullOrEmpty(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
                throw new ArgumentException("Invalid folder URL: " + url, "url");
            string store = Environment.GetEnvironmentVariable("E2KFDACL_STORE");
            if (string.IsNullOrEmpty(store))
                store = Path.Combine(Path.GetTempPath(), "e2kfdacl");
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(url.ToLowerInvariant()));
                _file = Path.Combine(store, BitConverter.ToString(hash).Replace("-", "") + ".acl");
            }
            if (File.Exists(_file))
            {
                foreach (string line in File.ReadAllLines(_file))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length == 2)
                        _entities.Items.Add(new Entity(parts[0], (Entity.Roles)Enum.Parse(typeof(Entity.Roles), parts[1])));
                }
            }
        }

        public EntityCollection EntityList
        {
            get { return _entities; }
        }

        /// <summary>Drops entities without a SID, which a folder DACL cannot hold.</summary>
        public void ForceValidDACL()
        {
            _entities.Items.RemoveAll(e => string.IsNullOrEmpty(e.Sid));
        }

        /// <summary>Writes the permission list back to the folder.</summary>
        public void CommitChanges(bool propagate)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            List<string> lines = new List<string>();
            foreach (Entity entity in _entities.Items)
                lines.Add(entity.Sid + "\t" + entity.Role);
            File.WriteAllLines(_file, lines.ToArray());
        }
    }
}

using Brabefen.Licensing.Storage;

namespace Brabefen.Licensing.Core
{
    /// <summary>
    /// Data kept in one registry storage.
    /// </summary>
    public abstract class AbstractFile
    {
        protected AbstractFile(RegistryDataStorage storage)
        {
            StorageHandler = storage;
        }

        protected RegistryDataStorage StorageHandler { get; private set; }

        public abstract void Save();

        public abstract void Load();
    }
}

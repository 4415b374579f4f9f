using System;
using Brabefen.Licensing.Storage;
using Brabefen.Licensing.Logging;
using System.IO;
using Brabefen.Licensing.Core;

namespace Brabefen.Licensing.Archive.File
{
    /// <summary>
    /// This file maintains the size counters that count the amount of data archived in the source environment to insure that the user stays below the license limit.
    /// </summary>
    public class ArchivedSizeFile : AbstractFile
    {
        /// <summary>
        /// The saved size of all the data that has been archived so far since the last save was performed.
        /// </summary>
        private int? _usedData;
        private DateTime _lastSaved;

        #region Properties

        /// <summary>
        /// Gets the saved size of all the data that has been archived as of the previous save.
        /// </summary>
        public int UsedData {
            get {
                 // Null until Load succeeds or a value is assigned, so reading the count before
                 // that fails loudly instead of reporting zero used data.
                 if (!_usedData.HasValue)
                     throw new Exception("ArchivedSizeFile storage not loaded.");
                return _usedData.Value; 
            }
            set {_usedData = value;}
        }

        /// <summary>
        /// Gets the DateTime of the last save
        /// </summary>
        public DateTime LastSaved
        {
            get { return _lastSaved; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the ArchivedSizeFile class that represents the ArchivedSizeControl legacy license component.
        /// </summary>
        /// <remarks>While this is needed for backwards compatibility with old license controls, by itself this file is not enough to store a license.</remarks>
        /// <param name="keyName">The name of container that stores the data storage infomation</param>
        /// <param name="valueName">The name of the value that stores the data storage infomation</param>
        /// <param name="isSecure">A flag which determines how secure the data stored should be</param>
        public ArchivedSizeFile(string keyName, string valueName, bool isSecure)
            : base(new Licensing.Storage.RegistryDataStorage(keyName, valueName, isSecure)) { }
       
        #endregion


        #region Methods overrides
        /// <summary>
        /// Saves the data storage file
        /// </summary>
        public override void Save()
        {
            Logger.Debug.Write("ArchivedSizeFile >> Save: Entered");
            // The timestamp is taken before writing so the stored LastSaved and the LastSaved
            // property always match after a save.
            _lastSaved = DateTime.Now;
            // If UsedData was never set or loaded, the nullable formats as an empty string and
            // that empty value is what gets stored.
            StorageHandler.SetValue("UsedData", _usedData.ToString());
            // The sortable "s" format (for example 2000-01-31T13:05:00) is used so
            // Convert.ToDateTime in Load can read it back independent of display culture.
            StorageHandler.SetValue("LastSaved", _lastSaved.ToString("s"));
            // Both values are only staged by SetValue; nothing reaches the registry until this
            // call.
            StorageHandler.Save();      //store built string to storage
            Logger.Debug.Write("ArchivedSizeFile >> Save: Finished successfully.");
        }

        /// <summary>
        /// Retrieves the data storage file
        /// </summary>
        public override void Load()
        {
            Logger.Debug.Write("ArchivedSizeFile >> Load: Entered");
            // A missing value is reported as an exception rather than defaulting to zero, so
            // callers must handle a first run themselves.
            if (!StorageHandler.Exists)
            {
                Logger.Warning.Write("ArchivedSizeFile >> Load: Not exists, throwing exception");
                throw new FileNotFoundException("ArchivedSizeFile file doesn't exists.");
            }

            StorageHandler.Load();           
            // Convert.ToInt32 returns 0 for a null value and throws on text outside the int range,
            // which caps the stored count at int.MaxValue.
            _usedData = Convert.ToInt32(StorageHandler.GetValue("UsedData"));
            _lastSaved = Convert.ToDateTime(StorageHandler.GetValue("LastSaved"));

            Logger.Debug.Write("ArchivedSizeFile >> Load: Finished successfully.");
        }
        #endregion

    }
    
}

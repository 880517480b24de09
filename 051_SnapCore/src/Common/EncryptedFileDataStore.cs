/*
 * A string dictionary persisted as encrypted JSON at a fixed path. FromFile loads it and falls
 * back to an empty store when the file is missing or unreadable. Edits stay in memory until Save
 * rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Snap.Core.Ioc;
using Snap.Core.Utilities;

namespace Snap.Core.Common
{
    public class EncryptedFileDataStore : Dictionary<string, string>
    {
        /// <summary>
        /// Entries are copied from data into this dictionary. FilePath is only used by Save and
        /// DeleteAll.
        /// </summary>
        public EncryptedFileDataStore(string path, Dictionary<string, string> data) : base(data)
        {
            FilePath = path;
        }

        public string FilePath { get; }

        public static EncryptedFileDataStore FromFile(string path)
        {
            if (!TryReadFileStore(path, out var data))
                data = new Dictionary<string, string>();

            return new EncryptedFileDataStore(path, data);
        }

        public void Save()
        {
            var serializedStore = JsonConvert.SerializeObject(this);
            // Overwrites any existing file in full.
            File.WriteAllBytes(FilePath, StringEncrypter.Encrypt(serializedStore));
        }

        public void DeleteAll()
        {
            Clear();
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }

        private static bool TryReadFileStore(string path, out Dictionary<string, string> keyValuePairs)
        {
            // Resolved through CoreIoc, so the container must be set up before FromFile runs.
            ILogger<EncryptedFileDataStore> log = CoreIoc.Provider.Resolve<ILogger<EncryptedFileDataStore>>();

            keyValuePairs = null;
            try
            {
                if (!File.Exists(path))
                    return false;

                var serializedStore = StringEncrypter.Decrypt(File.ReadAllBytes(path));
                keyValuePairs = JsonConvert.DeserializeObject<Dictionary<string, string>>(serializedStore);
            }
            catch (Exception ex)
            {
                // Decryption and JSON failures are logged and reported as false rather than
                // thrown. A corrupt file therefore loads as an empty store and is replaced on the
                // next Save.
                log.LogError(ex, "Failed to read encypted file store");
                return false;
            }

            return true;
        }
    }
}

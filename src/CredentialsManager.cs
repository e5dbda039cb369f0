/*
 * Loads, migrates, backs up and saves the player's login data, kept as one credentials root with a
 * cloud block and a Facebook block. LazyInit builds the root on first read: it tries the encrypted
 * file before the plain one, falls back to each file's copy and converts older layouts. It then
 * resaves, restores or backs up as needed, and deletes the files of the other format. The public
 * getters choose between the two blocks, and the Save* methods edit the root and then call Save,
 * which copies the current file to its backup before writing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public partial class DataManager
{
    /// <summary>
    /// All data related with credentials data.
    /// </summary>
    public partial class CredentialsManager
    {
        /// <summary>
        /// Result of one load attempt: the parsed root, whether it must be written back in the
        /// current format or version, and whether it came from the backup copy. HasValidData is
        /// true exactly when Credentials is set.
        /// </summary>
        private class DeserialziedCredentialsInfo
        {
            public bool HasValidData
            {
                get { return Credentials != null; }
            }

            public DataStructures.CredentialsRootData Credentials = null;
            public bool RequiresReSave = false;
            public bool LoadedFromCopy = false;
        }

        /// <summary>
        /// GetEncryption returns false, so the plain .xml pair is the active format. The .ecr pair
        /// is only read for migration and then deleted.
        /// </summary>
        private readonly bool ENCRYPTION = GetEncryption();
        /// <summary>
        /// A file whose stored Version is below this value is flagged for resave after loading, so
        /// it gets rewritten in the current layout.
        /// </summary>
        private float CREDENTIALS_FILE_VERSION = 1.0f;
        /// <summary>
        /// Null until LazyInit runs. The getters reach it through CredentialsDataRoot, which loads
        /// it, but the Save* and Modify* methods use this field directly.
        /// </summary>
        private DataStructures.CredentialsRootData _credentialsDataRoot = null;

        /// <summary>
        /// Either Facebook or Official Email
        /// </summary>
        public string Email
        {
            get
            {
                return CredentialsDataRoot.CloudCredentials.email;
            }
        }

        public string Name
        {
            get
            {
                if (CredentialsDataRoot.FacebookCredentials.useFacebook) return CredentialsDataRoot.FacebookCredentials.name;
                return CredentialsDataRoot.CloudCredentials.name;
            }
        }

        public string Id
        {
            get
            {
                // Uses the cloud id and falls back to the Facebook id only when the cloud id is
                // null or empty. A user with both keeps the cloud id even while useFacebook is
                // set.
                if(String.IsNullOrEmpty(CredentialsDataRoot.CloudCredentials.id)) return CredentialsDataRoot.FacebookCredentials.id;
                return CredentialsDataRoot.CloudCredentials.id;
            }
        }

        public string Password
        {
            get
            {
                return CredentialsDataRoot.CloudCredentials.pass;
            }
        }

        public bool IsSecured
        {
            get
            {
                if (CredentialsDataRoot.FacebookCredentials.useFacebook) return true; // Facebook is always sceured
                return CredentialsDataRoot.CloudCredentials.isSecured;
            }
        }

        public bool isFacebookUser
        {
            get { return CredentialsDataRoot.FacebookCredentials.useFacebook; }
        }

        public bool DidUSerTriedToSignUsingFacebook
        {
            get { return CredentialsDataRoot.FacebookCredentials.firstTimeLogAsFacebookUser; }
        }

        public string PromoCodeToUse
        {
            get
            {
                // The Facebook promo code is also used during a first Facebook login attempt,
                // before useFacebook is set.
                if (CredentialsDataRoot.FacebookCredentials.useFacebook || CredentialsDataRoot.FacebookCredentials.firstTimeLogAsFacebookUser) return CredentialsDataRoot.FacebookCredentials.promoCode;
                return CredentialsDataRoot.CloudCredentials.promoCode;
            }
        }

        /// <summary>
        /// Tries the load credentials from file.
        /// </summary>
        /// <returns><c>true</c>, when loaded successfuly, <c>false</c> otherwise.</returns>
        /// <param name="useEncryption">Is file data encrtypted.</param>
        private bool TryLoadCredentials(bool useEncryption, out DeserialziedCredentialsInfo outInfo)
        {
            // always try to load the encrypted file at first since if file exists - it needs to be recovered 
            // additionally exisitng not encrypted file needs to be deleted (to avoid unwanted files iteration)
            bool loaded = TryLoadCredentialsFromFileOrBackup(PathData.CredentialsDataFileEcr, PathData.CredentialsDataFileCopyEcr, true, out outInfo);

            // some old-builds versions enryption credentials
            if (loaded && !useEncryption) outInfo.RequiresReSave = true;

            // In encrypted mode only the .ecr pair counts. In plain mode, an .ecr hit was just
            // marked for resave so it gets rewritten as .xml, and the .xml pair is tried only when
            // neither the .ecr file nor its copy loads.
            if (useEncryption) return loaded;
            if (!loaded)
            {
                // and try to load the plain XML file if co encrypted found
                loaded = TryLoadCredentialsFromFileOrBackup(PathData.CredentialsDataFile, PathData.CredentialsDataFileCopy, false, out outInfo);
            }

            return loaded;
        }

        /// <summary>
        /// Tries the main file first, then its copy. LoadedFromCopy tells LazyInit to restore the
        /// main file from the copy, and outInfo stays null when both attempts fail.
        /// </summary>
        private bool TryLoadCredentialsFromFileOrBackup(string file, string fileCopy, bool encryption, out DeserialziedCredentialsInfo outInfo)
        {
            outInfo = null;
            bool loaded = TryLoadCredentialsFromFile(file, encryption, out outInfo);

            if (!loaded)
            {
                // try to load from file copy if first not readable
                loaded = TryLoadCredentialsFromFile(fileCopy, encryption, out outInfo);
                if (loaded) outInfo.LoadedFromCopy = true;
            }

            return loaded;

        }

        private bool TryLoadCredentialsFromFile(string fileName, bool encryption, out DeserialziedCredentialsInfo outData)
        {
            outData = null;

            // A missing file, an empty read and an unparsable string all return false, so the
            // caller moves on to the copy or to the other format.
            if (!File.Exists(fileName))
            {
                return false;
            }

            string serializedString = Usefull.File.ReadStringFromFile(fileName, encryption);

            if (String.IsNullOrEmpty(serializedString))
            {
                return false;
            }

            if (TryDeserializeToNewestVersion(serializedString, out outData))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts savedData to newest version of CredentialsRootData.
        /// </summary>
        /// <param name="xmlString">Serialized data.</param>
        /// <returns>The version.</returns>
        private bool TryDeserializeToNewestVersion(string xmlString, out DeserialziedCredentialsInfo outData)
        {
            outData = null;
            bool conversionRequired = false;
            DataStructures.CredentialsRootData newData = XMLSerializer.DeserializeFromXMLString<DataStructures.CredentialsRootData>(xmlString);

            if (newData == null)
            {
                // When the current layout yields null, the unversioned layout is tried. A
                // successful conversion always needs a resave so the file is rewritten in the
                // versioned layout.
                newData = CoversionFromUnversionedToVersioned1_00(xmlString);

                if (newData != null)
                {
                    conversionRequired = true;
                }
            }

            if (newData == null) return false;
            // Example: a file stored with Version 0.5 parses fine, but 0.5 < 1.0, so
            // RequiresReSave is set and LazyInit calls Save.
            if (newData.Version < CREDENTIALS_FILE_VERSION)
            {
                conversionRequired = true;
            }

            outData = new DeserialziedCredentialsInfo();
            outData.RequiresReSave = conversionRequired;
            outData.Credentials = newData;

            return true;
        }

        /// <summary>
        /// An empty email or password keeps the stored value, while the secured flag is always
        /// overwritten. iCloudHelper.SaveCredentials is called only when secured is true, and it
        /// receives the stored name, password and id. This method writes the field directly, so the
        /// root must already be loaded.
        /// </summary>
        public void SaveSecuredCredentials(string email, string password, bool secured)
        {
            if (!String.IsNullOrEmpty(email))
            {
                _credentialsDataRoot.CloudCredentials.email = email;
            }
            if (!String.IsNullOrEmpty(password))
            {
                _credentialsDataRoot.CloudCredentials.pass = password;
            }

            _credentialsDataRoot.CloudCredentials.isSecured = secured;

            if(secured)
            {
                iCloudHelper.SaveCredentials(_credentialsDataRoot.CloudCredentials.name, _credentialsDataRoot.CloudCredentials.pass, _credentialsDataRoot.CloudCredentials.id, false, secured);   
            }
            
            Save();
        }

        public void SaveCloudCredentials(string userId, string username, string email, string password, bool secure, string refCode = "")
        {
            // Clearing first drops any Facebook data, so only the values passed here survive. It
            // also gives ModifyCloudCredentials a non-null root to write into.
            ClearCredentials();
            ModifyCloudCredentials(userId, username, email, password, secure, refCode);
			iCloudHelper.SaveCredentials(username, password, userId, false, secure);
            Save();
        }

        public void SaveFacebookCredentials(string userId, string userName, string facebookAccessToken, bool firstTime, string refCode)
        {
            // Same reset as SaveCloudCredentials. Here the access token is passed to iCloudHelper
            // where the cloud path passes a password.
            ClearCredentials();
            ModifyFacebookCloudCredentials(userId, userName, facebookAccessToken, firstTime, refCode);
			iCloudHelper.SaveCredentials(userName, facebookAccessToken, userId, true, true);
            Save();
        }

        public void Save()
        {
            // The existing file is copied to the backup before it is overwritten, so a failed
            // write leaves the previous credentials in the copy. If there was nothing to back up
            // or that copy failed, a second backup runs after a successful write.
            bool backupCreated = BackupCredentials();

            bool saved = SaveInternal(_credentialsDataRoot, ENCRYPTION);

            if (saved && !backupCreated) BackupCredentials();
        }

        /// <summary>
        /// Overwrites the main file with the copy. Failures are only logged, and the data already
        /// in memory stays in use.
        /// </summary>
        private void RestoreCredentialsFromCopy()
        {
            try
            {
                File.Copy(GetCredentialsCopyFileName(), GetCredentialsFileName(), true);
            }
            catch (System.Exception e)
            {
                DebugUtils.Log("Unable to restore ceredentials from Copy: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns false when the main file does not exist or the copy fails. A successful copy
        /// replaces any earlier backup.
        /// </summary>
        private bool BackupCredentials()
        {
            if (File.Exists(GetCredentialsFileName()))
            {
                try
                {
                    File.Copy(GetCredentialsFileName(), GetCredentialsCopyFileName(), true);
                    return true;
                }
                catch (System.Exception e)
                {
                    DebugUtils.Log("Unable to backup credetials: " + e.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// Writes to the main path of the chosen format. Any exception becomes false, so Save skips
        /// the follow-up backup.
        /// </summary>
        private bool SaveInternal(DataStructures.CredentialsRootData data, bool encrypted)
        {
            try
            {
                if (encrypted)
                {
                    XMLSerializer.SerializeToXML<DataStructures.CredentialsRootData>(data, PathData.CredentialsDataFileEcr, Usefull.Crypto.ECryptoKey.DEFAULT_KEY);
                }
                else
                {
                    XMLSerializer.SerializeToXML<DataStructures.CredentialsRootData>(data, PathData.CredentialsDataFile, Usefull.Crypto.ECryptoKey.NO_ENCRYPTION);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps the unversioned layout to the new root. A Facebook user fills only the Facebook
        /// block, and a user with a non-empty password fills only the cloud block and is marked
        /// secured. Any other record yields null, which makes the load fail.
        /// </summary>
        public DataStructures.CredentialsRootData CoversionFromUnversionedToVersioned1_00(string decryptedXMLString)
        {
            DataStructures.CredentialsRootData newData = null;

            DataStructures.CredentialsDataRoot_Unversioned oldData = XMLSerializer.DeserializeFromXMLString<DataStructures.CredentialsDataRoot_Unversioned>(decryptedXMLString);

            if (oldData != null)
            {
                if (oldData.Credentials.useFacebook)
                {
                    newData = new DataStructures.CredentialsRootData();
                    newData.FacebookCredentials = new DataStructures.FacebookCredentialsData();
                    newData.FacebookCredentials.id = oldData.Credentials.id;
                    newData.FacebookCredentials.name = oldData.Credentials.name;
                    newData.FacebookCredentials.useFacebook = oldData.Credentials.useFacebook;
                    newData.FacebookCredentials.firstTimeLogAsFacebookUser = oldData.Credentials.firstTimeLogAsFacebookUser;
                }
                else if (!string.IsNullOrEmpty(oldData.Credentials.pass))
                {
                    newData = new DataStructures.CredentialsRootData();
                    newData.CloudCredentials = new DataStructures.CloudCredentialsData();
                    newData.CloudCredentials.id = oldData.Credentials.id;
                    newData.CloudCredentials.email = oldData.Credentials.email;
                    newData.CloudCredentials.name = oldData.Credentials.name;
                    newData.CloudCredentials.pass = oldData.Credentials.pass;
                    newData.CloudCredentials.isSecured = true;
                }
            }

            return newData;
        }

        /// <summary>
        /// Every public getter goes through here, so the first getter call triggers the file load.
        /// </summary>
        private DataStructures.CredentialsRootData CredentialsDataRoot
        {
            get
            {
                LazyInit();
                return _credentialsDataRoot;
            }
        }

        private string GetCredentialsFileName()
        {
            if (ENCRYPTION)
            {
                return PathData.CredentialsDataFileEcr;
            }

            return PathData.CredentialsDataFile;
        }

        private string GetCredentialsCopyFileName()
        {
            if (ENCRYPTION)
            {
                return PathData.CredentialsDataFileCopyEcr;
            }

            return PathData.CredentialsDataFileCopy;
        }

        private static bool GetEncryption()
        {
			return false;
        }

        private void LazyInit()
        {
            // Example in plain mode with only an old credentials.ecr on disk: TryLoadCredentials
            // loads it and sets RequiresReSave, Save writes credentials.xml, and
            // DeleteOtherCredentialsFiles then removes the .ecr pair.
            if (_credentialsDataRoot == null)
            {
                DeserialziedCredentialsInfo data = null;

                bool loaded = TryLoadCredentials(ENCRYPTION, out data);

                if (loaded)
                {
                    _credentialsDataRoot = data.Credentials;

                    // first perform resave since when .xml is present, the .ecr could have been restored 
                    if (data.RequiresReSave)
                    {
                        Save();
                    }
                    else
                    {
                        // Restoring and the initial backup are skipped after a resave, because
                        // Save itself writes the main file and makes the copy.
                        if (data.LoadedFromCopy)
                        {
                            // recover original credentials file from copy
                            RestoreCredentialsFromCopy();
                        }

                        // Makes sure a backup exists after any load that needed no resave, for
                        // example when only the main file was on disk.
                        bool backupExists = File.Exists(GetCredentialsCopyFileName());
                        if (!backupExists)
                        {
                            DebugUtils.Log(" Perform initial credentials backup (no copy available)");
                            BackupCredentials();
                        }
                    }


                }
                else
                {
                    // Nothing is written here; the empty root reaches disk only on the next Save.
                    DebugUtils.Log("saving clear credentials - none found");
                    _credentialsDataRoot = new DataStructures.CredentialsRootData();
                }

                // cleanup old credentials files
                DeleteOtherCredentialsFiles();
            }
        }

        /// <summary>
        /// An empty id or name keeps the stored value, but useFacebook follows whether a token was
        /// given, so an empty token turns Facebook use off. The promo code is always replaced, even
        /// by null.
        /// </summary>
        public void ModifyFacebookCloudCredentials(string userId, string userName, string facebookAccessToken, bool firstTime, string refCode)
        {
            if (!String.IsNullOrEmpty(userId))
            {
                _credentialsDataRoot.FacebookCredentials.id = userId;
            }
            if (!String.IsNullOrEmpty(userName))
            {
                _credentialsDataRoot.FacebookCredentials.name = userName;
            }
            _credentialsDataRoot.FacebookCredentials.useFacebook = !String.IsNullOrEmpty(facebookAccessToken);
            _credentialsDataRoot.FacebookCredentials.firstTimeLogAsFacebookUser = firstTime;
            _credentialsDataRoot.FacebookCredentials.promoCode = refCode;
        }

        /// <summary>
        /// Empty strings leave the stored id, name, password and email unchanged. The secured flag
        /// and promo code are always replaced, and both Facebook flags are cleared so that Name,
        /// IsSecured and PromoCodeToUse read the cloud block afterwards.
        /// </summary>
        public void ModifyCloudCredentials(string userId, string userName, string email, string userPassword, bool secured, string refCode)
        {
            if (!String.IsNullOrEmpty(userId))
            {
                _credentialsDataRoot.CloudCredentials.id = userId;
            }
            if (!String.IsNullOrEmpty(userName))
            {
                _credentialsDataRoot.CloudCredentials.name = userName;
            }
            if (!String.IsNullOrEmpty(userPassword))
            {
                _credentialsDataRoot.CloudCredentials.pass = userPassword;
            }
            if (!String.IsNullOrEmpty(email))
            {
                _credentialsDataRoot.CloudCredentials.email = email;
            }
            _credentialsDataRoot.CloudCredentials.isSecured = secured;
            _credentialsDataRoot.CloudCredentials.promoCode = refCode;

            _credentialsDataRoot.FacebookCredentials.useFacebook = false;
            _credentialsDataRoot.FacebookCredentials.firstTimeLogAsFacebookUser = false;
        }

        /// <summary>
        /// Only replaces the root in memory; the files stay as they are until Save.
        /// </summary>
        public void ClearCredentials()
        {
            _credentialsDataRoot = new DataStructures.CredentialsRootData();
        }

        /// <summary>
        /// Deletes the main file and copy of the inactive format, so later loads cannot pick them
        /// up. In plain mode this matters because TryLoadCredentials always tries the .ecr pair
        /// first.
        /// </summary>
        private void DeleteOtherCredentialsFiles()
        {
            if (ENCRYPTION)
            {
                if (File.Exists(PathData.CredentialsDataFileCopy))
                    File.Delete(PathData.CredentialsDataFileCopy);

                if (File.Exists(PathData.CredentialsDataFile))
                    File.Delete(PathData.CredentialsDataFile);
            }
            else
            {
                if (File.Exists(PathData.CredentialsDataFileCopyEcr))
                    File.Delete(PathData.CredentialsDataFileCopyEcr);

                if (File.Exists(PathData.CredentialsDataFileEcr))
                    File.Delete(PathData.CredentialsDataFileEcr);
            }
        }
    }
}

/*
 * Persists two kinds of data for the DataManager singleton: a battle replay and a small set of
 * user flags. Replay data is filled in through OnCollectReplayDataToSave and written twice, as
 * plain XML and as a gzip-compressed BinaryFormatter .dat file. The .dat bytes are then handed to
 * Singleton.BattleManager and sent, and loading reads either that file or a byte array through a
 * binder that admits only list, primitive, string and game-assembly types. Temporary data is
 * loaded lazily from a main file, then its backup copy, then a built-in asset. It is exposed
 * through a viewer and a writer that share the current object, and saved either at once or after a
 * timer, copying the previous file to the backup first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using System.IO;
using static Usefull;
using File = System.IO.File;
using Ionic.Zlib;
using System.Diagnostics;
using ECryptoKey = Usefull.Crypto.ECryptoKey;

public partial class DataManager : BaseSingletonObject
{
    
    #region replay data

    public partial class ReplayDataManager
    {
        /// <summary>
        /// Subscribers receive the ReplayData about to be written and fill it in; they run before
        /// any file is written.
        /// </summary>
        public delegate void OnReplayDataToSaveHandler(ReplayData replayData);
        /// <summary>
        /// Initialised with an empty handler so the event can be raised with no subscribers and no
        /// null check.
        /// </summary>
        public event OnReplayDataToSaveHandler OnCollectReplayDataToSave = (a) => { };

        /// <summary>
        /// Root of a replay; the same object graph is written by XmlSerializer and by
        /// BinaryFormatter, so every type it reaches carries [Serializable].
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "replay", Namespace = "")]
        public class ReplayData
        {
            [XmlElement("castle")]
            public CastleData Castle;

            [XmlAttribute("enemyDisplayName")]
            public string EnemyDisplayName;

            [XmlAttribute("enemyID")]
            public string EnemyID;

			[XmlAttribute("enemyTrophies")]
			public int enemyTrphies;

			[XmlAttribute("userTrophies")]
			public int userTrphies;
			
            [XmlAttribute("framesCount")]
            public int FramesCount;

            [XmlAttribute("trophiesGained")]
            public int TrophiesGained;

            [XmlAttribute("starsGained")]
            public int StarsGained;

            [XmlAttribute("scoreCount")]
            public int ScoreCount;

            [XmlAttribute("goldToSteal")]
            public int GoldToSteal;

            [XmlAttribute("manaToSteal")]
            public int ManaToSteal;
			
            /// <summary>
            /// Each XmlArrayItem maps one concrete subclass to its own element name, which lets the
            /// list hold mixed event types and read them back as the right subclass; a new
            /// BasicEventLog subclass needs its own entry here.
            /// </summary>
            [XmlArray("eventsLog"), XmlArrayItem(Type = typeof(BasicEventLog), ElementName = "eventLog")]
            [XmlArrayItem(Type = typeof(ProjectileEventLog), ElementName = "eventProjectiles")]
            [XmlArrayItem(Type = typeof(LaserProjectileEventLog), ElementName = "eventLaserProjectile")]
            [XmlArrayItem(Type = typeof(ResourceEventLog), ElementName = "eventResources")]
            [XmlArrayItem(Type = typeof(ScoreChangeEventLog), ElementName = "eventScoreChange")]
            [XmlArrayItem(Type = typeof(ParticleEventLog), ElementName = "eventParticle")]
            [XmlArrayItem(Type = typeof(AttachedParticleEventLog), ElementName = "attachedEventParticle")]
            [XmlArrayItem(Type = typeof(SoundEventLog), ElementName = "soundEventLog")]
            public List<BasicEventLog> EventsLogList;
            
            [XmlElement("catapultReplay")]
            public CatapultReplay catapultReplay;
            
            [XmlArray("replayFrames")]
            public List<ReplayFramesData> ReplayFramesDataList;
            
            /// <summary>
            /// Defaults to "0.0"; the replay loaders below do not read or check it.
            /// </summary>
            [XmlAttribute("version")]
            public string version = "0.0";
        }

        [Serializable]
        public class CatapultReplay
        {
            [XmlArray("replayFrames")]
            public List<ReplayFrameWithHp> ReplayFramesDataList;
        }

        [Serializable]
        public class CastleData
        {
            [XmlArray("roomsList"), XmlArrayItem(Type = typeof(CastleRoomData), ElementName = "castleRoom")]
            public List<CastleRoomData> RoomsList;
        }

        [Serializable]
        public class CastleRoomData
        {
            [XmlAttribute("name")]
            public string Name;

            [XmlElement("position")]
            public Vector2Data Position;

            [XmlAttribute("roomType")]
            public string RoomType;

            [XmlAttribute("roomLevel")]
            public int RoomLevel;

            [XmlAttribute("isUnderConstruction")]
            public bool IsUnderConstruction;
        }

        [Serializable]
        public class ReplayFramesData
        {
            [XmlAttribute("objectId")]
            public string objectId;

            [XmlArray("framesList")]
            public List<ReplayFrame> FramesList;
        }

        /// <summary>
        /// One sampled transform of an object at a frame index, stored as unsigned 16-bit values.
        /// </summary>
        [Serializable]
        public class ReplayFrame
        {
            [XmlAttribute("frame")]
            public ushort frame;

            [XmlAttribute("posX")]
            public ushort positionX;

            [XmlAttribute("posY")]
            public ushort positionY;

            [XmlAttribute("rotZ")]
            public ushort rotationZ;
        }
        
        /// <summary>
        /// Same as ReplayFrame with an extra hp value; used by the catapult track and by projectile
        /// events.
        /// </summary>
        [Serializable]
        public class ReplayFrameWithHp
        {
            [XmlAttribute("frame")]
            public ushort frame;

            [XmlAttribute("posX")]
            public ushort positionX;

            [XmlAttribute("posY")]
            public ushort positionY;

            [XmlAttribute("rotZ")]
            public ushort rotationZ;

            [XmlAttribute("hp")]
            public ushort hp;
        }

        /// <summary>
        /// Base event with its type string and frame number; the subclasses add position,
        /// resources, score, particle or sound data.
        /// </summary>
        [Serializable]
        public class BasicEventLog
        {
            [XmlAttribute("eventType")]
            public string EventType;

            [XmlAttribute("frameNumber")]
            public int FrameNumber;
        }

        [Serializable]
        public class ResourceEventLog : BasicEventLog
        {
            [XmlAttribute("resourceMana")]
            public int ResourceMana;

            [XmlAttribute("resourceGold")]
            public int ResourceGold;

            [XmlAttribute("posX")]
            public float PosX;

            [XmlAttribute("posY")]
            public float PosY;

            [XmlAttribute("posZ")]
            public float PosZ;
        }

        [Serializable]
        public class ProjectileEventLog : BasicEventLog
        {
            [XmlAttribute("zPosition")]
            public float zPosition;

            [XmlArray("framesList")]
            public List<ReplayFrameWithHp> FramesList;
        }

        [Serializable]
        public class ScoreChangeEventLog : BasicEventLog
        {
            [XmlAttribute("score")]
            public int Score;
        }

        /// <summary>
        /// Extends the projectile event with an origin point in addition to the inherited frame
        /// track.
        /// </summary>
        [Serializable]
        public class LaserProjectileEventLog : ProjectileEventLog
        {
            [XmlAttribute("originPosX")]
            public float OriginPosX;

            [XmlAttribute("originPosY")]
            public float OriginPosY;

            [XmlAttribute("originPosZ")]
            public float OriginPosZ;
        }

        [Serializable]
        public class ParticleEventLog : BasicEventLog
        {
            [XmlAttribute("particleName")]
            public string ParticleName;

            [XmlAttribute("posX")]
            public float PosX;

            [XmlAttribute("posY")]
            public float PosY;

            [XmlAttribute("posZ")]
            public float PosZ;
        }

        [Serializable]
        public class AttachedParticleEventLog : BasicEventLog
        {
            [XmlAttribute("particleName")]
            public string ParticleName;

            [XmlAttribute("zPosition")]
            public float zPosition;

            [XmlArray("framesList")]
            public List<ReplayFrame> FramesList;
        }

        [Serializable]
        public class SoundEventLog : BasicEventLog
        {
            [XmlAttribute("soundName")]
            public string SoundName;
        }

        /// <summary>
        /// Resolves type names while reading binary replays. Names from the running assembly are
        /// pointed at its current full name so a different version still resolves, and types
        /// outside the allowed set throw.
        /// </summary>
        private sealed class AllowAllAssemblyVersionsDeserializationBinder : SerializationBinder
        {
            /// <summary>
            /// Cache keyed by type name only; each formatter below gets a fresh binder, so the
            /// cache lives for one serialize or deserialize call.
            /// </summary>
            private Dictionary<string, Type> typeDict = new Dictionary<string, Type>();

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = null;

                // A cache hit returns the type resolved earlier without rechecking the assembly
                // name.
                if (!typeDict.TryGetValue(typeName, out type))
                {
                    string fullassemname = Assembly.GetExecutingAssembly().FullName;
                    string assemname = fullassemname.Split(',')[0];

                    // A recorded assembly name that begins with the running assembly's simple name
                    // (the text before the first comma) is replaced by the full current name, so
                    // only that prefix has to match, not the version.
                    if (assemblyName.StartsWith(assemname))
                    {
                        assemblyName = fullassemname;
                    }   

                    // Type.GetType returns null rather than throwing when the name does not
                    // resolve, and the next check turns that into a SerializationException.
                    type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));

                    if (type == null || !IsReplayType(type))
                        throw new SerializationException("Unexpected type in replay data: " + typeName);

                    // Only types that passed the check are cached, so a rejected name throws again
                    // on every request.
                    typeDict.Add(typeName, type);

                    return type;
                }

                return type;
            }

            /// <summary>
            /// Decides which types may appear in a replay stream. ReplayFrame[] recurses to
            /// ReplayFrame, which is in the game assembly, and passes. List&lt;ReplayFrame&gt;
            /// passes as List&lt;&gt; with an allowed argument. Dictionary&lt;string, int&gt; fails
            /// because its definition is neither List&lt;&gt; nor from the game assembly.
            /// </summary>
            private static bool IsReplayType(Type type)
            {
                if (type.IsArray)
                    return IsReplayType(type.GetElementType());

                Assembly gameAssembly = typeof(ReplayData).Assembly;

                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    // A generic definition passes if it is List<> or is declared in the game
                    // assembly; its type arguments are still checked one by one.
                    if (definition != typeof(List<>) && definition.Assembly != gameAssembly)
                        return false;

                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsReplayType(argument))
                            return false;
                    }

                    return true;
                }

                // Non-generic, non-array types pass if they are primitive, string, or declared in
                // the assembly that holds ReplayData.
                return type.IsPrimitive || type == typeof(string) || type.Assembly == gameAssembly;
            }
        }

        /// <summary>
        /// Starts as an empty ReplayData so Data is usable before any load; the loaders may replace
        /// it with null.
        /// </summary>
        private ReplayData _replayData = new ReplayData();
        public ReplayData Data { get { return _replayData; } private set { _replayData = value; } }

        public ReplayDataManager()
        {
        }

        /// <summary>
        /// Replaces the current data with the contents of the .dat file; if the file is missing,
        /// both Data and the return value are null.
        /// </summary>
        public ReplayData LoadReplayData()
        {
            _replayData = LoadCachedReplayData(GetReplayFilePath());
            return _replayData;
        }

        /// <summary>
        /// Reads the same gzip-compressed binary format that PrepareReplayFileToSend takes off
        /// disk, so bytes from a sent replay load here.
        /// </summary>
        public ReplayData LoadReplayDataFromByteArray(byte[] array)
        {
            _replayData = DeserializeFromByteArray(array);
            return _replayData;
        }

        /// <summary>
        /// Recreates an empty ReplayData if a load left the field null, then writes it and lets
        /// subscribers collect data into it.
        /// </summary>
        public void SaveReplayData()
        {
            if (_replayData == null)
                _replayData = new ReplayData();

            SaveReplayDataInternal(Data);
        }

        /// <summary>
        /// Order matters: subscribers fill the object before anything is written, and
        /// PrepareReplayFileToSend reads the .dat file that SerializeToBinary has just written.
        /// </summary>
        private void SaveReplayDataInternal(ReplayData replayDataToSave, bool collectData = true)
        {
            if (!System.IO.Directory.Exists(PathData.ReplayPath))
                Usefull.Directory.CreateDirectory(PathData.ReplayPath);

            string replayFilePath = GetReplayFilePath();

            if (collectData)
                OnCollectReplayDataToSave(replayDataToSave);
            
            // The XML copy is written unencrypted beside the binary file; only the .dat file is
            // sent.
            XMLSerializer.SerializeToXML(replayDataToSave,replayFilePath + ".xml",ECryptoKey.NO_ENCRYPTION);
            
            SerializeToBinary(replayFilePath + ".dat", replayDataToSave);

            PrepareReplayFileToSend();
        }
        
        /// <summary>
        /// Reads the whole .dat file into memory, stores the bytes on the battle manager, then asks
        /// it to send them.
        /// </summary>
        private void PrepareReplayFileToSend()
        {
            string replayFilePath = GetReplayFilePath();
            
            // FileShare.None keeps other handles from opening the file while it is copied into the
            // array.
            using (FileStream fileStream = new FileStream(replayFilePath + ".dat", FileMode.Open, FileAccess.Read, FileShare.None))
            {
                byte[] array = new byte[fileStream.Length];
                fileStream.Read(array, 0, (int)fileStream.Length);
                fileStream.Flush();
                fileStream.Close();
                Singleton.BattleManager.bReplay = array;
            }
            Singleton.BattleManager.SendReplay();
        }

        private T DeserializeFromXMLString<T>(string xmlStringToDeserialize) where T : class
        {
            return XMLSerializer.DeserializeFromXMLString<T>(xmlStringToDeserialize, ECryptoKey.NO_ENCRYPTION);
        }

        /// <summary>
        /// Returns null when the file is missing. DeserializeFromBinary rethrows decoding errors,
        /// so the delete below runs only when the stream decoded to null.
        /// </summary>
        private ReplayData LoadCachedReplayData(string path)
        {
            ReplayData outReplayData = null;

            if (File.Exists(path + ".dat"))
            {
                // Times the load for the debug log only.
                Stopwatch d = new Stopwatch();
                d.Start();
                outReplayData = DeserializeFromBinary(path + ".dat");
                DebugUtils.Log("replay load time: " + d.ElapsedMilliseconds + " ms");
                if (outReplayData == null)
                    File.Delete(path + ".dat");
            }

            return outReplayData;
        }

        private string GetReplayFilePath()
        {
            return PathData.ReplayDataFilePath;
        }

        /// <summary>
        /// FileMode.Create truncates any earlier replay. The formatter writes into the gzip stream,
        /// so the file holds only compressed bytes.
        /// </summary>
        private void SerializeToBinary(string path, ReplayData data)
        {
            using (FileStream fileToSave = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            using (GZipStream gZipToCompress = new GZipStream(fileToSave, CompressionMode.Compress))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                formatter.Binder = new AllowAllAssemblyVersionsDeserializationBinder();
                try
                {
                    formatter.Serialize(gZipToCompress, data);
                }
                catch (SerializationException e)
                {
                    // Logged, then rethrown, so SaveReplayDataInternal stops before
                    // PrepareReplayFileToSend runs.
                    DebugUtils.LogError("Failed to serialize. Reason: " + e.Message);
                    throw;
                }
                finally
                {
                    // The gzip stream is closed before the file so its remaining compressed data
                    // and trailer reach the file first.
                    gZipToCompress.Close();
                    fileToSave.Close();
                }
            }
        }

        /// <summary>
        /// Inverse of SerializeToBinary: it decompresses and decodes, and the binder limits which
        /// types the stream may name.
        /// </summary>
        private ReplayData DeserializeFromBinary(string path)
        {
            ReplayData outData = null;

            using (FileStream fileToLoad = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
            using (GZipStream gZipToDecompress = new GZipStream(fileToLoad, CompressionMode.Decompress))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                formatter.Binder = new AllowAllAssemblyVersionsDeserializationBinder();
                try
                {
                    // The cast throws InvalidCastException, which this catch does not log, if the
                    // root object is another allowed type.
                    outData = (ReplayData)formatter.DeserializeAnyVersion(gZipToDecompress);
                }
                catch (SerializationException e)
                {
                    DebugUtils.LogError("Failed to deserialize. Reason: " + e.Message);
                    throw;
                }
                finally
                {
                    gZipToDecompress.Close();
                    fileToLoad.Close();
                }
            }

            return outData;
        }

        /// <summary>
        /// Same as DeserializeFromBinary but reads from an in-memory array, such as the bytes
        /// PrepareReplayFileToSend produces.
        /// </summary>
        private ReplayData DeserializeFromByteArray(byte[] array)
        {
            ReplayData outData = null;

            using (MemoryStream memStream = new MemoryStream(array))
            using (GZipStream gZipToDecompress = new GZipStream(memStream, CompressionMode.Decompress))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                formatter.Binder = new AllowAllAssemblyVersionsDeserializationBinder();
                try
                {
                    outData = (ReplayData)formatter.DeserializeAnyVersion(gZipToDecompress);
                }
                catch (SerializationException e)
                {
                    DebugUtils.LogError("Failed to deserialize. Reason: " + e.Message);
                    throw;
                }
                finally
                {
                    gZipToDecompress.Close();
                    memStream.Close();
                }
            }

            return outData;
        }
    }
    #endregion

    #region temporary data

    /// <summary>
    /// Holds the current TemporaryData, loads it with fallbacks, and saves it with a backup copy.
    /// </summary>
    public class TemporaryDataManager
    {
        /// <summary>
        /// Raised only by InstallTemporary after a replacement; lazy loading and the default
        /// install do not raise it.
        /// </summary>
        public delegate void OnTemporaryDataRefreshHandler(TemporaryData temporaryData);
        public event OnTemporaryDataRefreshHandler OnTemporaryDataRefresh = (a) => { };

        /// <summary>
        /// Lets subscribers write their values into the object just before it is serialized;
        /// skipped when collectData is false.
        /// </summary>
        public delegate void OnTemporaryDataToSaveHandler(TemporaryData temporaryData);
        public event OnTemporaryDataToSaveHandler OnCollectTemporaryDataToSave = (a) => { };


        /// <summary>
        /// Each value sits in a ValueWrap, so a missing element leaves its field null and the
        /// matching viewer or writer call throws.
        /// </summary>
        [XmlRoot(ElementName = "temporary", Namespace = "")]
        public class TemporaryData
        {
            [XmlElement("shouldInventoryMarkBeDisplayed")]
            public ValueWrap<bool> ShouldInventoryMarkBeDisplayed;

            // add xml element as your needs
            // delete unused xml element from temporary file

            [XmlElement("lastDefeatedUserId")]
            public ValueWrap<string> LastDefeatedUserId;

            [XmlElement("defenceNotificationAlert")]
            public ValueWrap<bool> DefenceNotificationAlert;
            
            [XmlElement("achivHomeAccomplishedPopupSeen")]
            public ValueWrap<bool> AchivHomeAccomplishedPopupSeen;

            [XmlElement("myLastSavedTrophiesCount")]
			public ValueWrap<int> myLastSavedTrophiesCount;

            [XmlElement("muteMusic")]
            public ValueWrap<bool> MuteMusic;

            [XmlElement("muteSFX")]
            public ValueWrap<bool> MuteSFX;

            [XmlElement("askUserToRateThisApp")]
            public ValueWrap<bool> AskUserToRateThisApp;

            [XmlElement("askUserToRateThisAppCounter")]
            public ValueWrap<int> AskUserToRateThisAppCounter;

			/// <summary>
			/// Checked against TEMPORARY_DATA_VERSION on load and rewritten to it, so "0.0" becomes
			/// "1".
			/// </summary>
			[XmlAttribute("version")]
			public string version = "0.0";
        }

        /// <summary>
        /// Read-only access to the current TemporaryData; the Data setter swaps the reference, so
        /// the viewer always reads the latest object.
        /// </summary>
        public class TemporaryDataViewer
        {
            private TemporaryData _temporaryRawData;

            /// <summary>
            /// The manager creates it with null, so every getter throws until Data is first set.
            /// </summary>
            public TemporaryDataViewer(TemporaryData temporaryRawData)
            {
                RefreshReferences(temporaryRawData);
            }

            public void RefreshReferences(TemporaryData temporaryRawData)
            {
                _temporaryRawData = temporaryRawData;
            }

            public bool ShouldShowInventoryNewItemsMark()
            {
                return _temporaryRawData.ShouldInventoryMarkBeDisplayed.Value;
            }

            public string GetLastDefeatedUserId()
            {
				return _temporaryRawData.LastDefeatedUserId.Value;
            }

            public bool IsThereDefenceNotificationToPopup()
            {
                return _temporaryRawData.DefenceNotificationAlert.Value;
            }
            
            public bool WasAccomplishedPopupShown()
            {
                return _temporaryRawData.AchivHomeAccomplishedPopupSeen.Value;
            }
            
            public int GetLastSavedTrophiesCount()
            {
                return _temporaryRawData.myLastSavedTrophiesCount.Value;
            }

            public bool IsMusicMuted()
            {
                return _temporaryRawData.MuteMusic.Value;
            }

            public bool IsSFXMuted()
            {
                return _temporaryRawData.MuteSFX.Value;
            }

            public bool AskUserToRateThisApp()
            {
                return _temporaryRawData.AskUserToRateThisApp.Value;
            }

            public int GetAskUserToRateThisAppCounter()
            {
                return _temporaryRawData.AskUserToRateThisAppCounter.Value;
            }
        }

        /// <summary>
        /// Write access to the same object the viewer reads; changes stay in memory until a save
        /// method runs.
        /// </summary>
        public class TemporaryDataWriter
        {
            private TemporaryData _temporaryRawData;

            public TemporaryDataWriter(TemporaryData temporaryRawData)
            {
                RefreshReferences(temporaryRawData);
            }

            public void RefreshReferences(TemporaryData temporaryRawData)
            {
                _temporaryRawData = temporaryRawData;
            }

            public void SetInventoryNewInventoryItemMarkToShow(bool shouldShow)
            {
                _temporaryRawData.ShouldInventoryMarkBeDisplayed.Value = shouldShow;
            }

            public void SetLastDefeatedUserId(string userId)
            {
                _temporaryRawData.LastDefeatedUserId.Value = userId;
            }
            
            public void SetDefenceNotificationAlert(bool isNotificationAvailable)
            {
                _temporaryRawData.DefenceNotificationAlert.Value = isNotificationAvailable;
            }
            
            public void WasAccomplishedPopupShown(bool value)
            {
                _temporaryRawData.AchivHomeAccomplishedPopupSeen.Value = value;
            }
            
            public void SetTrophiesCountInTempData(int value)
            {
                _temporaryRawData.myLastSavedTrophiesCount.Value = value;
            }

            public void SetMusicMuted(bool value)
            {
                _temporaryRawData.MuteMusic.Value = value;
            }

            public void SetSFXMuted(bool value)
            {
                _temporaryRawData.MuteSFX.Value = value;
            }

            public void SetAskUserToRateThisApp(bool value)
            {
                _temporaryRawData.AskUserToRateThisApp.Value = value;
            }

            /// <summary>
            /// Adds to the stored counter rather than setting it: 2 with value 1 becomes 3, and a
            /// negative value lowers it.
            /// </summary>
            public void IncreaseAskUserToRateThisAppCounter(int value)
            {
                _temporaryRawData.AskUserToRateThisAppCounter.Value += value;
            }
        }

        /// <summary>
        /// Delay handed to the save timer by SaveTemporaryData.
        /// </summary>
        private const int SAVE_DELAY = 1;
		/// <summary>
		/// Highest saved version accepted on load; also the version written back into loaded data.
		/// </summary>
		public const float TEMPORARY_DATA_VERSION = 1f;
        private Timer _saveDelayTimer = new Timer();
        private TemporaryDataViewer _temporaryDataViewer = new TemporaryDataViewer(null);
        private TemporaryDataWriter _temporaryDataWriter = new TemporaryDataWriter(null);

        private TemporaryData _temporaryData;
        /// <summary>
        /// Fixed at construction; it chooses both the file paths and whether the saved text is
        /// encrypted.
        /// </summary>
        private readonly ECryptoKey CRYPTO_KEY = GetCryptoKey();

        public TemporaryDataManager()
        {
            // Paired with the unsubscribe in the finalizer.
            _saveDelayTimer.OnTimeElapsed += OnSaveTimeElapsed;
        }

        /// <summary>
        /// Runs after each save. With no encryption it removes the encrypted file so only the plain
        /// file remains; otherwise it does nothing.
        /// </summary>
        private void CleanupOtherTemporaryFiles()
        {
            if (CRYPTO_KEY != ECryptoKey.NO_ENCRYPTION)
                return;

            File.Delete(PathData.TemporaryDataFilePathEcr);
        }

        /// <summary>
        /// Encrypted and plain modes use separate main and backup paths, so a change of key never
        /// reads a file written in the other format.
        /// </summary>
        private string GetTemporaryFilePath()
        {
            if (CRYPTO_KEY != ECryptoKey.NO_ENCRYPTION)
                return PathData.TemporaryDataFilePathEcr;

            return PathData.TemporaryDataFilePath;
        }

        private string GetTemporaryFileCopyPath()
        {
            if (CRYPTO_KEY != ECryptoKey.NO_ENCRYPTION)
                return PathData.TemporaryDataCopyFilePathEcr;

            return PathData.TemporaryDataCopyFilePath;
        }

        private static ECryptoKey GetCryptoKey()
        {
            return ECryptoKey.DEFAULT_KEY;
        }

        /// <summary>
        /// Writes the built-in defaults with collectData false so subscribers cannot overwrite
        /// them, and raises no refresh event.
        /// </summary>
        public void InstallDefaultTemporary()
        {
            TemporaryData defaultTemporaryData = LoadTemporaryDefaultData();

            ReplaceTemporaryData(defaultTemporaryData);
            SaveTemporaryDataInternal(defaultTemporaryData, false);
        }

        /// <summary>
        /// Ignores null and the object already installed; otherwise installs it, notifies refresh
        /// subscribers, then saves with collection.
        /// </summary>
        public void InstallTemporary(TemporaryData temporaryToInstall)
        {
            if (temporaryToInstall == null)
                return;

            if (temporaryToInstall == Data)
                return;

            ReplaceTemporaryData(temporaryToInstall);
            OnTemporaryDataRefresh(Data);
            SaveTemporaryDataInternal(temporaryToInstall);
        }

        private void ReplaceTemporaryData(TemporaryData newTemporaryData)
        {
            Data = newTemporaryData;
        }

        /// <summary>
        /// Reads the whole file as text and, when a key is set, decrypts it from Base64; the result
        /// is XML for DeserializeFromXMLString.
        /// </summary>
        private string LoadTemporaryCachedDataXMLString(string path, ECryptoKey cryptoKey)
        {
            string cachedTemporaryDataEncr = File.ReadAllText(path);
            if (cryptoKey != ECryptoKey.NO_ENCRYPTION)
            {
                cachedTemporaryDataEncr = DecryptTemporaryString(cachedTemporaryDataEncr);
            }

            return cachedTemporaryDataEncr;
        }

        private string DecryptTemporaryString(string temporaryToDecrypt)
        {
            string decryptedTemporary = string.Empty;
            // The boolean result is not checked; the method returns whatever the out parameter
            // holds after the call.
            Crypto.TryDecryptFromBase64String(temporaryToDecrypt, CRYPTO_KEY, out decryptedTemporary);

            return decryptedTemporary;
        }

        private T DeserializeFromXMLString<T>(string xmlStringToDeserialize) where T : class
        {
            return XMLSerializer.DeserializeFromXMLString<T>(xmlStringToDeserialize, ECryptoKey.NO_ENCRYPTION);
        }

        /// <summary>
        /// Returns null for a missing file. A file that yields null, including one with a newer
        /// version, is deleted, so the next save cannot copy it over the backup.
        /// </summary>
        private TemporaryData LoadTemporaryCachedData(string path, ECryptoKey cryptoKey)
        {
            string temporaryDataDecrypted = null;
            TemporaryData outTemporaryData = null;
            if (File.Exists(path))
            {
                temporaryDataDecrypted = LoadTemporaryCachedDataXMLString(path, cryptoKey);
                outTemporaryData = ConvertTemporaryToNewestVersion(temporaryDataDecrypted);
                if (outTemporaryData == null)
                    File.Delete(path);
            }

            return outTemporaryData;
        }

        /// <summary>
        /// Reads the TemporaryData shipped as an unencrypted text asset; it is the last load
        /// fallback and the source for InstallDefaultTemporary.
        /// </summary>
        private TemporaryData LoadTemporaryDefaultData()
        {
            string temporaryDataPath = PathData.TemporaryDataBuildInFilePath;
            TemporaryData buildinTemporaryData = XMLSerializer.DeserializeFromXMLTextAsset<TemporaryData>(temporaryDataPath, ECryptoKey.NO_ENCRYPTION);

            float ts = float.Parse(buildinTemporaryData.version);

            return buildinTemporaryData;
        }

        /// <summary>
        /// Does nothing once Data is set. Otherwise it tries the main file, then the backup copy,
        /// then the built-in asset, and saves the result so a readable main file exists afterwards.
        /// </summary>
        public void LazyLoadTemporaryData()
        {
            if (Data == null)
            {
                TemporaryData loadedTemporary = LoadTemporaryCachedData(GetTemporaryFilePath(), CRYPTO_KEY);

                if (loadedTemporary == null)
                {
                    loadedTemporary = LoadTemporaryCachedData(GetTemporaryFileCopyPath(), CRYPTO_KEY);
                }

                if (loadedTemporary == null)
                {
                    loadedTemporary = LoadTemporaryDefaultData();
                }

                Data = loadedTemporary;

                // If the main file was deleted as unreadable it no longer exists, so this save
                // skips the backup copy and the backup just loaded stays intact.
                SaveTemporaryDataInternal(Data);
            }
        }

        /// <summary>
        /// Removes the handler added in the constructor.
        /// </summary>
        ~TemporaryDataManager()
        {
            _saveDelayTimer.OnTimeElapsed -= OnSaveTimeElapsed;
        }

        /// <summary>
        /// Creates the folder on first use, copies the current main file to the backup path, lets
        /// subscribers add their data, then writes the main file with the manager's key.
        /// </summary>
        private void SaveTemporaryDataInternal(TemporaryData temporaryDataToSave, bool collectData = true)
        {
            if (!System.IO.Directory.Exists(PathData.TemporaryPath))
                Usefull.Directory.CreateDirectory(PathData.TemporaryPath);

            string temporaryFilePath = GetTemporaryFilePath();
            string temporaryFileCopyPath = GetTemporaryFileCopyPath();

            // backup saved file
            if (File.Exists(temporaryFilePath))
            {
                // Overwrites the previous backup, which then holds the last save before this one;
                // LazyLoadTemporaryData reads it when the main file yields no data.
                File.Copy(temporaryFilePath, temporaryFileCopyPath, true);
            }

            if (collectData)
                OnCollectTemporaryDataToSave(temporaryDataToSave);

            XMLSerializer.SerializeToXML(temporaryDataToSave, temporaryFilePath, CRYPTO_KEY);
            CleanupOtherTemporaryFiles();
        }

        /// <summary>
        /// Saves at once without the timer; a timer that is already running still saves again when
        /// it fires.
        /// </summary>
        public void SaveImmediatelyTemporaryData()
        {
            SaveTemporaryDataInternal(Data);
        }

        /// <summary>
        /// Starts the timer only when it is idle, so repeated calls within the delay lead to one
        /// save of whatever Data holds when it fires.
        /// </summary>
        public void SaveTemporaryData()
        {
            if (!_saveDelayTimer.IsTimerRunning)
                _saveDelayTimer.Start(SAVE_DELAY);
        }

        private void OnSaveTimeElapsed()
        {
            SaveTemporaryDataInternal(Data);
        }

        /// <summary>
        /// Returns null when the XML does not deserialize or its version is above
        /// TEMPORARY_DATA_VERSION. "0.0" parses to 0, is not above 1, and is rewritten as "1";
        /// "2.0" returns null.
        /// </summary>
        private TemporaryData ConvertTemporaryToNewestVersion(string temporaryDataDecryptedXMLString)
        {
            TemporaryData outTemporaryData = DeserializeFromXMLString<TemporaryData>(temporaryDataDecryptedXMLString);

            if (outTemporaryData == null) return null;

            // float.Parse uses the current culture and throws on text it cannot parse.
            float savedVersion = float.Parse(outTemporaryData.version);

            if (savedVersion > TEMPORARY_DATA_VERSION) return null;

            outTemporaryData.version = TEMPORARY_DATA_VERSION.ToString();
            return outTemporaryData;
        }

        public TemporaryDataViewer Viewer { get { return _temporaryDataViewer; } }
        public TemporaryDataWriter Writer { get { return _temporaryDataWriter; } }

        /// <summary>
        /// The setter keeps Viewer and Writer on the same object as Data; it is private, so
        /// replacement goes through loading or installing.
        /// </summary>
        public TemporaryData Data
        {
            get
            {
                return _temporaryData;
            }

            private set
            {
                _temporaryData = value;
                Viewer.RefreshReferences(_temporaryData);
                Writer.RefreshReferences(_temporaryData);
            }
        }
    }
    #endregion
    
}

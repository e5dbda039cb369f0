/*
 * Stores and restores the player's account credentials in a Play Games Services saved-game
 * snapshot through the Prime31 plugin, serialized with BinaryFormatter. Synchronize chains the
 * steps: it authenticates, loads the snapshot on success, and, if the stored user ID differs from
 * the current one, asks the player whether to switch to it, restarting the application start scene
 * on yes. A failed or empty load saves the current credentials instead. Each plugin callback
 * removes both its success and failure handlers, so a request's handlers run once, and every
 * subscription removes first so repeated calls attach one copy. Loaded values wait in the static
 * _snapshotCreds until ReadCredentials pushes them into DataManager.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Prime31;
using System;

public class SnapshotHelper 
{
	/// <summary>
	/// BinaryFormatter only serializes types carrying this attribute; these five fields are exactly
	/// what is written to and read from the snapshot.
	/// </summary>
	[Serializable]
	public struct Credentials
	{
		public string username;
		public string password;
		public string userID;
		public bool facebookUser;
		public bool isSecuredUser;
	}
	
	private sealed class CredentialsBinder : SerializationBinder
	{
		/// <summary>
		/// Resolves only the Credentials type, by full name and regardless of assembly name; any
		/// other type named in the stream throws, which ends the whole deserialization.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName == typeof(Credentials).FullName)
			{
				return typeof(Credentials);
			}
			throw new SerializationException("Unexpected type in snapshot: " + typeName);
		}
	}
	
	/// <summary>
	/// One fixed name shared by save, load and delete, so all three act on the same snapshot slot.
	/// </summary>
	private static string snapshotName = "snapshot_production";
	/// <summary>
	/// Holds the last successfully deserialized snapshot; until a load with data succeeds it keeps
	/// default values (null strings, false flags).
	/// </summary>
	private static Credentials _snapshotCreds = new Credentials();
	
	public static void ClearSnapshot()
	{
		PlayGameServices.deleteSnapshot(snapshotName);
	}
	
    public static void LogInUser()
    {
        GPGManager.authenticationSucceededEvent -= AuthenticationSuccess;
        GPGManager.authenticationSucceededEvent += AuthenticationSuccess;
		
		GPGManager.authenticationFailedEvent -= AuthenticationFailed;
		GPGManager.authenticationFailedEvent += AuthenticationFailed;
		
        PlayGameServices.authenticate();
    }
	
	public static void SaveCredentials()
	{
        GPGManager.saveSnapshotFailedEvent -= SnapshotSaveFailed;
        GPGManager.saveSnapshotFailedEvent += SnapshotSaveFailed;

		GPGManager.saveSnapshotSucceededEvent -= SnapshotSaveSuccess;
        GPGManager.saveSnapshotSucceededEvent += SnapshotSaveSuccess;
		
		Credentials creds = new Credentials();
		creds.facebookUser = Singleton.DataManager.Credentials.isFacebookUser;
		creds.isSecuredUser = Singleton.DataManager.Credentials.IsSecured;
		creds.password = Singleton.DataManager.Credentials.Password;
		creds.username = Singleton.DataManager.Credentials.Name;
		creds.userID = Singleton.DataManager.Credentials.Id;
		
		string desc = "CastleRevenge user: " + Singleton.DataManager.Credentials.Name + " saved castle";
        // LongestPlaytime is the policy the service applies when two versions of this snapshot
        // conflict.
        PlayGameServices.saveSnapshot(snapshotName, true, SerializeCredentials(creds), desc, GPGSnapshotConflictPolicy.LongestPlaytime);
	}
	
	public static void LoadCredentials()
	{
		GPGManager.loadSnapshotSucceededEvent -= loadSnapshotSuccess;
        GPGManager.loadSnapshotSucceededEvent += loadSnapshotSuccess;
		
		GPGManager.loadSnapshotFailedEvent -= loadSnapshotFail;
        GPGManager.loadSnapshotFailedEvent += loadSnapshotFail;
        PlayGameServices.loadSnapshot( snapshotName);
	}
	
	public static void ReadCredentials()
	{
		// Call only after a successful load; before that, the default struct's null strings and
		// false flag are what get written.
		Singleton.DataManager.Credentials.SaveCloudCredentials(_snapshotCreds.userID, _snapshotCreds.username, string.Empty, _snapshotCreds.password, 
			_snapshotCreds.isSecuredUser, string.Empty);
        DebugUtils.Log("Snapshot credentials successful read!");
	}
	
	/// <summary>
	/// Initialized with empty delegates, so invoking them never hits null, even after every real
	/// handler has been removed.
	/// </summary>
	public static GoogleUserLoginEvent OnUserLoginEvent = delegate(bool a) {};
	public static GoogleSnapshotLoadedEvent OnSnapshotLoadedEvent = delegate(bool a) {};
	
	public delegate void GoogleSnapshotLoadedEvent(bool result);
	public delegate void GoogleUserLoginEvent(bool result);

	public static void Synchronize()
	{
		DebugUtils.Log("google credentials synchro!");
		OnUserLoginEvent -= SyncLoginEvent;
		OnUserLoginEvent += SyncLoginEvent;
		
		LogInUser();
	}

	private static byte[] SerializeCredentials(Credentials creds)
	{
        byte[] serializedDataPieces = null;
        BinaryFormatter bf = new BinaryFormatter();
        using (MemoryStream ms = new MemoryStream())
        {
            bf.Serialize(ms, creds);
            serializedDataPieces = ms.ToArray();
        }

        return serializedDataPieces;
	}

    private static Credentials DeserializeCredentials(byte[] data)
    {
        Credentials creds;
        BinaryFormatter bf = new BinaryFormatter();
        // The binder must be set before Deserialize so type resolution goes through
        // CredentialsBinder; a malformed stream or foreign type throws out of loadSnapshotSuccess.
        bf.Binder = new CredentialsBinder();
        using (MemoryStream ms = new MemoryStream(data))
        {
            creds = (Credentials)bf.Deserialize(ms);
        }
        return creds;
    }
	
	private static void loadSnapshotFail(string failReason)
	{
		DebugUtils.Log("Snapshot load fail. Reason: " + failReason);
		
		GPGManager.loadSnapshotFailedEvent -= loadSnapshotFail;
        GPGManager.loadSnapshotSucceededEvent -= loadSnapshotSuccess;

		OnSnapshotLoadedEvent(false);
	}
	
	private static void loadSnapshotSuccess(GPGSnapshot snapshot)
	{
		// A successful load with null or zero-length data means nothing was saved yet; it is
		// reported as false, so Synchronize falls back to saving.
		if(snapshot.snapshotData != null && snapshot.snapshotData.Length > 0)
		{
			_snapshotCreds = DeserializeCredentials(snapshot.snapshotData);
            DebugUtils.Log("Snapshot load success!");
			OnSnapshotLoadedEvent(true);
		}
		else
		{
			DebugUtils.Log("Snapshot load success, but no data available!");
			OnSnapshotLoadedEvent(false);
		}
		
		GPGManager.loadSnapshotFailedEvent -= loadSnapshotFail;
        GPGManager.loadSnapshotSucceededEvent -= loadSnapshotSuccess;
	}
	
	private static void SnapshotSaveFailed(string reason)
	{
        GPGManager.saveSnapshotFailedEvent -= SnapshotSaveFailed;
        GPGManager.saveSnapshotSucceededEvent -= SnapshotSaveSuccess;
		
		DebugUtils.Log("Snapshot save failed! Reason: " + reason);
		
		// Save failures are reported on the load-result event with false.
		OnSnapshotLoadedEvent(false);
	}
	
	private static void SnapshotSaveSuccess()
	{
        GPGManager.saveSnapshotFailedEvent -= SnapshotSaveFailed;
        GPGManager.saveSnapshotSucceededEvent -= SnapshotSaveSuccess;
		
		DebugUtils.Log("google snap saved!");
	}
	
	private static void AuthenticationSuccess(string userID)
	{
		GPGManager.authenticationSucceededEvent -= AuthenticationSuccess;
		GPGManager.authenticationFailedEvent -= AuthenticationFailed;

		DebugUtils.Log("google user " + userID + " logged in!");
		OnUserLoginEvent(true);
	}
	
	private static void AuthenticationFailed(string reason)
	{
		GPGManager.authenticationSucceededEvent -= AuthenticationSuccess;
		GPGManager.authenticationFailedEvent -= AuthenticationFailed;
		
		DebugUtils.Log("google user login failed! Reason: " + reason);
		OnUserLoginEvent(false);
	}
	
	private static void SyncLoginEvent(bool result)
	{
		// One-shot: detaches itself before acting, so a later login elsewhere does not restart the
		// sync chain.
		OnUserLoginEvent -= SyncLoginEvent;
		
		if(result)
		{
			DebugUtils.Log("Sync login succeded!");
			OnSnapshotLoadedEvent -= SyncSnapshotLoadedEvent;
			OnSnapshotLoadedEvent += SyncSnapshotLoadedEvent;
			LoadCredentials();
		}
		else
		{
			DebugUtils.Log("Sync login failed!");
		}
	}
	
	private static void SyncSnapshotLoadedEvent(bool result)
	{
		OnSnapshotLoadedEvent -= SyncSnapshotLoadedEvent;
		
		if(result)
		{
			DebugUtils.Log("Sync snapshot load succeded!");
			
			// Equal IDs mean the device already uses the stored account; only a different ID
			// prompts the player.
			if(_snapshotCreds.userID != Singleton.DataManager.Credentials.Id)
			{
				// Declared as null first so the anonymous method can refer to its own variable and
				// unsubscribe itself after the answer.
				MessagePopup.YesNoChoosen AskIfYouWantToLoadFromSave = null;
				AskIfYouWantToLoadFromSave = delegate(bool bResult)  
				{	
					if(bResult)	
					{
						ReadCredentials();
						Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_APPLICATION_START);
					}
					
					// Unsubscribes on both yes and no, so this handler does not fire for later
					// message popups.
					if((Singleton.GuiManager.Popups != null))
					{
						Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= AskIfYouWantToLoadFromSave;
					}
				};
				
				// Subscribed before the popup is shown, so the player's answer reaches this
				// handler.
				Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += AskIfYouWantToLoadFromSave;
				
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP, 
					new MessagePopup.MessageParams
					( 	
						MessagePopup.EMenuMassage.MESSAGE_CUSTOM,
						MessagePopup.EMessegeType.MESSAGE_QUESTION,
						Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_32"),
						Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_17")
					)
				);
			}
			else
			{
				DebugUtils.Log("Sync snapshot: user id matches credentials! Nothing to do!");
			}
		}
		else
		{
			DebugUtils.Log("Sync snapshot load failed! Saving new snapshot!");
			// A failed or empty load uploads the current credentials, creating the snapshot for
			// later syncs.
			SaveCredentials();
		}
	}
}

/*
 * Stores login credentials in P31Prefs under fixed keys and reads them back when the key-value
 * store reports a change. SaveCredentials writes four keys and then synchronizes.
 * keyValueStoreDidChangeEvent calls ReadCredetnials, which needs the user, password and id keys to
 * be present. It passes the stored credentials to DataManager only when the stored username
 * differs from the current one. TimerEnd detaches itself from the shared timer and clears
 * DuringSync.
 */
using System.Collections.Generic;
using Prime31;

public class iCloudHelper
{
	public struct Credentials
	{
		public string username;
		public string password;
		public string userID;
		public bool facebookUser;
		public bool isSecuredUser;
	}

	#region fields
	public static bool DuringSync{get; private set;}

	private const float ICLOUD_TIMEOUT = 5.0f;

	private static string userKey = "user_production";
	private static string idKey = "id_production";
	private static string passKey = "pass_production";
	private static string isSecuredKey = "isSecured_production";

	private static Timer.OnTimeElapsedHandler tm;

	private static Timer timer = new Timer();
	#endregion

	#region public methods

	/// <summary>
	/// Clears iCloud keys from P31Prefs.
	/// </summary>
	public static void ClearICloudKeys()
	{
		// Removes all four keys, including the secured flag, which HasCredentials does not check.
		P31Prefs.removeObjectForKey(userKey);
		P31Prefs.removeObjectForKey(idKey);
		P31Prefs.removeObjectForKey(passKey);
		P31Prefs.removeObjectForKey(isSecuredKey);
	}

	/// <summary>
	/// Saves the login and password to iCloud.
	/// </summary>
	public static void SaveCredentials(string username, string password, string id, bool isFacebookUser, bool isSecuredUser)
	{
		P31Prefs.setString(userKey, username);
		P31Prefs.setString(passKey, password);
		P31Prefs.setString(idKey, id);
		P31Prefs.setBool(isSecuredKey, isSecuredUser);
		P31Prefs.synchronize();

	 	DebugUtils.Log("iCloud credentials saved!");
	}

	/// <summary>
	/// Synchronize user's data with iCloud.
	/// </summary>
	public static void Synchronize()
	{		
		DebugUtils.Log("iCloud credentials synchro!");

		// Returns early when DataManager already has both an id and a name; if either one is
		// empty, the method carries on.
		if (!string.IsNullOrEmpty(Singleton.DataManager.Credentials.Id) && !string.IsNullOrEmpty(Singleton.DataManager.Credentials.Name))
		{
			DebugUtils.Log("iCloud credentials won't be loaded!");

			return;
		}
	}

	public static void TimerEnd()
	{
		// Removes this handler from the timer so it does not run again on a later elapse.
		timer.OnTimeElapsed-=TimerEnd;
		DuringSync = false; 
	}
	#endregion

	#region private methods

	/// <summary>
	/// Determines whether this instance has credentials.
	/// </summary>
	public static bool HasCredentials()
	{
		// isSecuredKey is not required here; GetCredentials reads that flag with getBool whether
		// or not it is present.
		if(P31Prefs.hasKey(userKey) 
		   && P31Prefs.hasKey(passKey)
		   && P31Prefs.hasKey(idKey))
			return true;
		return false; 
	}

	/// <summary>
	/// Gets the credentials from iCloud.
	/// </summary>
	/// <returns>
	/// The credentials.
	/// </returns>
	public static Credentials GetCredentials()
	{
		return new Credentials()
		{
			username = P31Prefs.getString(userKey),
			password = P31Prefs.getString(passKey),
			userID = P31Prefs.getString(idKey),
			isSecuredUser = P31Prefs.getBool(isSecuredKey)
		}; 
	}

	#endregion

	#region events
	public static void keyValueStoreDidChangeEvent( List<object> keys )
	{
		ReadCredetnials();
	}
	#endregion

	private static void ReadCredetnials()
	{
		DebugUtils.Log("iCloud credentials read!");
		if(HasCredentials())
		{
			Credentials cred = GetCredentials();
			// Only the username is compared, so a changed password or id under the same name is
			// not applied.
			if(Singleton.DataManager.Credentials.Name != cred.username)
			{
				Singleton.DataManager.Credentials.SaveCloudCredentials(
					cred.userID, 
					cred.username,
					string.Empty,
					cred.password,
					cred.isSecuredUser,
					string.Empty);
				
				DebugUtils.Log("iCloud credentials successful read!");
			}
		}
	}
}

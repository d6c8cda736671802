using System.IO;
using System.Collections.Generic;

using Rebar;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron {

/*
 * AppInstanceManager
 * Handles generic app data, persisting a few values across the app lifecycle. This class holds onto info relating to:
 * 		current app version, os version, device name, screen dimensions.
 */

public class AppInstanceManager {
	/// <summary>
	/// Saved under the persistent data path as an int data version, then the AppInstance fields,
	/// then a long checksum of those fields.
	/// </summary>
	const string savedInfoFile = "appInstanceManager.csd";
	const int dataVersion1 = 1;


	AppInstance currentAppInstance;

	public bool TestConfigMode;
	
	/*
	 * Constructors
	 */
	public AppInstanceManager ( string appID, string buildType, AppStore storeType, short appVariationID, LifecycleHandler lifecycleHandler )
	{
		this.AppVariation = new AppVariation( appID, buildType, storeType, appVariationID );

		// If you need to persist something else, just add it to AppInstance
		this.currentAppInstance = lifecycleHandler.GetCurrentAppInstance();
		// Must follow the assignment above, because loading compares the saved record against the
		// freshly built instance and may replace it.
		LoadInfoFromFile();

		NotificationCenter.DefaultCenter.AddObserver( ServerResponse, "SessionControlResponseNotification" );

	}

	/**
	 * Properties
	 */
	public AppVariation AppVariation { get; private set; }

	/**
	 * Public Methods (API) 
	 */
	public ulong GetCurrentAppInstanceID()
	{
		return this.currentAppInstance.GetAppInstanceID();
	}
	
	public AppInstance GetCurrentAppInstance()
	{
		return this.currentAppInstance;
	}
	
	public void ServerResponse( Notification note )
	{
	    IDictionary<string, object> info = note.UserInfo;
	    ulong userID = info.Get("UserIDKey", 0UL);
		ulong appInstanceID = info.Get("AppInstanceIDKey", 0UL);
		AppConfig appConfig = info.Get<AppConfig>("AppConfigKey", null);
		long appConfigID = appConfig != null ? appConfig.appConfigID : 0L;
	
		// Only an unset install id is filled in, so a nonzero id is never overwritten by later
		// replies.
		if (this.currentAppInstance.GetAppInstanceID() == 0UL)
		{
			this.currentAppInstance.SetAppInstanceID(appInstanceID);
		}
				
		// The id set above stays in memory even when this returns early. The file is written only
		// once the user, install and config ids are all nonzero.
		if (userID == 0 || appInstanceID == 0 || appConfigID == 0)
		{
			return;
		}
		
		SaveInfoToFile();
	}
	
	private void SaveInfoToFile()
	{
		// 24 is only the starting capacity, and the stream grows as needed.
		MemoryStream os = new MemoryStream( 24 );
		ExtendedDataOutputStream dos = new ExtendedDataOutputStream( os );
		dos.WriteInt( dataVersion1);
		try
		{
			currentAppInstance.Write(dos, true);
			dos.WriteLong( Check (currentAppInstance) );
			
			dos.Flush();
			
			SaveUtil.WriteAllBytes( Path.Combine( SaveUtil.PersistentDataPath(), savedInfoFile), os.ToArray());
		}
		catch( System.Exception e )
		{
			Sauron.Instance.LogError( "Error while saving AppInstanceManager: " + e );
		}
	}
	
	private void LoadInfoFromFile()
	{
		string filePath = Path.Combine( SaveUtil.PersistentDataPath(), savedInfoFile);
		if( !File.Exists( filePath ) )
		{
			return;
		}
		
		byte[] data = File.ReadAllBytes( filePath );
		if( data == null )
		{
			return;
		}
		
		try
		{
			ExtendedDataInputStream dis = new ExtendedDataInputStream( new MemoryStream( data ) );
			int dataVersion = dis.ReadInt();
			if( dataVersion == dataVersion1 )
			{
				AppInstance newInstance = new AppInstance();
				newInstance.Read(dis);

				// On a mismatch the saved record is dropped and the current values are kept with
				// no install id.
				if ( dis.ReadLong() != Check (newInstance) )
				{
					// We just discard the data. The downside is that they're probably a new user and will have to restart.
					currentAppInstance.SetAppInstanceID(0UL);
					Sauron.Instance.LogError("checksum failed for AppInstanceManager: checksum failed for AppInstanceManager");
					return;
				}
				
				if (!newInstance.EqualsExceptForAppInstanceID(currentAppInstance))
				{
					// If any of the currentValues have changed, we don't want to persist an old userID and appInstanceID.
					// We'll just ignore them. It will get stored correctly on the next SessionControlResponse.
					return;
				}
			
				// The values match, so the saved record replaces the current one, install id
				// included.
				currentAppInstance = newInstance;
			}
			else
			{
				Sauron.Instance.LogError( "Invalid AppInstanceManager data version: " + dataVersion);
			}
		}
		catch( System.Exception e )
		{
			Log.TagE("AppInstanceManager", "Unable to read info from file", e);
		
			// We just discard the data. The downside is that they're probably a new user and will have to restart.
			currentAppInstance.SetAppInstanceID( 0UL );
		}
	}

	/*
	 *	Utility Functions
	 */	
	private static long Check(AppInstance currentValues)
	{
		return currentValues.Check (null);
	}
}

}

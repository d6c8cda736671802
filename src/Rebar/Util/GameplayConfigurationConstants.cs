using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Rebar.Util 
{
	using UnityEngine;
	
	public static class GameplayConfigurationConstantsManager
	{
		/// <summary>
		/// Instance is null until a constants object is loaded or initialised. ResetToDefaults and
		/// SaveFile do nothing while it is null.
		/// </summary>
		public static IConstants Instance {get; private set;}
		public const string PlayerPrefsSaveSlotKey = "GameplayConfigurationConstantsSaveSlot";
		
		/// <summary>
		/// Reset gameplay configuration instance back to default configuration (removing any loaded changed).
		/// </summary>
		public static void ResetToDefaults()
		{
			if(Instance == null)
			{
				return;
			}
			
			Instance = Instance.ResetToDefaults();
		}
		
		/// <summary>
		/// The inverse operation of "SaveFile", reload a determined slot from disk.
		/// </summary>
		/// <param name="slot">The file number to load.</param>
		public static IConstants LoadFile(int slot)
		{
			try
			{
				// A slot's file is "GameplayConfigurationConstants" plus its number, e.g. slot 2
				// gives GameplayConfigurationConstants2. SaveFile, DeleteFile and the lookups
				// below build the same name.
				string filepath = Path.Combine(ApplicationUtils.PersistentDataPath, ("GameplayConfigurationConstants" + slot));
				
				if(File.Exists(filepath))
				{
					IConstants loadedInstance;

					using(Stream file = File.OpenRead(filepath))
					{
						BinaryFormatter b = new BinaryFormatter();
						loadedInstance = (IConstants)b.Deserialize(file);
					}

					if(loadedInstance != null)
					{
						// An existing instance absorbs the loaded one through LoadFromInstance
						// instead of being replaced, so only what that method takes over has any
						// effect.
						if(Instance != null)
						{
							Instance = Instance.LoadFromInstance(loadedInstance);
						}
						else
						{
							Instance = loadedInstance;
						}
					}

					return Instance;
				}

				// A missing file returns null and leaves Instance untouched. Read or
				// deserialization errors are logged and also return null.
				return null;
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}
		
		/// <summary>
		/// Initializes the supplied slot's data, falling back to a new default instance if the slot could not be loaded.
		/// </summary>
		/// <param name="slot">The file slot to use.</param>
		public static T Initialize<T>(int slot)
			where T : class, IConstants, new()
		{
			T defaultInstance = null;
			
			if(slot >= 0)
			{
				// A negative slot skips the disk. A load that yields another type falls back to
				// new T, and the assignment below replaces whatever LoadFile set.
				defaultInstance = LoadFile(slot) as T;
			}
			
			if(defaultInstance == null)
			{
				defaultInstance = new T();
			}
			
			Instance = defaultInstance;
			
			return defaultInstance;
		}
		
		/// <summary>
		/// Saves the design console data to the current slot based on an optional override parameter (returns false if the attempt fails).
		/// </summary>
		/// <param name="slot">The slot number to save to.</param>
		public static bool SaveFile(int slot = -1)
		{
			// BinaryFormatter only accepts serializable types, so any other implementation reports
			// failure here instead of throwing.
			if(Instance == null || !Instance.GetType().IsSerializable)
			{
				return false;
			}
			
			// -1 means use the slot stored in PlayerPrefs. With no stored slot, nothing is written
			// and this counts as success.
			if(slot == -1)
			{
				slot = PlayerPrefs.GetInt(PlayerPrefsSaveSlotKey, -1);
				
				if(slot == -1)
				{
					return true;
				}
			}
			
			try
			{
				string filepath = Path.Combine(ApplicationUtils.PersistentDataPath, ("GameplayConfigurationConstants" + slot));
				
				// File.Create truncates an existing file, so the slot is fully replaced.
				using(Stream file = File.Create(filepath))
				{
					BinaryFormatter b = new BinaryFormatter();
					b.Serialize(file, Instance);
					return true;
				}
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
			
			return false;
		}

		public static bool DeleteFile(int slot)
		{
			try
			{
				string filepath = Path.Combine(ApplicationUtils.PersistentDataPath, ("GameplayConfigurationConstants" + slot));
				// File.Delete does not throw for a missing file, so a slot that never existed
				// still returns true.
				File.Delete(filepath);
				return true;
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				return false;
			}
		}

		public static bool GetSaveFileExists(int slot)
		{
			string filepath = Path.Combine(ApplicationUtils.PersistentDataPath, ("GameplayConfigurationConstants" + slot));
			return File.Exists(filepath);
		}

		public static DateTime GetSaveFileModificationTime(int slot)
		{
			string filepath = Path.Combine(ApplicationUtils.PersistentDataPath, ("GameplayConfigurationConstants" + slot));
			if (File.Exists(filepath))
			{
				return File.GetLastWriteTime(filepath);
			}

			// A missing slot gives default(DateTime), i.e. DateTime.MinValue.
			return default(DateTime);
		}

		public static bool IsTablet
		{
			get 
			{ 
				// The pixel diagonal divided by dpi gives inches. 2048x1536 at 264 dpi is 2560 /
				// 264 ≈ 9.7, which counts as a tablet. If Screen.dpi reports 0, the result is
				// infinity and this returns true.
				float screenSize = Mathf.Sqrt(Screen.width*Screen.width + Screen.height*Screen.height);
				float calculatedIsTablet = screenSize / Screen.dpi;
				
				return (calculatedIsTablet >= 6.9f);
			}
		}

		public interface IConstants
		{
			IConstants ResetToDefaults();
			IConstants LoadFromInstance(IConstants loadedInstance);
			
			DateTime Now {get;}
			bool UseLocalTime {get;}
			Dictionary<string, double> DesignConsoleValueOverrides{get;}
			NetworkReachability? OverrideReachability{get;}
		}
	}

	[Serializable]
	public abstract class DefaultGameplayConfigurationConstants : GameplayConfigurationConstantsManager.IConstants
	{
		/// <summary>
		/// BinaryFormatter stores fields, including this private one and auto-property backing
		/// fields, so overrides travel with the slot file.
		/// </summary>
		private Dictionary<string, double> designConsoleValueOverrides = new Dictionary<string, double>();
		public int LocalTimeDayOffset;

		// Purely for resetting and loading overrides, constant values are meant to be pulled from a configuration file and not tweaked.
		public abstract GameplayConfigurationConstantsManager.IConstants ResetToDefaults();
		public abstract GameplayConfigurationConstantsManager.IConstants LoadFromInstance(GameplayConfigurationConstantsManager.IConstants loadedInstance);
		
		public bool UseLocalTime {get;set;}
		
		public virtual DateTime Now
		{
			get
			{
				if (this.UseLocalTime)
				{
					DateTime utcLocalTime = DateTime.Now.ToUniversalTime();
					// The local clock, as UTC, is shifted by whole days. An offset of 3 reports
					// three days ahead.
					return utcLocalTime.AddDays((double)LocalTimeDayOffset);
				}

				return TimeUtil.BestGuessCurrentDateTime;
			}
		}
		
		public virtual Dictionary<string, double> DesignConsoleValueOverrides{get{return designConsoleValueOverrides;}}
		public NetworkReachability? OverrideReachability{get;set;}
	}
}

/*
 * Save container that adds preferences to the base game and transaction data. Preferences are held
 * as a PreferencesData object, as its serialized bytes, or both, and the base helpers convert
 * between them on demand. The SaveGame constructor fills the object; the serialization and
 * raw-bytes constructors fill only the bytes.
 */
using System;

using Rebar.Saving;
using Rebar.Util;

using UnityEngine;


[Serializable]
public class MainData : MainDataBase<GameData, MergedTransactionData>
{
	private PreferencesData preferencesData;
	private byte[] preferencesBytes;

	// For backwards compatibility, don't remove
	public MainData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
		base(info, context)
	{
		// The key must match the one written in GetObjectData.
		preferencesBytes = (byte[])info.GetValue("PreferencesBytes", typeof(byte[]));
	}
	
	public MainData(SaveGame game, Metadata meta) :
		base(game.Identity, meta, game.GameData, game.Transactions)
	{
		preferencesData = game.PreferencesData;
	}
	
	public MainData(byte[] identity, byte[] metadata, byte[] game, byte[] transactions, byte[] preferences) :
		base (identity, metadata, game, transactions)
	{
		this.preferencesBytes = preferences;
	}

	public byte[] PreferencesBytes
	{
		// The field is passed by ref so the converted bytes can be stored in it.
		get { return ObjectToBytes(preferencesData, ref preferencesBytes); }
	}

	public PreferencesData PreferencesData
	{
		get { return BytesToObject(preferencesBytes, ref preferencesData); }
	}
	
#region ISerializable

	public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		info.AddValue("PreferencesBytes", PreferencesBytes, typeof(byte[]));
		base.GetObjectData(info, context);
	}
	
	#endregion

	#region IReverseSerializable

	public override void DeserializeAll()
	{
		base.DeserializeAll();
		BytesToObject(preferencesBytes, ref preferencesData);
	}

	public override void ClearDataForDiff()
	{
		base.ClearDataForDiff();
		
		// Uses the property, not the field, so the bytes are produced from the object first, since
		// dropping the object leaves nothing to rebuild from.
		if (PreferencesBytes == null)
		{
			throw new InvalidOperationException(
				"Clearing data will result in an invalid object without data or bytes for preferences");
		}
		
		preferencesData = null;
	}

	public override bool DataIdenticalExceptMetadata(MainDataBase<GameData, MergedTransactionData> otherBase)
	{
		// Data of any other type is never treated as identical.
		MainData other = otherBase as MainData;
		if (other == null)
		{
			return false;
		}
		
		// Preferences are compared as serialized bytes, which also works after ClearDataForDiff
		// has dropped the object.
		return base.DataIdenticalExceptMetadata(otherBase) &&
			compareBytes(PreferencesBytes, other.PreferencesBytes);
	}

	#endregion
}

/*
 * Caches which lake locations transactions have unlocked. TransactionAdded records each awarded
 * lake on the transaction, unlocks it in the save game and marks it known. IsLocationUnlocked
 * answers from the cache or scans all transactions once. Merge drops the cache because merged
 * transactions can change answers.
 */
using System.Collections.Generic;
using System.Linq;

using Rebar.Saving;

[SerializationInclusionStrategy(
	InclusionStrategyLevel.All, 
	InclusionStrategyLevel.All,
	IncludeProperties = InclusionStrategyLevel.None,
	IncludeFields = InclusionStrategyLevel.None)]
public class MergedTransactionData : MergedTransactionDataBase
{
	private Dictionary<string, bool> knownStatuses;
	
	public MergedTransactionData()
	{
	}
	
	/// <summary>
	/// Created on first use, so Merge can reset it simply by setting the field to null.
	/// </summary>
	private Dictionary<string, bool> KnownStatuses
	{
		get
		{
			if (knownStatuses == null)
			{
				knownStatuses = new Dictionary<string, bool>();
			}
			return knownStatuses;
		}
	}

	protected override void TransactionAdded(TransactionData txData)
	{
		foreach (var lake in txData.Contents.OfType<AwardEntryLakeLocation>())
		{
			var lakeLocationID = lake.LocationID;
			var specificLake = TackleBox.Instance.LakeLocations.Get(lakeLocationID);
			
			// Unlock any locations here...
			if (specificLake != null)
			{
				txData.Contents.AddLakeLocation(specificLake.Lake.ID);
				((SaveGame) SaveGame).Lakes.UnlockLakeLocation(specificLake);
			}
			
			// Marked unlocked even when the location is not found in the lake table.
			KnownStatuses[lake.LocationID] = true;
		}
	}

	public bool IsLocationUnlocked(string id)
	{
		bool result;
		if (!KnownStatuses.TryGetValue(id, out result))
		{
			bool isUnlocked = Transactions.Any(tx => tx.Contents.GetLakeLocation(id) != null);
			// Negative results are cached too; a later awarding transaction overwrites them with
			// true.
			KnownStatuses[id] = result = isUnlocked;
		}
		return result;
	}

	public override void Merge(MergedTransactionDataBase currencyData)
	{
		base.Merge(currencyData);
		
		knownStatuses = null;
	}
}

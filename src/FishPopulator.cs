/*
 * Builds the list of fish to spawn for one cast, then creates those fish in a population area.
 * CreatePopulation reads the cast's accuracy and hotspot and looks up tuned values under a
 * hotspot-specific key. It turns the size shares into cumulative cutoffs, adds one fish per
 * population entry, then adds fish drawn by weight until the target count is reached. The lure
 * award chance is passed by ref through every CreateFishSpawnProperties call, so one call of
 * CreatePopulation awards at most one lure. PopulateLake then instantiates a prefab for each
 * entry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar.Util;

/// <summary>
/// Populates a lake with fish based on the fish in the given lake
/// and the game's population modifier.
/// </summary>
public class FishPopulator
{
	private LakeLocation Location;
	private float LegendaryPercent;
	private string Modifier;
	private bool Tutorial;

	public FishPopulator(Game game)
	{
		this.Location = game.Location;
		this.Modifier = game.PopulationModifier;
		this.LegendaryPercent = game.Lake.LegendaryPercent;
		this.Tutorial = game is TutorialGame;

		// The loop only asserts that each location fish ID resolves in the tackle box; nothing it
		// looks up is stored.
		foreach (var fishID in this.Location.GetFishInLocation()) {
			var fish = TackleBox.Instance.Fish.Get(fishID);
			Debug.Assert(fish != null, "Invalid fish ID " + fishID);
		}
	}

	/// <summary>
	/// Draws a fish from the entry using the shared cutoffs and the given luck roll, and may attach
	/// a lure bought with Basic currency.
	/// </summary>
	private FishSpawnProperties CreateFishSpawnProperties(LakeLocation.PopulationWeight population, CastResult result, float[] sizeCutoffs, ref float awardLureChance, float luck)
	{
		FishSpawnProperties properties = new FishSpawnProperties();
		properties.Fish = population.GenerateRandomEntry(result, sizeCutoffs, luck);
		if (!properties.Fish.IsLegendary && UnityEngine.Random.value < awardLureChance) {
			properties.AwardedLure = TackleBox.Instance.Inventory.GetItems<Lure>()
				.Where(e => e.GetStoreItemAtIndex(0)?.VirtualCurrency == Rebar.Saving.CurrencyType.Basic)
				.ToList().RandomElement();
			// Zeroing the caller's chance stops any later fish from the same CreatePopulation call
			// getting a lure.
			awardLureChance = 0;
		}
		return properties;
	}

	/// <summary>
	/// Maps a hotspot to the prefix of its tuning keys; any unlisted value uses the Default prefix.
	/// </summary>
	private static string ValueDictPopulationKey(HotspotType hotspot)
	{
		switch (hotspot)
		{
			case HotspotType.None:
				return "Population.Default";

			case HotspotType.Normal:
				return "Population.Hotspot";

			case HotspotType.Secret:
				return "Population.Secret";

			case HotspotType.SmartZone:
				return "Population.SmartZone";

			default:
				return "Population.Default";
		}
	}

	/// <summary>
	/// Creates the fish population based on the given cast result.
	/// </summary>
	/// <returns>A list of fish spawn properties.</returns>
	public List<FishSpawnProperties> CreatePopulation(CastResult castResult)
	{
		// If texture preloading failed, the cast is treated as zero accuracy with no hotspot.
		bool dataLoaded = TexturePreloader.TexturePreloadSuccess;
		var hitPerfect = dataLoaded ? castResult.Accuracy : 0f;
		var hitHotspot = dataLoaded ? castResult.Hotspot : HotspotType.None;

		var output = new List<FishSpawnProperties>();

		var variables = new EvaluatorVariables {
			{ "luck", UnityEngine.Random.value },
			{ "accuracy", hitPerfect }
		};
		var key = ValueDictPopulationKey(hitHotspot);
		var lureChanceKey = key + ".LureChance";
		var lureChance = (float) TackleBox.Instance.GetValue(lureChanceKey, variables, 1.0 / 30);

		float[] sizePercentages;
		if (hitHotspot == HotspotType.Normal) {
			sizePercentages = new[] { 0.5f, 0.4f, 0.1f };
		} else if (hitHotspot == HotspotType.Secret) {
			sizePercentages = new[] { 0f, 0.6f, 0.4f };
		} else if (hitHotspot == HotspotType.SmartZone) {
			sizePercentages = new[] { 0.67f, 0.33f, 0f };
		} else {
			sizePercentages = new[] { 1f, 0f, 0f };
		}

		// Shares of medium, large and monster fish, with the hotspot defaults above passed as
		// fallback values.
		var sizeCutoffs = new[] {
			(float) TackleBox.Instance.GetValue(key + ".Medium", variables, sizePercentages[0]),
			(float) TackleBox.Instance.GetValue(key + ".Large", variables, sizePercentages[1]),
			(float) TackleBox.Instance.GetValue(key + ".Monster", variables, sizePercentages[2])
		};

		if (Tutorial) {
			sizeCutoffs[2] = 0;
			lureChance = 0f;
			// This changes the instance field, so later calls on this populator also use a zero
			// legendary share.
			LegendaryPercent = 0f;
		}

		// Shares are rescaled to sum to 1, e.g. {1, 1, 0} becomes {0.5, 0.5, 0}; an all-zero set
		// becomes equal shares.
		var sizeCutoffSum = sizeCutoffs.Sum();
		if (sizeCutoffSum == 0)
			sizeCutoffs = new [] { 1f, 1f, 1f };
		else if (sizeCutoffSum != 1)
		{
			sizeCutoffs[0] /= sizeCutoffSum;
			sizeCutoffs[1] /= sizeCutoffSum;
			sizeCutoffs[2] /= sizeCutoffSum;
		}
		// These steps make the cutoffs cumulative. For the Normal defaults and a legendary share
		// of 0.05: {0.5, 0.4, 0.1} becomes {0.5, 0.9, 0.95}.
		sizeCutoffs[2] -= LegendaryPercent;
		sizeCutoffs[1] += sizeCutoffs[0];
		sizeCutoffs[2] += sizeCutoffs[1];

		var populationWeighting = Location.GetPopulation(castResult, Modifier).ToList();

		// Each population entry gets one fish, even if that is more than the total drawn below.
		foreach (var population in populationWeighting) {
			var luck = UnityEngine.Random.value;
			output.Add(CreateFishSpawnProperties(population, castResult, sizeCutoffs, ref lureChance, luck));
		}

		var totalKey = key + ".Total";
		// Range grows with accuracy: at 0.5 it is 4 to 7 fish, and a hotspot doubles it to 8 to
		// 14.
		var minFish = Mathf.Lerp(3f, 5f, hitPerfect);
		var maxFish = Mathf.Lerp(6f, 8f, hitPerfect);
		if (hitHotspot != HotspotType.None) {
			minFish *= 2;
			maxFish *= 2;
		}
		var totalCatchable = (float) TackleBox.Instance.GetValue(totalKey, variables, UnityEngine.Random.Range(minFish, maxFish));
		var numberToSpawn = Mathf.RoundToInt(totalCatchable);
		var totalWeight = populationWeighting.Sum(e => e.Weight);

		while (output.Count < numberToSpawn) {
			var random = UnityEngine.Random.value * totalWeight;

			// Draw one of the entries randomly by weight
			foreach (var entry in populationWeighting) {
				// Subtracting weights walks the cumulative ranges; with weights 2 and 3 and a roll
				// of 4, the first check fails, leaving 2, which picks the second entry.
				if (random <= entry.Weight) {
					var luck = UnityEngine.Random.value;
					output.Add(CreateFishSpawnProperties(entry, castResult, sizeCutoffs, ref lureChance, luck));
					break;
				}
				random -= entry.Weight;
			}
		}
		return output;
	}

	/// <summary>
	/// Populates the lake area asynschronously.
	/// </summary>
	/// <param name="populationArea">Population area.</param>
	/// <param name="entries">Entries.</param>
	public void PopulateLake(FishPopulationArea populationArea, IEnumerable<FishSpawnProperties> entries)
	{
		// Each entry becomes an instance of its reference fish prefab, placed at a random point in
		// the area.
		foreach (var entry in entries) {
			Debug.AssertFormat(entry.Fish.ReferenceFish != null, "Reference fish is null for {0}", entry.Fish);
			if (entry.Fish.ReferenceFish != null) {
				// Loaded synchronously, so every fish is in the area when CastLinePhase broadcasts the
				// lure and lake to it. SetFishEntry sets the scale before parenting, and assigning parent
				// keeps world scale, so the area's own scale does not change the fish's size.
				entry.Fish.ReferenceFish.LoadPrefab(fishPrefab => {
					if (fishPrefab == null) {
						Debug.AssertFormat(entry.Fish.ReferenceFish.Prefab != null, "Fish model is null for {0}", entry.Fish.ReferenceFish.Name);
						return;
					}
					var fish = GameObject.Instantiate(fishPrefab);
					// SendMessage reaches SetFishEntry on the fish's components even though that
					// method is not public.
					fish.SendMessage("SetFishEntry", entry.Fish);
					if (entry.AwardedLure != null) {
						fish.SendMessage("SetAwardedLure", entry.AwardedLure);
					}
					fish.transform.parent = populationArea.transform;
					fish.transform.position = populationArea.RandomPositionInside;
				}, false);
			}
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

/// <summary>
/// The fish caught in one outing. The rules (catch and outing actions, challenge constraints,
/// tournament scores) read it through the variables AddToContext sets and the @Bucket functions.
/// </summary>
public class FishBucket
{
	const string ContextKey = "FishBucket";

	readonly List<FishEntry> Fish = new List<FishEntry>();

	/// <summary>
	/// Null before the first catch.
	/// </summary>
	public FishEntry LastFish { get; private set; }

	public int Count { get { return Fish.Count; } }

	public void AddFish(FishEntry fish)
	{
		Fish.Add(fish);
		LastFish = fish;
	}

	/// <summary>
	/// Sets the outing totals (Bucket.Count, Bucket.Weight in lb, Bucket.Length in inches,
	/// Bucket.Legendary) and, once a fish is caught, the last fish: Fish.Weight, Fish.Length,
	/// Fish.Size (the FishSize.Level number), Fish.Scale, Fish.Legendary and the flags
	/// Fish.&lt;id&gt; and FishType.&lt;fishType&gt;. The @Bucket functions find this bucket in
	/// the context. The game itself is put in the context by Game.
	/// </summary>
	public void AddToContext(EvaluatorVariables context, Game game)
	{
		context.SetContextValue(ContextKey, this);
		context.SetVariable("Bucket.Count", Fish.Count);
		context.SetVariable("Bucket.Weight", Fish.Sum(f => Weight(f)));
		context.SetVariable("Bucket.Length", Fish.Sum(f => f.ReferenceFish.Length[f]));
		context.SetVariable("Bucket.Legendary", Fish.Count(f => f.IsLegendary));
		if (LastFish != null)
		{
			context.SetVariable("Fish.Weight", Weight(LastFish));
			context.SetVariable("Fish.Length", LastFish.ReferenceFish.Length[LastFish]);
			context.SetVariable("Fish.Size", (int)LastFish.Size.FishLevel);
			context.SetVariable("Fish.Scale", LastFish.Size.FishScale);
			context.SetVariable("Fish.Legendary", LastFish.IsLegendary ? 1 : 0);
			context.SetVariable("Fish." + LastFish.ReferenceFish.ID, 1);
			context.SetVariable("FishType." + LastFish.ReferenceFish.FishType, 1);
		}
	}

	/// <summary>
	/// Each function takes a fish ID or fishType ('' for any fish) and looks at this outing's
	/// matching fish: @Bucket.Count, @Bucket.Weight (total lb), @Bucket.Heaviest (lb, 0 when
	/// none) and @Bucket.TopWeight(id, n) (the n heaviest together).
	/// </summary>
	public static void InitializeEvaluatorFunctions()
	{
		if (EvaluatorFunctions.HasFunction("@Bucket.Count"))
		{
			return;
		}
		EvaluatorFunctions.AddFunction("@Bucket.Count", (context, id) => Matching(context, id).Count());
		EvaluatorFunctions.AddFunction("@Bucket.Weight", (context, id) => Matching(context, id).Sum(f => Weight(f)));
		EvaluatorFunctions.AddFunction("@Bucket.Heaviest", (context, id) => Matching(context, id).Select(f => Weight(f)).DefaultIfEmpty(0).Max());
		EvaluatorFunctions.AddFunction("@Bucket.TopWeight", (context, id, n) => Matching(context, id).Select(f => Weight(f)).OrderByDescending(w => w).Take((int)n).Sum());
	}

	static IEnumerable<FishEntry> Matching(EvaluatorVariables context, string id)
	{
		var bucket = context == null ? null : context.GetContextValue<FishBucket>(ContextKey);
		if (bucket == null)
		{
			return Enumerable.Empty<FishEntry>();
		}
		return bucket.Fish.Where(f => string.IsNullOrEmpty(id) || f.ReferenceFish.ID == id || f.ReferenceFish.FishType == id);
	}

	static float Weight(FishEntry fish)
	{
		return fish.ReferenceFish.Weight[fish];
	}
}

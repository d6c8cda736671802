using UnityEngine;

using System.Collections.Generic;
using System.Linq;

using Rebar.Saving;
using Rebar.Util;

using Rebar;

using Rebar.Config;

/// <summary>
/// Iterates through all hints to display a random message.
/// </summary>
public class HintTickerMessageSource : ITickerMessageSource
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HintTickerMessageSource"/> class.
		/// </summary>
		/// <param name='lake'>
		/// Message is valid when a lake is <c>null</c> or the lake has the same ID as the lake specified here.
		/// </param>
		public HintTickerMessageSource(Lake lake = null)
		{
			// Determine messages that could be valid at some point
			var lakeID = lake != null ? lake.ID : null;
			// Hints with no LakeID, or whose LakeID equals this lake's ID, are kept. With no lake, only hints
			// with a null LakeID are kept, and lake-specific hints are never included.
			AllMessages = TackleBox.Instance.Hints
				.Where(e => e.LakeID == null || e.LakeID == lakeID) // Filter out any that are valid at no point in this lake
				.Select(e => e.CreateMessage()) // Then create their messages
				.ToList(); // And stash them
		}
		
		/// <summary>
		/// A list containing all messages that could be valid in this lake.
		/// </summary>
		List<ITickerMessage> AllMessages;
		/// <summary>
		/// A list containing the shuffled messages not taken since the last shuffle.
		/// </summary>
		List<ITickerMessage> CurrentMessages;
		int Index;
		
		/// <summary>
		/// Each shuffle round hands out every message at most once. Invalid messages popped here
		/// are discarded until the next reshuffle. Returns null when nothing left in the round is
		/// valid, or when there are no messages at all.
		/// </summary>
		public ITickerMessage NextMessage(SaveGame saveGame)
		{
			// First, reshuffle the list of all messages if we need to
			if(CurrentMessages == null || CurrentMessages.Count == 0)
			{
				// Shuffle
				CurrentMessages = AllMessages.ToShuffledList();
			}
			
			// Pop from CurrentMessages until we find a valid one
			ITickerMessage message;
			do
			{
				// Make sure we aren't out of entries
				if(CurrentMessages.Count == 0)
					return null;
				
				// Pop
				message = CurrentMessages.Pop();
			} while(!message.IsValid(saveGame));
			return message;
		}
	}

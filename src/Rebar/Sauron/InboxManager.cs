/*
 * Keeps the inbox message list. A singleton downloader fetches messages from the inbox URL, builds
 * an InboxMessage from each JSON entry, and saves the list to inbox.json under persistent data.
 * The app's pause event saves the list, and its resume event starts a download. A flag stops
 * overlapping downloads. After a successful download a notification is posted that says whether
 * any message must be forced on screen. Each message has a read, unread or deleted state, written
 * to JSON under "_internal_state" so that it survives reloads and merges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.IO;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class InboxManager : ContentListDownloader<InboxMessage>
	{
		public const string InboxMessagesLoadedNotification = "InboxManagerMessagesReloaded";
		/// <summary>
		/// Alias of the same string, so observers registered under either name receive the same
		/// notification.
		/// </summary>
		public const string InboxMessagesReloaded = InboxMessagesLoadedNotification;
		/// <summary>
		/// Key in the notification's info dictionary; its value is the result of MustShow() at the
		/// time of posting.
		/// </summary>
		public const string MustShowKey = "forceShow";

		/// <summary>
		/// Set by CheckForMailNow and cleared in DownloadCanceled and in ContentLoadComplete when
		/// the content was downloaded.
		/// </summary>
		private bool checkingForMail;
        
		private readonly string InboxRequestURL = Sauron.Scheme + Sauron.HostName + "/inbox";

		/// <summary>
		/// Handlers are attached before the saved list is loaded, so a pause or resume arriving
		/// afterwards acts on the loaded list.
		/// </summary>
		private InboxManager() : base()
		{
			Aragog.Instance.OnPause += SaveContentList;
			Aragog.Instance.OnResume += CheckForMailNow;
			
			// Gives the list its saved messages, with their read and deleted states, before any
			// network result arrives.
			LoadContentListFromDisk();
		}

		/// <summary>
		/// Created during type initialization, so the constructor's event subscriptions and disk
		/// load happen on first use of the class.
		/// </summary>
		private static InboxManager instance = new InboxManager();

		public static InboxManager Instance
		{
			get{ return instance;}
		}
		
		protected override InboxMessage GenerateContent(JSONObject obj, out string error)
		{
			return InboxMessage.GenerateMessage(obj, out error);
		}
		
		protected override string GetContentRequestURL()
		{
			return InboxRequestURL;
		}
		
		protected override string GetContentTag()
		{
			return "messages";
		}
		
		protected override string GetContentPath()
		{
			return Path.Combine(ApplicationUtils.PersistentDataPath, "inbox.json");
		}
		
		/// <summary>
		/// A second call while a download is in progress returns without scheduling another one.
		/// </summary>
		public void CheckForMailNow()
		{
			if (checkingForMail)
			{
				return;
			}
			checkingForMail = true;
			
			ThreadingUtil.Instance.RunLater(DoDownload(15), 0);
		}
		
		protected override void DownloadCanceled(string error)
		{
			checkingForMail = false;
		}
	
		/// <summary>
		/// On a downloaded result the in-progress flag is cleared and listeners are notified; on
		/// any other result each message's bundle token, where present, is expired instead.
		/// </summary>
		protected override void ContentLoadComplete(JSONObject sourceObject, bool downloaded, bool retry)
		{
			if (downloaded)
			{
				checkingForMail = false;
				NotificationCenter.DefaultCenter.PostNotification(InboxMessagesLoadedNotification, this, new Dictionary<string, object>()
				{
					{MustShowKey, MustShow()}
				});
			}
			else
			{
				foreach (InboxMessage message in ContentList)
				{
					if (message.BundleToken != null)
					{
						message.BundleToken.ExpireToken();
					}
				}
			}
		}

		public bool MustShow()
		{
			// True when at least one message is unread, forced and available; false for an empty
			// list.
			return ContentList.Any(e => e.MustShow);
		}

		/// <summary>
		/// Keeps the list's order and drops deleted messages and messages whose condition currently
		/// fails.
		/// </summary>
		public List<InboxMessage> GetAvailableMessages()
		{
			List<InboxMessage> result = new List<InboxMessage>(ContentList.Count);
			foreach (InboxMessage message in ContentList)
			{
				if (message.IsAvailable)
				{
					result.Add(message);
				}
			}
			return result;
		}

		/// <summary>
		/// Deleted, read and currently unavailable messages are not counted.
		/// </summary>
		public int CountUnreadMessages()
		{
			int count = 0;
			foreach (InboxMessage message in ContentList)
			{
				if (message.IsAvailable && !message.IsRead)
				{
					count++;
				}
			}
			return count;
		}
	}

	public class InboxMessage : ContentListItem, IComparable<InboxMessage>
	{
		/// <summary>
		/// Null when the message JSON had no "viewConfigurations" entry, in which case
		/// GetViewConfiguration returns null for every name.
		/// </summary>
		private JSONObject ViewConfigurations;

		private Conditional conditional;
		/// <summary>
		/// Stored state only; MessageState adds the derived Unavailable value on top of it.
		/// </summary>
		private InboxMessageState state;

		/// <summary>
		/// Assumes "messageID" is present, which GenerateMessage checks before calling.
		/// </summary>
		private InboxMessage(JSONObject message) : base(message)
		{
			ID = (int)message.GetNumber("messageID");
			conditional = new Conditional(message);
			DateTime date;
			// Only an exact yyyy-MM-dd value such as "2015-03-07" parses; any other value gives
			// the current local time instead.
			if (!DateTime.TryParseExact(message.GetString("messageDate"), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
			{
				date = DateTime.Now;
			}
			MessageDate = date;
			Title = message.GetString("title");
			MessageText = message.GetString("messageText");

			if (message.ContainsKey("appAction"))
			{
				AppAction = message.GetString("appAction");
			}

			if (message.ContainsKey("buttonTitle"))
			{
				ButtonTitle = message.GetString("buttonTitle");
			}

			if (message.ContainsKey("style"))
			{
				Style = message.GetString("style");
			}

			if (message.ContainsKey("forceRead"))
			{
				ForceRead = message.GetBoolean("forceRead");
			}

			if (message.ContainsKey("viewConfigurations"))
			{
				ViewConfigurations = message.GetObject("viewConfigurations");
			}
			
			if (message.ContainsKey("_internal_state"))
			{
				// Enum.Parse throws if the stored name does not match an InboxMessageState member.
				state = (InboxMessageState)Enum.Parse(typeof(InboxMessageState), message.GetString("_internal_state"));
			}
			else
			{
				state = InboxMessageState.Unread;
			}
		}

		public DateTime MessageDate{ get; private set;}
		
		public string Title{ get; private set;}
		
		public string MessageText{ get; private set;}
		
		public string AppAction{ get; private set;}
		
		public string ButtonTitle{ get; private set;}

		public string Style{ get; private set;}

		public bool ForceRead{ get; private set;}
		
		/// <summary>
		/// Evaluated on each read, so the answer can change as the condition's inputs change.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				if (state == InboxMessageState.Deleted)
				{
					return false;
				}
				return conditional.Evaluate();
			}
		}
		
		/// <summary>
		/// Deleted takes precedence, then Unavailable, and only then the stored read or unread
		/// state.
		/// </summary>
		public InboxMessageState MessageState
		{
			get
			{
				if (state == InboxMessageState.Deleted)
				{
					return InboxMessageState.Deleted;
				}
				
				if (!IsAvailable)
				{
					return InboxMessageState.Unavailable;
				}
				
				return state;
			}
		}
		
		public bool IsRead
		{
			get
			{
				return state == InboxMessageState.Read;
			}
			// Only Unread and Read switch into each other; a Deleted message stays Deleted
			// whatever is assigned.
			set
			{
				if (state == InboxMessageState.Unread && value)
				{
					state = InboxMessageState.Read;
				}
				else if (state == InboxMessageState.Read && !value)
				{
					state = InboxMessageState.Unread;
				}
			}
		}

		public bool MustShow
		{
			get { return state == InboxMessageState.Unread && ForceRead && IsAvailable; }
		}
		
		public void Delete()
		{
			state = InboxMessageState.Deleted;
		}

		/// <summary>
		/// Null input returns null with no error set; input without "messageID" returns null with
		/// an error text.
		/// </summary>
		public static InboxMessage GenerateMessage(JSONObject message, out string error)
		{
			error = null;
			if (message == null)
			{
				return null;
			}
			
			if (!message.ContainsKey("messageID"))
			{
				error = "No message ID";
				return null;
			}
			
			return new InboxMessage(message);
		}

		public override JSONObject ToJSON(JSONObject obj = null)
		{
			obj = base.ToJSON(obj);
			obj = conditional.ToJSON(obj);
			obj["messageID"] = ID;
			obj["messageDate"] = MessageDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
			obj["title"] = Title;
			obj["messageText"] = MessageText;

			if (Style != null)
			{
				obj["style"] = Style;
			}

			if (AppAction != null)
			{
				obj["appAction"] = AppAction;
			}
			if (ButtonTitle != null)
			{
				obj["buttonTitle"] = ButtonTitle;
			}

			// Written only while the message is neither Read nor Deleted, so after a reload from
			// disk a read or deleted message no longer has ForceRead set.
			if (ForceRead && state != InboxMessageState.Read && state != InboxMessageState.Deleted)
			{
				obj["forceRead"] = true;
			}

			if (ViewConfigurations != null)
			{
				obj["viewConfigurations"] = ViewConfigurations;
			}

			// Stored as the enum member name, which the constructor reads back with Enum.Parse.
			obj["_internal_state"] = state.ToString();
			return obj;
		}

		/// <summary>
		/// Items of any other type are ignored entirely, including the base merge; otherwise the
		/// other message's state replaces this one's.
		/// </summary>
		public override void MergeWith(ContentListItem otherContent)
		{
			InboxMessage otherMessage = otherContent as InboxMessage;
			if (otherMessage != null)
			{
				base.MergeWith(otherContent);
				state = otherMessage.state;
			}

		}

		public int CompareTo(InboxMessage other)
		{
			// Negated so that newer dates sort first: 2015-05-01 against 2015-04-01 gives -1.
			// Equal dates fall back to ascending ID: ID 3 against ID 7 gives -4.
			int result = -MessageDate.CompareTo(other.MessageDate);
			if (result == 0)
			{
				result = ID - other.ID;
			}
			return result;
		}

		/// <summary>
		/// The name is looked up as a key inside the message's viewConfigurations object.
		/// </summary>
		public JSONObject GetViewConfiguration(string name)
		{
			if (ViewConfigurations != null && ViewConfigurations.ContainsKey(name))
			{
				return ViewConfigurations.GetObject(name);
			}
			return null;
		}
	}
}

/*
 * Fills a container with inbox messages as a Unity component. It rebuilds the list when
 * InboxManager posts a reload notification and stops listening when destroyed. A refresh takes two
 * passes. First, every message gets a placeholder, or, if its bundle is already on the device, its
 * real displayer. Second, the missing bundles are downloaded one by one, and each placeholder is
 * replaced as its bundle arrives. The displayers array shares indices with messages. Two flags
 * stop refreshes from overlapping: a refresh requested during a load is postponed until the
 * current one stops.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
  public class InboxDisplayer : MonoBehaviour
  {
    public const string ContactPressedNotification = "InboxDisplayerContactPressed";

    public GameObject MessageContainer;

    public InboxMessageDisplayer LoadingPrefab;
    public InboxMessageDisplayer NoActionPrefab;
    public InboxMessageDisplayer ActionPrefab;

    [System.Serializable]
    public class StylePrefab {
      public string Style;
      public InboxMessageDisplayer Prefab;
    }
    public List<StylePrefab> StylePrefabs;
    private Dictionary<string, InboxMessageDisplayer> StylePrefabDict;

    public GameObject PushNotificationsOn;
    public GameObject PushNotificationsOff;

    private List<InboxMessage> messages;
    private InboxMessageDisplayer[] displayers;
    private bool loadingMessageList;
    private bool reloadMessageList;

    #region Message Loading and Display

    private void Awake () {
      if (MessageContainer == null) {
        MessageContainer = gameObject;
      }

      // Generate dictionary of custom message type prefabs.
      if (StylePrefabs != null) {
        // ToDictionary throws if two entries share a Style, or if a Style is null.
        StylePrefabDict = StylePrefabs.ToDictionary(e => e.Style, e => e.Prefab);
      } else {
        StylePrefabDict = new Dictionary<string, InboxMessageDisplayer>();
      }
    }

    private void Start () {
      RefreshMessageList();
      NotificationCenter.DefaultCenter.AddObserver(note => RefreshMessageList(),
        "InboxManagerMessagesReloaded", InboxManager.Instance);

      PushNotificationsOn.SetActive(PushManager.Instance.ArePushesEnabled());
      PushNotificationsOff.SetActive(!PushManager.Instance.ArePushesEnabled());
    }

    void OnDestroy () {
      NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    /// <summary>
    /// Both objects are set from what PushManager reports after the change, not from isOn.
    /// </summary>
    public void TogglePushNotifications (bool isOn)
    {
      PushManager.Instance.SetPushesEnabled(isOn);
      PushNotificationsOn.SetActive(PushManager.Instance.ArePushesEnabled());
      PushNotificationsOff.SetActive(!PushManager.Instance.ArePushesEnabled());
    }

    /// <summary>
    /// Opens the messageAction URL for the entry.
    /// </summary>
    public void OpenURL (string URL) {
      ApplicationUtils.OpenURL(URL);
    }

    public void Contact () {
      NotificationCenter.DefaultCenter.PostNotification(ContactPressedNotification, this);
      CrashHandler.Instance.SetUserInformation(null, DeviceUID.GetStandardDeviceID());
      CrashHandler.Instance.ShowFeedback();
    }

    private void RefreshMessageList () {
      // While a load is running, the request is only recorded. ShowMessageList stops its second
      // pass and calls this method again when it finishes.
      if (loadingMessageList) {
        reloadMessageList = true;
        return;
      }
      reloadMessageList = false;

      loadingMessageList = true;
      // Old displayers are dismissed before the array is replaced, because entries left in the old
      // array would no longer be tracked.
      if (displayers != null) {
        for (int i = 0; i < displayers.Length; i++) {
          if (displayers[i] != null) {
            displayers[i].DismissMessage();
          }
        }
      }
      messages = InboxManager.Instance.GetAvailableMessages();
      displayers = new InboxMessageDisplayer[messages.Count];
      StartCoroutine(ShowMessageList());
    }

    private IEnumerator ShowMessageList () {
      int messageIndex = 0;
      bool[] needToDownload = new bool[messages.Count];

      // Initial pass - show placeholder elements and content for bundles
      // already downloaded.
      foreach (InboxMessage message in messages) {
        // A message needs the second pass only when it has content that is not yet on the device.
        // Messages with no content keep their placeholder.
        needToDownload[messageIndex] = message.HasContent && !message.IsContentDownloaded;
        if (!message.HasContent || needToDownload[messageIndex]) {
          ShowPlaceholder(message, messageIndex, message.HasContent);
        } else {
          GetContentSimpleDelegate downloadDelegate = new GetContentSimpleDelegate();
          IEnumerator downloader = message.DownloadContent(downloadDelegate, Mathf.Infinity);
          // The content is already downloaded, so the enumerator is drained in place within this
          // frame instead of being yielded.
          while (downloader.MoveNext()) {}

          SetupDownloadedMessage(message, downloadDelegate, messageIndex);
        }
        messageIndex++;
      }

      // Second pass - download content for missing message bundles.
      messageIndex = 0;
      foreach (InboxMessage message in messages) {
        if (reloadMessageList) {
          break;
        }
        if (needToDownload[messageIndex]) {
          GetContentSimpleDelegate downloadDelegate = new GetContentSimpleDelegate();
          // Each download is awaited before the next starts, so bundles load one at a time in
          // message order.
          yield return StartCoroutine(message.DownloadContent(downloadDelegate, Mathf.Infinity));
          SetupDownloadedMessage(message, downloadDelegate, messageIndex);
        }
        messageIndex++;
      }
      loadingMessageList = false;

      if (reloadMessageList) {
        RefreshMessageList();
      }
    }

    /// <summary>
    /// On error, the current entry is dismissed and then a non-loading placeholder is shown. A
    /// bundle whose main asset has no InboxMessageDisplayer is destroyed after ShowMessage logs it.
    /// </summary>
    private void SetupDownloadedMessage (InboxMessage message, GetContentSimpleDelegate downloadDelegate, int messageIndex) {
      if (downloadDelegate.Error != null) {
        Debug.LogError(downloadDelegate.Error);
        if (displayers[messageIndex] != null) {
          displayers[messageIndex].DismissMessage();
        }
      } else if (downloadDelegate.DownloadedBundle != null && downloadDelegate.DownloadedBundle.mainAsset is GameObject) {
        var instance = Instantiate(downloadDelegate.DownloadedBundle.mainAsset) as GameObject;
        var prefab = instance.GetComponent<InboxMessageDisplayer>();
        ShowMessage(message, prefab, messageIndex);
        if (prefab == null) {
          Destroy(instance);
        }
      }

      // If no prefab was displayed yet, show a placeholder.
      if (displayers[messageIndex] == null) {
        ShowPlaceholder(message, messageIndex, false);
      }
    }

    /// <summary>
    /// Choosing the prefab takes three steps. The loading flag, then the presence of an AppAction,
    /// give the default. With no Style, the first StylePrefabs entry whose Style is a
    /// case-insensitive prefix of the Title overrides it. For example, Style "sale" matches Title
    /// "Sale today". Finally, an explicit Style that has a non-null prefab in StylePrefabDict wins.
    /// </summary>
    private void ShowPlaceholder (InboxMessage message, int messageIndex, bool loading) {
      bool shouldShowAction = !string.IsNullOrEmpty(message.AppAction);

      InboxMessageDisplayer prefab = loading ? LoadingPrefab : (shouldShowAction ? ActionPrefab : NoActionPrefab);

      if (string.IsNullOrEmpty(message.Style)) {
        prefab = StylePrefabs.Where(e => message.Title.StartsWith(e.Style, System.StringComparison.OrdinalIgnoreCase))
          .Select(e => e.Prefab).FirstOrDefault() ?? prefab;
      }

      if (!string.IsNullOrEmpty(message.Style) && StylePrefabDict.ContainsKey(message.Style) &&
        StylePrefabDict[message.Style] != null) {
        prefab = StylePrefabDict[message.Style];
      }

      InboxMessageDisplayer displayer = Instantiate (prefab) as InboxMessageDisplayer;
      ShowMessage(message, displayer, messageIndex);
    }

    private void ShowMessage (InboxMessage message, InboxMessageDisplayer messageDisplayer, int index) {
      if (messageDisplayer != null) {
        // With false, the local transform is kept, so the prefab lays out inside the container as
        // authored.
        messageDisplayer.transform.SetParent(MessageContainer.transform, false);
        messageDisplayer.gameObject.SetActive(true);
        messageDisplayer.SetInboxMessage(message);
        messageDisplayer.DisplayInInbox(this);
      } else {
        Debug.Log("Inbox message " + message.Title + "(" + message.ID + ") does not include a valid message displayer!");
      }
    }

    public void Close () {
      Destroy(gameObject);
    }

    void Update () {
      // Escape is also the back button on Android in Unity, so either one destroys the whole
      // inbox.
      if (Input.GetKeyUp(KeyCode.Escape)) {
        Close();
      }
    }

    public void MessageDisplayed(InboxMessageDisplayer displayer)
    {
      // Any displayer already in this message's slot is dismissed, so each message shows at most
      // one displayer.
      int index = messages.IndexOf(displayer.Message);
      if (displayers[index] != null) {
        displayers[index].DismissMessage();
      }
      displayers[index] = displayer;
      displayer.Message.IsRead = true;
    }

    public void MessageHidden(InboxMessageDisplayer displayer)
    {
      // This message may have already been dismissed by another message that had the same content
      // and wanted to show the content.
      int index = messages.IndexOf(displayer.Message);
      if (displayers[index] == displayer) {
        displayers[index] = null;
      }
    }

    #endregion
  }
}

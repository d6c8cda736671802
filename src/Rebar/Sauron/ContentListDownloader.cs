using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using ICSharpCode.SharpZipLib.GZip;

using Rebar.Util;

namespace Rebar.Sauron
{
  /// <summary>
  /// ContentListDownloader is a generic class that handles downloading a list of
  /// ContentListItems from the server. It should normally be subclassed so that
  /// calls are directed to the appropriate instance.
  /// </summary>
  public abstract class ContentListDownloader<TContent> where TContent : ContentListItem {
    #region Abstract

    /// <summary>
    /// Overridden by subclasses to construct a typed data structure from the
    /// data received from the server.
    /// </summary>
    /// <param name="obj">JSON object from server.</param>
    /// <param name="error">Placeholder for error message if object creation failed.</param>
    protected abstract TContent GenerateContent (JSONObject obj, out string error);

    /// <summary>
    /// Overridden to return the appropriate URL for requesting the list of new
    /// content.
    /// </summary>
    protected abstract string GetContentRequestURL ();

    // Support

    /// <summary>
    /// Overridden to return the JSON data tag that identifies content of this
    /// type.
    /// </summary>
    protected abstract string GetContentTag ();

    /// <summary>
    /// Overridden to return the path for the file that holds this content
    /// type's downloaded object list.
    /// </summary>
    protected abstract string GetContentPath ();

    #endregion

    #region Class Implementation

    public ContentListDownloader () {
      ContentList = new List<TContent>();
    }

    /// <summary>
    /// The current list of content.
    /// </summary>
    protected List<TContent> ContentList { get; private set; }

    /// <summary>
    /// Overridden by subclasses to add any additional data that will be sent to
    /// the server at the same time as the content request.
    /// </summary>
    protected virtual void WriteCustomRequestParameters(ExtendedDataOutputStream stream) {}

    /// <summary>
    /// Overriddend by subclasses to add any additional data that will be stored
    /// on disk for the content type.
    /// </summary>
    protected virtual void WriteCustomJSONData (JSONObject sourceObject) {}

    /// <summary>
    /// Overridden by subclasses. Called when the content list download has been
    /// canceled due to any sort of error.
    /// </summary>
    /// <param name="error">Error message describing reason for cancelation.</param>
    protected virtual void DownloadCanceled (string error) {}

    /// <summary>
    /// Overridden by subclasses. Called after a valid content list is parsed
    /// from requested data or from the device's disk.
    /// </summary>
    /// <param name="sourceObject">JSON object that contained the content list.</param>
    /// <param name="downloaded">Set if the content list was downloaded.</param>
    /// <param name="retry">Set if the server requested that the content list
    /// should be requested again to see if new content is waiting. (i.e hit
    /// download limit).</param>
    protected virtual void ContentLoadComplete (JSONObject sourceObject, bool downloaded, bool retry) {}

    /// <summary>
    /// Loads a previously saved content list from the device's disk.
    /// </summary>
    protected void LoadContentListFromDisk () {
      string contentPath = GetContentPath();;
      if (File.Exists(contentPath)) {
        string jsonString = File.ReadAllText(contentPath);
        // Unparseable file text becomes an empty object, so ContentList keeps its current value
        // and ContentLoadComplete still runs.
        JSONObject finalResult = JSONObject.Parse(jsonString) ?? new JSONObject();

        if (finalResult.ContainsKey(GetContentTag())) {
          JSONArray contentArray = finalResult.GetArray(GetContentTag());
          ContentList = GenerateContentList(contentArray);
        }

        // Runs whenever the file exists, even without the content tag, with downloaded and retry
        // both false; a missing file gives no callback at all.
        ContentLoadComplete(finalResult, false, false);
      }
    }

    /// <summary>
    /// Saves the current content list to the device's disk.
    /// </summary>
    public void SaveContentList () {
      JSONObject finalResult = new JSONObject();
      JSONArray contentArray = new JSONArray();
      foreach (TContent content in ContentList) {
        contentArray.Add(content.ToJSON());
      }

      finalResult[GetContentTag()] = new JSONValue(contentArray);
      // Subclass data goes into the same object that LoadContentListFromDisk later passes to
      // ContentLoadComplete.
      WriteCustomJSONData(finalResult);
      string contentDir = GetContentPath();;
      // The folder must exist before WriteAllText; Create does nothing when it is already there.
      new DirectoryInfo(Path.GetDirectoryName(contentDir)).Create();
      File.WriteAllText(contentDir, finalResult.ToString());
    }

    /// <summary>
    /// Generates a typed list of content from a JSON array of content data.
    /// </summary>
    /// <param name="objs">Objs.</param>
    protected List<TContent> GenerateContentList (JSONArray objs) {
      if (objs != null) {
        List<TContent> result = new List<TContent>(objs.Length);
        foreach (JSONValue val in objs) {
          string error;
          TContent newContent = GenerateContent(val.Obj, out error);
          // Items with an error are logged and dropped; a null item with no error is dropped
          // silently.
          if (!string.IsNullOrEmpty(error)) {
            Debug.LogError ("Error parsing conditional content: " + error);
          } else if (newContent != null) {
            result.Add(newContent);
          }
        }

        // Try sorting if needed.
        if (typeof(IComparable<TContent>).IsAssignableFrom(typeof(TContent))) {
          result.Sort();
        }

        return result;
      } else {
        // A null array gives an empty list, never null.
        return new List<TContent>(0);
      }
    }

    /// <summary>
    /// Connects to the server and downloads the latest list of content. Any
    /// changes are merged with the existing list and the updated list is saved
    /// again. Any references to missing content are deactivated until a new
    /// copy is actually downloaded from the bundle server.
    /// </summary>
    /// <returns>The enumerator for the download coroutine.</returns>
    /// <param name="timeout">Time in seconds before the request is canceled.
    /// Default is 15 seconds.</param>
    protected IEnumerator DoDownload (float timeout = 15) {
      // Create request.
      MemoryStream baseOutput = new MemoryStream();
      // The header is written uncompressed; only what goes through zipStream after it is gzipped.
      Sauron.WriteSauronHeader(baseOutput);
      GZipOutputStream zipStream = new GZipOutputStream(baseOutput);
      ExtendedDataOutputStream output = new ExtendedDataOutputStream(zipStream);

      WriteCustomRequestParameters(output);
      RequestParameters.Instance.WriteParametersToStream(output, RequestType.ContentList);
      // Close writes the gzip trailer, so it must come before ToArray or the body is cut short;
      // ToArray still works on a closed MemoryStream.
      output.Close();

      WWW request = new WWW(GetContentRequestURL(), baseOutput.ToArray());
      // The budget drains by frame time, e.g. the default 15 seconds lasts about 900 frames at 60
      // fps.
      while (!request.isDone && (timeout -= Time.deltaTime) >= 0) {
        yield return null;
      }
      if (!request.isDone) {
        string error = "Timeout while requesting content list for " + request.url;
        Debug.Log(error);
        DownloadCanceled(error);
        yield break;
      } else if (!string.IsNullOrEmpty(request.error)) {
        string error = "Failed to request content list: " + request.error;
        Debug.LogError(error);
        DownloadCanceled(error);
        yield break;
      }

      JSONObject result = JSONObject.Parse(request.text);
      if (result == null) {
        string error = "Invalid response while requesting content list";
        Debug.LogError(error);
        DownloadCanceled(error);
        yield break;
      } else if (result.ContainsKey("error")) {
        string error = "Error requesting content list: " + result.GetString("error");
        Debug.LogError(error);
        DownloadCanceled(error);
        yield break;
      }

      string contentTag = GetContentTag();
      bool shouldRetry = result.ContainsKey("retry") && result.GetBoolean("retry");

      // A response without the tag cancels instead of counting as an empty list, so MergeContent
      // never deletes every cached bundle because of it.
      if (!result.ContainsKey(contentTag)) {
        string error = "Response did not contain content list";
        Debug.LogError(error);
        DownloadCanceled(error);
        yield break;
      }

      // Merge before saving, and save before the callback, so subscribers see the list that is on
      // disk.
      List<TContent> tmpContent = GenerateContentList(result.GetArray(contentTag));
      MergeContent(tmpContent);
      SaveContentList();
      ContentLoadComplete(result, true, shouldRetry);
    }

    /// <summary>
    /// Items are the same content when their IDs match, whatever else differs.
    /// </summary>
    private class ContentComparerByID : IEqualityComparer<TContent> {
      public bool Equals (TContent a, TContent b) {
        return a.ID == b.ID;
      }

      public int GetHashCode (TContent obj) {
        return obj.ID.GetHashCode();
      }
    }

    private void MergeContent (List<TContent> newContent) {
      var comparerByID = new ContentComparerByID();
      // Items sharing an ID collapse to one entry here.
      var oldContentSet = new HashSet<TContent>(ContentList, comparerByID);
      var newContentSet = new HashSet<TContent>(newContent, comparerByID);

      // Find any content that was contained in our old list but not the new list.
      // They need to be deleted from the disk.
      var missingTokens = new HashSet<RemoteContentToken>();
      // Tokens are compared, not IDs: a bundle survives if any new item still refers to it, and an
      // item whose RCI changed loses its old bundle.
      foreach (TContent oldContent in ContentList) {
        var token = RemoteBundleManager.Instance.GetTokenForContent(oldContent.RCI);
        if (token != null) {
          missingTokens.Add(token);
        }
      }

      // Now remove any tokens from our missing list that are present in the new
      // list, since we still want to keep those.
      foreach (TContent content in newContent) {
        var token = RemoteBundleManager.Instance.GetTokenForContent(content.RCI);
        if (token != null) {
          missingTokens.Remove (token);
        }
      }

      // Now remove any tokens that actually are compeletly missing.
      foreach (RemoteContentToken token in missingTokens) {
        RemoteBundleManager.Instance.Delete(token);
      }


      // Prepare a dictionary of existing content so we can quickly get an item by ID.
      oldContentSet.IntersectWith(newContentSet);
      // Keyed through the ID comparer, so a new item looks up the old item with the same ID.
      var contentDict = new Dictionary<TContent, TContent>(comparerByID);
      foreach (TContent content in oldContentSet) {
        contentDict[content] = content;
      }


      // Now update new content in place.
      foreach (TContent content in newContent) {
        TContent oldContent;
        if (contentDict.TryGetValue(content, out oldContent)) {
          // If the content reference is unchanged, mark the existing bundle as used.
          if (oldContent.RCI.Equals(content.RCI)) {
            RemoteBundleManager.Instance.Use(oldContent.RCI);
          }
          // Runs whether or not the RCI changed.
          content.MergeWith(oldContent);
        }
      }
      
      // Old items with no ID in the new list are dropped here.
      ContentList = newContent;
    }

    #endregion
  }
}

/*
 * Uploads and downloads a player's save data through the Sauron server. Each request body is the
 * Sauron header followed by a gzip stream holding optional key/value flags, the shared request
 * parameters and, for uploads, the data. The public Transfer methods return at once: they hand a
 * coroutine to ThreadingUtil, and results come back only through the callback as an Error value.
 * AutoTransferSaveGame uses one PlayerPrefs integer as a day counter so the current save is
 * uploaded at most once per day. It rolls that counter back when the upload fails.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using ICSharpCode.SharpZipLib.GZip;

using Rebar.Saving;
using Rebar.Sauron.Util;
using Rebar.Util;

using UnityEngine;

namespace Rebar.Sauron
{
  public class GameDataTransfer
  {
    /// <summary>
    /// Because NoError is 0, a default Error value has type NoError and a null Detail.
    /// </summary>
    public struct Error
    {
      public enum Type { NoError = 0, NetworkError, ServerError };

      public readonly Type ErrorType;

      public readonly string Detail;

      public Error (Type type, string detail) {
        ErrorType = type;
        Detail = detail;
      }

      public static Error NoError { get { return new Error(Type.NoError, null); } }
    }

    ////////////////////////////////////////////////////////////////////////////

    private const string LastTransferDateKey = "GameDataTransferLastAutoUploadDate";

    /// <summary>
    /// Type codes of the response objects that DoTransferFromServer handles; other codes are
    /// skipped.
    /// </summary>
    private const byte ResponseTypeError = 1;
    private const byte ResponseTypeGameData = 2;

    private readonly string UploadURL = Sauron.Scheme + Sauron.HostName + "/uploadGameData";
    private readonly string DownloadURL = Sauron.Scheme + Sauron.HostName + "/downloadGameData";

    ////////////////////////////////////////////////////////////////////////////

    public GameDataTransfer () { }

    /// <summary>
    /// Created when the type is initialized; the public constructor still lets other instances
    /// exist.
    /// </summary>
    private static GameDataTransfer instance = new GameDataTransfer();

    public static GameDataTransfer Instance { get { return instance; } }

    /// <summary>
    /// Returns true only when an upload was started, not when it succeeded; the result of the
    /// transfer reaches only the callback below.
    /// </summary>
    public bool AutoTransferSaveGame () {
      AbstractSaveManager saveManager = AbstractSaveManager.AbstractInstance;

      if (saveManager == null) {
        return false;
      }

      DateTime now = GameTime.Now;
      // Counts 366 days per year after a base year so each calendar day gets its own increasing
      // number, leap years included. For example, day 10 of the year after the base gives 1 * 366
      // + 10 = 376.
      int today = (now.Year - 2016) * 366 + now.DayOfYear;
      if (today < 0) {
        return false;
      }

      int lastTransferDate = PlayerPrefs.GetInt(LastTransferDateKey);
      // GetInt returns 0 for a missing key, so on the first run the counter only records today and
      // nothing is uploaded.
      if (lastTransferDate == 0) {
        PlayerPrefs.SetInt(LastTransferDateKey, today);
        return false;
      }

      // A stored day later than today, for example after the clock was set back, is reset to today
      // without uploading.
      if (lastTransferDate > today) {
        PlayerPrefs.SetInt(LastTransferDateKey, today);
        return false;
      }

      if (lastTransferDate < today) {
        // Upload today.
        string jsonString = saveManager.SaveCurrentDataToString();
        if (string.IsNullOrEmpty(jsonString)) {
          return false;
        }

        byte[] jsonBytes = Encoding.UTF8.GetBytes(jsonString);

        // The day is stored before the transfer starts. A second call on the same day then does
        // nothing while this upload is still running.
        PlayerPrefs.SetInt(LastTransferDateKey, today);
  
        TransferToServer(jsonBytes, true, false, false, (Error error) => {
          if (error.ErrorType != Error.Type.NoError) {
            // Storing today - 1 makes lastTransferDate < today true on the next call, so the
            // upload is tried again.
            PlayerPrefs.SetInt(LastTransferDateKey, today - 1); // Undo date updates so we'll retry next run.
          }
        });

        return true;
      }

      return false;
    }

    public void TransferToServer (byte[] data, bool dontReplaceData, bool shortExpirationDate, bool sendRecoveryLink, Action<Error> callback = null) {
      ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(DoTransferToServer(data, dontReplaceData, shortExpirationDate, sendRecoveryLink, callback)), 0);
    }

    /// <summary>
    /// Flags are written only when set, each as a name followed by "true". The payload comes after
    /// the common parameters as an int length and then the raw bytes.
    /// </summary>
    private IEnumerator DoTransferToServer (byte[] data, bool dontReplaceData, bool shortExpirationDate, bool sendRecoveryLink, Action<Error> callback) {
      // Create request.
      MemoryStream baseOutput = new MemoryStream();
      Sauron.WriteSauronHeader(baseOutput);
      GZipOutputStream zipStream = new GZipOutputStream(baseOutput);
      ExtendedDataOutputStream output = new ExtendedDataOutputStream(zipStream);

      if (dontReplaceData) {
        output.WriteUTF("dontReplaceData");
        output.WriteUTF("true");
      }

      if (shortExpirationDate) {
        output.WriteUTF("shortExpirationDate");
        output.WriteUTF("true");
      }

      if (sendRecoveryLink) {
        output.WriteUTF("sendRecoveryLink");
        output.WriteUTF("true");
      }

      RequestParameters.Instance.WriteParametersToStream(output, RequestType.GameDataTransfer);

      output.WriteInt(data.Length);
      output.Write(data);

      output.Close();

      // A transport failure is reported as NetworkError. A body that does not parse as JSON, or
      // JSON with an "error" key, is reported as ServerError. Any other reply counts as success.
      using (SauronRequest request = new SauronRequest(null, UploadURL, baseOutput.ToArray())) {
        yield return request.MakeRequest();

        if (!string.IsNullOrEmpty(request.Error)) {
          string error = "Failed to transfer game data to the server: " + request.Error;
          Debug.LogError(error);
          if (callback != null) {
            callback(new Error(Error.Type.NetworkError, error));
          }
          yield break;
        }

        JSONObject result = JSONObject.Parse(request.Text);
        if (result == null) {
          string error = "Invalid response while transferring game data to the server";
          Debug.LogError(error);
          if (callback != null) {
            callback(new Error(Error.Type.ServerError, error));
          }
          yield break;
        } else if (result.ContainsKey("error")) {
          string error = "Error transferring game data to the server: " + result.GetString("error");
          Debug.LogError(error);
          if (callback != null) {
            callback(new Error(Error.Type.ServerError, error));
          }
          yield break;
        }
      }

      if (callback != null) {
        callback(Error.NoError);
      }
    }

    public void TransferFromServer (string gameDataKey, Action<byte[], Error> callback) {
      ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(DoTransferFromServer(gameDataKey, callback)), 0);
    }

    /// <summary>
    /// The key is sent as a "gameDataKey" pair ahead of the common parameters. No payload follows.
    /// </summary>
    private IEnumerator DoTransferFromServer (string gameDataKey, Action<byte[], Error> callback) {
      // Create request.
      MemoryStream baseOutput = new MemoryStream();
      Sauron.WriteSauronHeader(baseOutput);
      GZipOutputStream zipStream = new GZipOutputStream(baseOutput);
      ExtendedDataOutputStream output = new ExtendedDataOutputStream(zipStream);

      output.WriteUTF("gameDataKey");
      output.WriteUTF(gameDataKey);

      RequestParameters.Instance.WriteParametersToStream(output, RequestType.GameDataTransfer);

      output.Close();

      using (SauronRequest request = new SauronRequest(null, DownloadURL, baseOutput.ToArray())) {
        yield return request.MakeRequest();

        if (!string.IsNullOrEmpty(request.Error)) {
          string error = "Failed to transfer game data from the server: " + request.Error;
          Debug.LogError(error);
          if (callback != null) {
            callback(null, new Error(Error.Type.NetworkError, error));
          }
          yield break;
        }

        // The reply is a sequence of typed objects. The first error object or the first game-data
        // object ends the coroutine, and unknown types are logged and passed over.
        foreach (ResponseObject response in ResponseObject.ReadResponseObjects(request.Bytes)) {
          switch (response.Type) {
          case ResponseTypeError: {
            string error = "Server returned error: " + response.PayloadAsString;
            Debug.LogError(error);
            if (callback != null) {
              callback(null, new Error(Error.Type.ServerError, error));
            }
            yield break;
          }

          case ResponseTypeGameData: // Game data
            if (callback != null) {
              callback(response.Payload, Error.NoError);
            }
            yield break;

          default:
            Debug.Log("Skipping unknown object type " + response.Type + " of length " + response.Length);
            break;
          }
        }
      }
    }
  }
}

/*
 * Performs one session-control exchange with the Sauron server and turns the reply into a result
 * dictionary that is broadcast as SessionControlResponseNotification. Send writes the Sauron
 * header, then a gzip-compressed body holding a client timestamp, the request parameters from
 * RequestParameters.Instance and a zero byte, posts it through SauronRequest, and hands the reply
 * to ParseResponse. ParseResponse reads a sequence of code/length/payload records into keys such
 * as UserIDKey, AppInstanceIDKey, AppConfigKey and SNSResultKey, while AddError collects every
 * problem under ErrorKey. The notification is posted whether or not the exchange succeeded, so
 * listeners must check ErrorKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.GZip;
using Rebar.Util;
using Rebar.Sauron.Util;
using UnityEngine;

namespace Rebar.Sauron
{
    public class SauronClient
    {
        /// <summary>
        /// Record codes in the reply. Each record is one code byte followed by a four-byte payload
        /// length and the payload; code 0 ends the reply and has no length.
        /// </summary>
        private const int responseCodeEnd = 0;
        private const int responseCodeError = 1;
        private const int responseCodeUserID = 2;
        private const int responseCodeAppInstanceID = 3;
        private const int responseCodeAppConfig = 4;
        private const int responseCodeCurrentTime = 5;
        private const int responseCodeAnalyticsUnavailable = 6;
        private const int responseCodeSNSResult = 7;

        /// <summary>
        /// Prefixes and messages placed under ErrorKey; ErrorNoConnection is also used when the
        /// request does not complete.
        /// </summary>
        public const string ErrorBadResponse = "Bad response code: ";
        public const string ErrorNoConnection = "No Connection";
        public const string ErrorClient = "Client Error: ";
        /// <summary>
        /// Endpoint built from Sauron's scheme and host, evaluated once when each client is
        /// constructed.
        /// </summary>
        readonly string serverURL = Sauron.Scheme + Sauron.HostName + "/sessionControl";

        public SauronClient()
        {
        }

        /// <remarks>
        /// After calling this, be sure to check if a notification was received to verify that the server communication succeeded.
        /// If it failed, the result will contain the key "ErrorKey", which has the error as the value.
        /// Handling all errors (both server and local) is the responsibility of the callback registered with the notification.
        /// </remarks>
        public virtual IEnumerator Send(float timeout)
        {
            // Receives every outcome of this call, errors included, and is the payload of the
            // notification posted at the end.
            Dictionary<string, object> result = new Dictionary<string, object>();
            Sauron.Instance.LogVerbose("Client sending information to server.");
            byte[] baseOutputAsBytes = null;
            try
            {
                using (MemoryStream baseOutput = new MemoryStream())
                {
                    // The header is written to the plain stream before the gzip stream wraps it,
                    // so only what follows is compressed.
                    Sauron.WriteSauronHeader(baseOutput);
                    using (GZipOutputStream zipStream = new GZipOutputStream(baseOutput))
                    {
                        using (ExtendedDataOutputStream output = new ExtendedDataOutputStream(zipStream))
                        {
                            // Body layout inside the gzip data: client time in milliseconds, the
                            // parameter pairs ending in an empty key, then a 0 byte.
                            output.WriteLong(TimeManager.CurrentTimeMillis());
                            RequestParameters.Instance.WriteParametersToStream(output, RequestType.SessionControl);
                            
                            output.WriteByte(0); //end
                            output.Close();
                            // Read after Close, which a MemoryStream allows even once it is
                            // closed.
                            baseOutputAsBytes = baseOutput.ToArray();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // IO and web exceptions are reported as a lost connection, anything else as a
                // client error with the exception text. In both cases no request is made and only
                // the error notification is posted.
                if (exception is IOException || exception is WebException)
                {
                    Sauron.Instance.LogError("Probably a connection error trying to communicate with server: " + exception);
                    AddError(result, ErrorNoConnection);
                }
                else
                {
                    Sauron.Instance.LogError("Error trying to communicate with server: " + exception);
                    AddError(result, ErrorClient + exception);
                }
            }

            if (baseOutputAsBytes != null)
            {
                SauronRequest sauronRequest = new SauronRequest(null, serverURL, baseOutputAsBytes, null);
                // Wall-clock times around the request decide whether the server's timestamp is
                // trusted.
                DateTime beforeRequest = DateTime.Now;
                yield return sauronRequest.MakeRequest(true, timeout);
                DateTime afterRequest = DateTime.Now;

                try
                {
                    // A request that did not finish within the timeout counts as no connection.
                    if (!sauronRequest.Done)
                    {
                        AddError(result, SauronClient.ErrorNoConnection);
                    }
                    else if (!string.IsNullOrEmpty(sauronRequest.Error))
                    {
                        string error = "Request Error downloading App Config: " + sauronRequest.Error;
                        AddError(result, error);
                    }
                    else
                    {
						//  It's arguably a bug that we were validating against a timestamp received later than the response,
						//  since we construct an ExtendedDataInputStream that starts at the beginning of the response
						//  but only receive the timestamp mid-way into the response. We're now intentionally allowing that
						//  bug to prevent otherwise-correct trusted timestamps from being treated as untrusted.
                        bool timestampReliable = (afterRequest - beforeRequest).TotalSeconds < 20.0;
                        // A round trip under 20 seconds marks the server time as reliable; e.g. 3
                        // s passes, while 25 s makes the timestamp record be ignored. The response
                        // time is taken after the download, and the full byte length bounds every
                        // read.
                        ParseResponse(new ExtendedDataInputStream(new MemoryStream(sauronRequest.Bytes)),
                            result,
                            TimeManager.GetElapsedRealtime(),
                            timestampReliable,
                            sauronRequest.Bytes.Length);
                    }
                }
                catch (Exception exception)
                {
                    // Also catches exceptions thrown by ParseResponse itself, such as a bad length
                    // or a duplicate record key. Parsing then stops and the error is added, while
                    // results already read stay in the dictionary.
                    if (exception is IOException || exception is WebException)
                    {
                        Sauron.Instance.LogError("Probably a connection error trying to communicate with server: " + exception);
                        AddError(result, ErrorNoConnection);
                    }
                    else
                    {
                        Sauron.Instance.LogError("Error trying to communicate with server: " + exception);
                        AddError(result, ErrorClient + exception);
                    }
                }
            }

            // Posted in every case; RequestParameters.ServerResponse listens for it and reads the
            // IDs from the same keys.
            NotificationCenter.DefaultCenter.PostNotification(new Notification("SessionControlResponseNotification", null, result));

            AppConfig appConfig = result.Get<AppConfig, string, object>("AppConfigKey", null);
            Debug.Log(string.Format("Client disconnected, appConfigID = {0} current userID = {1} error = {2}",
                appConfig != null ? appConfig.appConfigID.ToString() : "none",
                RequestParameters.Instance.UserID,
                result.Get<string, string, object>("ErrorKey", string.Empty)));
        }

        /// <summary>
        /// Reads records until code 0, storing each known payload in result. Structural problems,
        /// such as too many records or lengths that run past totalLength, throw to the caller. A
        /// SegmentException inside one record is logged and added to ErrorKey, and parsing
        /// continues with the next record. totalLength must be the byte count of the stream from
        /// its start, since positions are measured against it.
        /// </summary>
        private void ParseResponse(ExtendedDataInputStream input, Dictionary<string, object> result, long responseTime, bool timestampReliable, long totalLength)
        {
            int i = 0;
            for (; ; i++)
            {
                // Caps the loop at 100 records, so a reply with 100 or more non-zero records
                // throws instead of parsing on.
                if (i >= 100) //A simple safety check in case the server sends a lot of data
                {
                    throw new Exception("More than 100 responses");
                }

                //Mini check to make sure that we have enough data to read at least the
                //response code and length, which are 1 byte and 4 bytes, respectively
                long remainingLength = totalLength - input.BaseStream.Position;
                // A position past the end gives a negative remainder; a position exactly at the
                // end gives 0, which still lets ReadByte try to read a code.
                if (remainingLength < 0)
                {
                    throw new Exception("Response not long enough. Length = " + totalLength + "; Remaining = " + remainingLength);
                }

                byte responseCode = input.ReadByte();
                if (responseCode == 0)
                {
                    //We've gotten to the end
                    break;
                }

                remainingLength = totalLength - input.BaseStream.Position;
                // Example: with totalLength 20 and position 18 after the code byte, 2 bytes remain
                // and the length cannot be read, so this throws.
                if (remainingLength < 4)
                {
                    throw new Exception("Response not long enough. Length = " + totalLength + "; Remaining = " + remainingLength);
                }
                int segmentLength = input.ReadInt();
                if (segmentLength < 0)
                {
                    throw new Exception("Invalid segment length: " + segmentLength);
                }

                remainingLength = totalLength - input.BaseStream.Position;
                // A segment may use exactly the remaining bytes but no more; e.g. 10 bytes left
                // and a length of 12 throws.
                if (segmentLength > remainingLength)
                {
                    throw new Exception("Segment longer than remaining response. Length = " + segmentLength + "; Remaining = " + remainingLength);
                }
                // Bounds the following reads to segmentLength bytes; each case calls EndSegment
                // after its reads.
                input.BeginSegment(segmentLength);
                try
                {
                    switch (responseCode)
                    {
                        case responseCodeError:
                            {
                                string error = input.ReadUTF();
                                AddError(result, error);
                                input.EndSegment();
                                break;
                            }
                        case responseCodeUserID:
                            {
                                ulong userID = input.ReadUnsignedLong();
                                input.EndSegment();
                                // Add throws if the key is already stored, so a reply with two
                                // user ID records ends parsing with an error reported by Send.
                                result.Add("UserIDKey", userID);
                                break;
                            }
                        case responseCodeAppInstanceID:
                            {
                                ulong appInstanceID = input.ReadUnsignedLong();
                                input.EndSegment();
                                result.Add("AppInstanceIDKey", appInstanceID);
                                break;
                            }
                        case responseCodeAppConfig:
                            {
                                // The app config payload is the ID followed by all remaining
                                // segment bytes, which become the config data.
                                long appConfigID = input.ReadUnsignedInt();
                                byte[] config = new byte[input.GetSegmentLengthRemaining()];
                                input.ReadFully(config);
                                input.EndSegment();
                                AppConfig appConfig = new AppConfig(appConfigID, config);
                                result.Add("AppConfigKey", appConfig);
                                break;
                            }
                        case responseCodeCurrentTime:
                            {
                                long serverTimestamp = input.ReadLong();
                                input.EndSegment();
                                // An unreliable timestamp is still read so the stream stays
                                // aligned, but it is not passed to TimeManager.
                                if (timestampReliable)
                                {
                                    TimeManager.Instance.SetReceivedTimestampFromServer(serverTimestamp, responseTime, "analytics");
                                }
                                break;
                            }
                        case responseCodeAnalyticsUnavailable:
                            {
                                // The payload is read and discarded; the only result is a warning.
                                input.ReadInt(); //lastInstanceID
                                input.EndSegment();
                                Sauron.Instance.LogWarning("Received analytics unavailable, but we were not expecting this.");
                                break;
                            }
                        case responseCodeSNSResult:
                            {
                                string snsResult = input.ReadUTF();
                                input.EndSegment();
                                result.Add("SNSResultKey", snsResult);
                                break;

                            }
                        default:
                            {
                                // Unknown codes are skipped using their declared length, so record
                                // types this client does not know do not break parsing.
                                input.SkipToEndOfSegment();
                                input.EndSegment();
                                break;
                            }
                    }
                }
                catch (SegmentException ex)
                {
                    // The error is recorded with the record's code, and the loop goes on to read
                    // the next record.
                    Sauron.Instance.LogError("Error reading response: " + responseCode + " with error: " + ex);
                    AddError(result, "Error reading response: " + responseCode);
                }
            }
        }

        /// <summary>
        /// Appends rather than replaces: an existing "No Connection" plus "x" becomes "No
        /// Connection\r\nx", so several failures in one call are all kept.
        /// </summary>
        private static void AddError(Dictionary<string, object> result, string error)
        {
            string existingError = result.Get<string, string, object>("ErrorKey", null);

            if (existingError != null)
            {
                result["ErrorKey"] = existingError + "\r\n" + error;
            }
            else
            {
                result["ErrorKey"] = error;
            }
        }

        /// <summary>
        /// Only use this from a unit test.
        /// </summary>
        internal void UnitTestFakeServerSendWithTimestamp(ExtendedDataInputStream fakeServerResponse, long fakeResponseTime, long fakeLength)
        {
            // Parses a supplied stream as a reply with a reliable timestamp. The result dictionary
            // is discarded, so only side effects such as the time update can be observed.
            Dictionary<string, object> result = new Dictionary<string, object>();
            this.ParseResponse(fakeServerResponse, result, fakeResponseTime, timestampReliable: true, totalLength: fakeLength);
        }
    }
}

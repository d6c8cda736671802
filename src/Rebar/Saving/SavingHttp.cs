/*
 * Sends one HTTP request on a thread-pool task through a single shared HttpClient, then runs the
 * callback on the Unity main thread with the status code, the body and the response's Date header.
 * A network failure or a timeout is logged and reported as status 0, with a null body and a null
 * date.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// One HTTP request off the main thread; the answer (status 0 when no answer came, the body,
    /// the server's clock) is handed back on the main thread.
    /// </summary>
    internal static class SavingHttp
    {
        /// <summary>
        /// Every call shares this client. A request that runs past 30 seconds is cancelled, which
        /// shows up below as a TaskCanceledException and so as status 0.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static void Send(HttpMethod method, string url, byte[] body, Action<int, byte[], DateTimeOffset?> callback)
        {
            // The dispatcher is read on the calling thread before the task starts, so the
            // background code only uses the captured reference.
            ThreadingUtil dispatcher = ThreadingUtil.Instance;
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
            }
            Task.Run(async () =>
            {
                int status = 0;
                byte[] answer = null;
                DateTimeOffset? date = null;
                try
                {
                    using (HttpResponseMessage response = await Client.SendAsync(request))
                    {
                        // SendAsync does not throw on an error status such as 404, so that status
                        // arrives here with its body.
                        status = (int)response.StatusCode;
                        date = response.Headers.Date;
                        answer = await response.Content.ReadAsByteArrayAsync();
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    UnityEngine.Debug.LogWarning("Request to " + url + " failed: " + e.Message);
                }
                // This line runs after a success and after a caught failure alike, so the callback
                // fires once with whatever values were filled in.
                dispatcher.RunOnUnityMainThread(() => callback(status, answer, date));
            });
        }
    }
}

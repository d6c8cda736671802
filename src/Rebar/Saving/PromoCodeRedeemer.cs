using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Rebar.Util;

namespace Rebar.Saving
{
    public enum PromoCodeResult
    {
        Available,
        Invalid,
        AlreadyRedeemed,
        Expired,
        NoConnection,
    }

    public static class PromoCodeResultExtensions
    {
        public static string GetErrorMessage(this PromoCodeResult result)
        {
            switch (result)
            {
                case PromoCodeResult.Available: return "Your code was redeemed.";
                case PromoCodeResult.Invalid: return "That code is not valid.";
                case PromoCodeResult.AlreadyRedeemed: return "That code has already been redeemed.";
                case PromoCodeResult.Expired: return "That code has expired.";
                default: return "Codes can't be redeemed right now. Check your internet connection and try again.";
            }
        }

        public static string GetErrorTitle(this PromoCodeResult result)
        {
            return result == PromoCodeResult.Available ? "Code Redeemed" : result == PromoCodeResult.NoConnection ? "No Connection" : "Invalid Code";
        }
    }

    /// <summary>
    /// Redeems promo codes with the promo-code service (ServerURL; none set: no connection). A
    /// redeemed code becomes an unclaimed transaction "promo.&lt;CODE&gt;" holding what the service
    /// says it gives, so a code counts once per save.
    /// </summary>
    public abstract class PromoCodeRedeemer
    {
        private const string TransactionPrefix = "promo.";

        /// <summary>
        /// Base URL of the promo-code service, e.g. "http://127.0.0.1:5000"; set by the host.
        /// </summary>
        public static string ServerURL;

        public ISaveGameBase SaveGame { get; internal set; }

        /// <summary>
        /// The start of the app links that carry codes ("scheme://codes?code=...").
        /// </summary>
        protected abstract string PromoCodeURLPrefix { get; }

        /// <summary>
        /// Whether the clock can be trusted for the codes' dates: the server's time is known.
        /// </summary>
        protected virtual bool CheckConnectedForDateAvailability()
        {
            return TimeUtil.HasServerTime;
        }

        /// <summary>
        /// Shows the redeemed code's transaction to claim (a code from a link, with no caller).
        /// </summary>
        protected abstract void ClaimPromoCodes();

        protected abstract void DisplayErrorMesssage(PromoCodeResult result);

        /// <summary>
        /// Checks the code with the service and, when it is good, adds its transaction and saves.
        /// The result goes to callback; without one, a good code opens the claim list and a bad one
        /// shows its error.
        /// </summary>
        public void HandleCode(string code, Action<PromoCodeResult> callback)
        {
            Action<PromoCodeResult> finish = result =>
            {
                if (callback != null)
                {
                    callback(result);
                }
                else if (result == PromoCodeResult.Available)
                {
                    ClaimPromoCodes();
                }
                else
                {
                    DisplayErrorMesssage(result);
                }
            };
            code = (code ?? string.Empty).Trim().ToUpperInvariant();
            if (code.Length == 0)
            {
                finish(PromoCodeResult.Invalid);
                return;
            }
            if (SaveGame.TransactionsBase.TransactionExists(TransactionPrefix + code))
            {
                finish(PromoCodeResult.AlreadyRedeemed);
                return;
            }
            if (string.IsNullOrEmpty(ServerURL) || !CheckConnectedForDateAvailability())
            {
                finish(PromoCodeResult.NoConnection);
                return;
            }
            string player = SaveGame.Identity.ID ?? AbstractSaveManager.DeviceID;
            string url = ServerURL.TrimEnd('/') + "/codes/" + Uri.EscapeDataString(code) + "?player=" + Uri.EscapeDataString(player);
            SavingHttp.Send(HttpMethod.Get, url, null, (status, body, date) =>
            {
                JSONObject answer = body == null ? null : JSONObject.Parse(Encoding.UTF8.GetString(body));
                PromoCodeResult result;
                if (answer == null || !Enum.TryParse(answer.GetString("result"), out result))
                {
                    finish(PromoCodeResult.NoConnection);
                    return;
                }
                if (result == PromoCodeResult.Available)
                {
                    Redeemed(code, AwardDataParser.Instance.ConstructFromDictionary(answer.GetObject("awd").ToDictionary()));
                }
                finish(result);
            });
        }

        /// <summary>
        /// A URL the app is opened with that starts with PromoCodeURLPrefix hands its "code" to
        /// HandleCode, which then opens the claim list or shows the error; other URLs are left alone.
        /// </summary>
        public void HandleURL(string url, Dictionary<string, object> query)
        {
            if (url.StartsWith(PromoCodeURLPrefix))
            {
                HandleCode(query.Get("code", string.Empty), null);
            }
        }

        private void Redeemed(string code, AwardData award)
        {
            var contents = new AwardData();
            foreach (AwardEntry entry in award.Select(e => e.GetEntryForTransaction(SaveGame)).Where(e => e != null))
            {
                contents.Add(entry);
            }
            SaveGame.TransactionsBase.AddTransaction(new TransactionData(TransactionPrefix + code, GameTime.Now, contents, false));
            if (AbstractSaveManager.AbstractInstance != null && AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == SaveGame)
            {
                AbstractSaveManager.AbstractInstance.SaveData();
            }
        }
    }
}

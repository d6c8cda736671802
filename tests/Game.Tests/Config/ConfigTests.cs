/*
 * Exercises the configuration layer: ConfigurationFileLoader choosing among the shipped
 * configuration, a copy in the data folder and a server download, value lookup with expressions,
 * ItemDatabase factories, and store purchases against a save. The nested classes are the smallest
 * concrete types the generic framework bases accept. Tests share static state: the asked list,
 * factories registered once in the static constructor, ServerBaseUrl, ConfigurationFile.Instance
 * and StoreItem.PurchaseResultFactory. Tests that change a global reset it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.GZip;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ConfigTests
    {
        class Config : ConfigurationFile
        {
            public Config(Dictionary<string, object> root) : base(root) { }
        }

        abstract class Thing : Item
        {
            protected Thing(Dictionary<string, object> dict, int index) : base(dict, index) { }
        }
        class Red : Thing { public Red(Dictionary<string, object> dict, int index) : base(dict, index) { } }
        class Blue : Thing { public Blue(Dictionary<string, object> dict, int index) : base(dict, index) { } }

        class Data : GameDataBase { }
        class Transactions : MergedTransactionDataBase { }
        class Main : MainDataBase<Data, Transactions>
        {
            public Main() : base(new IdentityData(), new Metadata(), new Data(), new Transactions()) { }
        }
        /// <summary>
        /// No URL prefix, and claiming and error display do nothing; it exists only as Save's type
        /// argument.
        /// </summary>
        class Promo : PromoCodeRedeemer
        {
            protected override string PromoCodeURLPrefix { get { return string.Empty; } }
            protected override void ClaimPromoCodes() { }
            protected override void DisplayErrorMesssage(PromoCodeResult result) { }
        }
        class Save : SaveGameBase<Main, Data, Transactions, Promo>
        {
            public Save() : base(new Data(), new IdentityData(), new Transactions()) { }
        }

        static ConfigTests()
        {
            // Each factory returns null for a type it does not build. They are registered in the
            // static constructor, so once per process rather than once per test.
            ItemDatabase<Thing>.AddItemFactory((index, type, dict, config) => type == "red" ? new Red(dict, index) : null);
            ItemDatabase<Thing>.AddItemFactory((index, type, dict, config) => type == "blue" ? new Blue(dict, index) : null);
        }

        /// <summary>
        /// Holds the messages the loader's dialog showed, in order; NewLoader clears it and the
        /// server test reads it to wait for the prompt.
        /// </summary>
        static readonly List<string> asked = new List<string>();

        static ConfigurationFileLoader<Config> NewLoader()
        {
            TestSupport.Reset();
            asked.Clear();
            // The version fills {0} in both templates. The dialog callback records its message and
            // calls onClose(true) at once, so every prompt is answered as agreed.
            return new ConfigurationFileLoader<Config>("tacklebox", new GZippedConfigurationFileReader(new JSONConfigurationFileReader()),
                "https://config.example/configuration/tacklebox {0}.json.gz", "https://mirror.example/tacklebox {0}.json.gz",
                root => new Config(root), (message, title, ok, cancel, onClose) => { asked.Add(message); onClose(true); });
        }

        static byte[] Gzip(string json)
        {
            var output = new MemoryStream();
            // The gzip trailer is written when the stream is disposed, so the bytes are read after
            // the using block; MemoryStream.ToArray works on a closed stream.
            using (var gzip = new GZipOutputStream(output))
            {
                byte[] data = Encoding.UTF8.GetBytes(json);
                gzip.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        static Dictionary<string, object> Root(string json)
        {
            return new JSONConfigurationFileReader().Read(Encoding.UTF8.GetBytes(json));
        }

        [Fact]
        public void TheShippedCopyLoadsAndANewerCopyInTheDataFolderWins()
        {
            var loader = NewLoader();
            loader.InitializeConfigurationFile();
            Assert.Equal(1, loader.LoadedRevision);
            Assert.Equal(3, loader.Instance.GetIntValue("MulligansAllowed"));

            // A gzipped cache copy with a higher revision than the shipped one (2 > 1) wins on
            // reinitialization.
            File.WriteAllBytes(loader.CachePath, Gzip("{\"revision\": 2, \"values\": {\"MulligansAllowed\": 5}}"));
            loader.InitializeConfigurationFile();
            Assert.Equal(2, loader.LoadedRevision);
            Assert.Equal(5, loader.Instance.GetIntValue("MulligansAllowed"));
        }

        /// <summary>
        /// Cases: a truncated document, an array root instead of an object, and a revision equal to
        /// the shipped one; each must leave the shipped revision 1 loaded.
        /// </summary>
        [Theory]
        [InlineData("{\"revision\": 2, \"values\": {\"MulligansAllowed\": ")]
        [InlineData("[2, 5]")]
        [InlineData("{\"revision\": 1, \"values\": {\"MulligansAllowed\": 5}}")]
        public void ABrokenOrNotNewerCopyInTheDataFolderIsNotUsed(string cached)
        {
            var loader = NewLoader();
            File.WriteAllBytes(loader.CachePath, Encoding.UTF8.GetBytes(cached));
            loader.InitializeConfigurationFile();
            Assert.Equal(1, loader.LoadedRevision);
            Assert.Equal(3, loader.Instance.GetIntValue("MulligansAllowed"));
        }

        [Fact]
        public void ANewerCopyFromTheServerIsKeptAndLoadedWhenTheUserAgrees()
        {
            var loader = NewLoader();
            var listener = new HttpListener();
            // Port 0 makes the system pick a free port, which is read and then released for
            // HttpListener.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var paths = new List<string>();
            var server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Throws once the listener is stopped in the finally block below; the
                        // empty catch then ends the thread.
                        HttpListenerContext context = listener.GetContext();
                        paths.Add(context.Request.Url.AbsolutePath);
                        // The primary URL is down; the fallback answers.
                        byte[] body = paths.Count == 1 ? new byte[0] : Gzip("{\"revision\": 4, \"values\": {\"MulligansAllowed\": 9}}");
                        context.Response.StatusCode = paths.Count == 1 ? 503 : 200;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            server.Start();
            try
            {
                ConfigurationFileLoader.ServerBaseUrl = "http://127.0.0.1:" + port;
                loader.InitializeConfigurationFile();
                // The download doesn't finish inside InitializeConfigurationFile: revision 1 is
                // still loaded when it returns.
                Assert.Equal(1, loader.LoadedRevision);
                Assert.True(TestSupport.StepUntil(() => asked.Count > 0));
            }
            finally
            {
                ConfigurationFileLoader.ServerBaseUrl = null;
                listener.Stop();
            }
            // The primary URL is requested first (answered 503), then the mirror. Each template's
            // path is kept with {0} as Application.version and the space escaped as %20.
            Assert.Equal(new[] { "/configuration/tacklebox%20" + Application.version + ".json.gz", "/tacklebox%20" + Application.version + ".json.gz" }, paths);
            Assert.Single(asked);
            Assert.True(File.Exists(loader.CachePath));
            // The dialog agreed, so the downloaded revision 4 is expected both in the cache file
            // and loaded.
            Assert.Equal(4, loader.LoadedRevision);
            Assert.Equal(9, loader.Instance.GetIntValue("MulligansAllowed"));
        }

        [Fact]
        public void AValueWrittenAsAnExpressionIsEvaluatedWithTheContext()
        {
            var config = new Config(Root("{\"values\": {\"Extra\": \"300 - 60 * count\", \"Chance\": 0.25, \"Flag\": true, \"Bad\": \"1 +\", \"Text\": \"Hi {0}\"}}"));
            // With count = 2: 300 - 60 * 2 = 180. Without variables the same text is expected to
            // give 300, as if count were 0.
            Assert.Equal(180, config.GetIntValue("Extra", new EvaluatorVariables { { "count", 2 } }, 0));
            Assert.Equal(300, config.GetIntValue("Extra"));
            Assert.Equal(0.25, config.GetValue("Chance", null, 1));
            Assert.True(config.GetBoolValue("Flag"));
            // A text that doesn't parse ("1 +") and a missing key both give the default 7.
            Assert.Equal(7, config.GetValue("Bad", null, 7));
            Assert.Equal(7, config.GetValue("Missing", null, 7));
            Assert.Equal("Hi {0}", config.GetStringValue("Text"));
        }

        [Fact]
        public void ItemFactoriesPickTheClassByType()
        {
            // Items: blue a, red b, green c that no factory builds, and a bare 5; only a and b are
            // expected to remain, in list order.
            var db = new ItemDatabase<Thing>((List<object>)Root("{\"items\": [{\"id\": \"a\", \"type\": \"blue\"}, {\"id\": \"b\", \"type\": \"red\"}, {\"id\": \"c\", \"type\": \"green\"}, 5]}")["items"], null);
            Assert.IsType<Blue>(db.Get("a"));
            Assert.IsType<Red>(db.Get<Red>("b"));
            Assert.Null(db.Get<Blue>("b"));
            Assert.Null(db.Get("c"));
            Assert.Equal(new[] { "a", "b" }, db.GetItems().Select(e => e.ID));
        }

        [Fact]
        public void AStoreItemCostsItsPriceIsRefusedWhenShortAndInAppItemsGoUnpaid()
        {
            StandInEngine.Reset();
            var config = new Config(Root("{\"store\": [{\"id\": \"rod\", \"item\": \"rod_x\", \"currency\": \"basic\", \"price\": 30}," +
                " {\"id\": \"gems\", \"iapID\": \"com.example.gems\", \"item\": \"gems_x\"}]}"));
            // Made the shared configuration for the purchases and cleared in finally, where the
            // saved factory is also put back.
            ConfigurationFile.Instance = config;
            // The framework's results (the game's, installed with its config, ask the player first).
            IPurchaseResultFactory gameFactory = StoreItem.PurchaseResultFactory;
            StoreItem.PurchaseResultFactory = new DefaultPurchaseResultFactory();
            var save = new Save();
            // Balance 50: the first rod leaves 50 - 30 = 20, the second needs 30 and fails, and
            // the in-app gems item is expected to fail with nothing granted.
            save.GameDataBase.Currency.Earn(CurrencyType.Basic, 50);
            var results = new List<string>();
            // Each outcome callback appends its label, so results holds one entry per purchase, in
            // call order.
            Action<string> buy = id => config.Store.Get(id).Purchase(save, "test").HandlePurchaseResult(save, () => results.Add("paid"), () => results.Add("failed"), () => results.Add("cancelled"));
            try
            {
                buy("rod");
                buy("rod");
                buy("gems");
            }
            finally
            {
                ConfigurationFile.Instance = null;
                StoreItem.PurchaseResultFactory = gameFactory;
            }
            Assert.Equal(new[] { "paid", "failed", "failed" }, results);
            Assert.Equal(20, save.Currency.Basic.Balance);
            Assert.Equal(1, save.Inventory["rod_x"]);
            Assert.Equal(0, save.Inventory["gems_x"]);
        }
    }
}

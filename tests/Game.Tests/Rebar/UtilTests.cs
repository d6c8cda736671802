/*
 * Covers general utilities. It tests the notification center's delivery order, its sender filter
 * and removal during a post, and the dictionary readers that convert configuration values. It also
 * tests purchase signature checks against a temporary RSA key, and the extended data streams with
 * their length-prefixed segments. Observers use notification names local to these tests on the
 * default center. The replaced purchase public key is restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Prime31;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using Xunit;

namespace Tests
{
    public class UtilTests
    {
        /// <summary>
        /// Records each notification as id:n, where n comes from the notification's user info and
        /// is 0 when absent. It can also run extra code after hearing.
        /// </summary>
        class Listener
        {
            public readonly List<string> Heard;
            readonly string id;
            public Action<Notification> OnHear;
            public Listener(string id, List<string> heard) { this.id = id; Heard = heard; }
            public void Hear(Notification note) { Heard.Add(id + ":" + note.UserInfo.Get("n", 0)); OnHear?.Invoke(note); }
        }

        [Fact]
        public void NotificationsReachObserversInOrderFilteredBySender()
        {
            var heard = new List<string>();
            object sender = new object();
            Listener a = new Listener("a", heard), b = new Listener("b", heard), c = new Listener("c", heard);
            var center = NotificationCenter.DefaultCenter;
            center.AddObserver(b.Hear, "UtilTests.Order");
            center.AddObserver(a.Hear, "UtilTests.Order", sender);
            center.AddObserver(c.Hear, "UtilTests.Other");
            // The first post comes from sender, so b (registered for any sender) and a (registered
            // for sender only) both hear it, in the order they were added.
            center.PostNotification("UtilTests.Order", sender, new Dictionary<string, object> { { "n", 1 } });
            // A post from a different object reaches only b.
            center.PostNotification("UtilTests.Order", new object(), new Dictionary<string, object> { { "n", 2 } });
            center.RemoveObserver(b, "UtilTests.Order");
            center.PostNotification("UtilTests.Order", sender, new Dictionary<string, object> { { "n", 3 } });
            center.RemoveObserver(a);
            center.RemoveObserver(c);
            // No observers remain at this point, so this post is not heard.
            center.PostNotification("UtilTests.Order", sender);
            Assert.Equal(new[] { "b:1", "a:1", "b:2", "a:3" }, heard);
        }

        [Fact]
        public void RemovingObserversDuringAPostIsSafe()
        {
            var heard = new List<string>();
            Listener a = new Listener("a", heard), b = new Listener("b", heard);
            var center = NotificationCenter.DefaultCenter;
            // a removes both observers while the first post is being delivered. b is not called
            // for that post, and the second post reaches nobody.
            a.OnHear = note => { center.RemoveObserver(a); center.RemoveObserver(b); };
            center.AddObserver(a.Hear, "UtilTests.Remove");
            center.AddObserver(b.Hear, "UtilTests.Remove");
            center.PostNotification("UtilTests.Remove", null);
            center.PostNotification("UtilTests.Remove", null);
            Assert.Equal(new[] { "a:0" }, heard);
        }

        [Fact]
        public void ConfigReadsConvertNumbersAndFollowNestedShapes()
        {
            var root = JSONObject.Parse(@"{ ""fish"": [ { ""id"": ""bass"", ""hp"": 40, ""maxTension"": 7.5, ""depth"": ""Deep"" } ],
                ""awards"": { ""dailySpin"": [ ""a"", ""b"" ], ""dur"": ""rod1, rod2"" },
                ""app"": { ""adInfo"": { ""timeout"": 12 } }, ""flag"": true, ""weight"": 1.15, ""when"": ""2024-03-01T10:00:00Z"" }").ToDictionary();
            var fish = (Dictionary<string, object>)root.GetList("fish")[0];
            // The type of the default decides the conversion. The JSON 40 comes back as an int,
            // 7.5 comes back as a float, and a missing key returns its default.
            Assert.Equal(40, fish.GetValueType("hp", 50));
            Assert.Equal(7.5f, fish.GetValueType("maxTension", 10f));
            Assert.Equal(0.15f, fish.GetValueType("visibility", 0.15f));
            Assert.Equal(DayOfWeek.Thursday, fish.GetValueType("missing", DayOfWeek.Thursday));
            var days = new Dictionary<string, object> { { "name", "friday" }, { "number", 3L } };
            // Enums can be read from a lowercase name or from a number. A 3 is Wednesday because
            // DayOfWeek counts from Sunday as 0.
            Assert.Equal(DayOfWeek.Friday, days.GetValueType("name", DayOfWeek.Monday));
            Assert.Equal(DayOfWeek.Wednesday, days.GetValueType("number", DayOfWeek.Monday));
            Assert.Equal("bass", fish.Get("id", string.Empty));
            // A number read with a string default comes back as its text.
            Assert.Equal("1.15", root.Get("weight", "0"));
            Assert.True(root.Get<bool, string, object>("flag", false));
            Assert.Equal(12f, root.GetChildDictionary("app", "adInfo").Get<float>("timeout", 30f));
            // A missing level anywhere in the path gives null, yet reading a key through a missing
            // child still returns the default.
            Assert.Null(root.GetChildDictionary("app", "missing", "x"));
            Assert.Equal(30f, root.GetChildDictionary("nothing").Get<float>("timeout", 30f));
            Assert.Equal(new object[] { "a", "b" }, root.GetChildDictionary("awards").GetList<string>("dailySpin"));
            // With a separator, one string is split into a list and the spaces around each entry
            // are removed.
            Assert.Equal(new object[] { "rod1", "rod2" }, root.GetChildDictionary("awards").GetList<string>("dur", ','));
            Assert.Null(root.GetList("missing"));
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), root.GetDateTime("when", DateTime.MinValue, DateTime.MinValue));
            Assert.True(new Dictionary<string, int> { { "bass", 2 } }.DictionaryEquals(new Dictionary<string, int> { { "bass", 2 } }));
            Assert.False(new Dictionary<string, int> { { "bass", 2 } }.DictionaryEquals(new Dictionary<string, int> { { "bass", 3 } }));
        }

        static string Verify(string json, string signedJson, RSA key)
        {
            string result = null;
            // Builds a purchase whose signature is an RSA PKCS#1 SHA-1 signature of signedJson
            // made with key, while its original JSON is json. Verification reports "ok" or an
            // error message through the two callbacks.
            var purchase = new IAPPurchase(new GooglePurchase
            {
                productId = "coins_100", orderId = "GPA.1234", purchaseToken = new string('t', 120), originalJson = json,
                signature = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(signedJson), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1)),
            });
            SignatureVerificator.VerifyPurchase(purchase, () => result = "ok", error => result = error);
            return result;
        }

        [Fact]
        public void SignedPurchaseVerifiesAndTamperedOneIsRefused()
        {
            string gameKey = InAppPurchaseDatabase.PublicKey;
            using (RSA key = RSA.Create(2048))
            {
                try
                {
                    // Verification uses InAppPurchaseDatabase.PublicKey, so it is swapped for the
                    // public half of the fresh key and restored in the finally block.
                    InAppPurchaseDatabase.PublicKey = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());
                    string json = "{\"orderId\":\"GPA.1234\",\"productId\":\"coins_100\",\"purchaseState\":0}";
                    Assert.Equal("ok", Verify(json, json, key));
                    // Changing the product ID after signing means the signature no longer matches,
                    // so verification is refused.
                    Assert.Equal("Could not verify purchase from signature", Verify(json.Replace("coins_100", "coins_999"), json, key));
                }
                finally
                {
                    InAppPurchaseDatabase.PublicKey = gameKey;
                }
            }
        }

        [Fact]
        public void DataStreamsRoundTripParametersAndSegments()
        {
            var ms = new MemoryStream();
            var output = new ExtendedDataOutputStream(ms);
            // Request parameters as RequestParameters writes them: UTF pairs, then an empty marker.
            output.WriteLong(-2);
            output.WriteUTF("name");
            output.WriteUTF("Zoë \0 🐟");
            output.WriteUTF(string.Empty);
            // Response segments as SauronClient reads them: code, length, payload.
            output.WriteByte(2); output.WriteInt(8); output.WriteUnsignedLong(ulong.MaxValue);
            output.WriteByte(4); output.WriteInt(7); output.WriteUnsignedInt(0xFFFFFFFFL); output.Write(new byte[] { 1, 2, 3 });
            output.WriteByte(9); output.WriteInt(2); output.Write(new byte[] { 5, 6 });
            // This segment declares 4 bytes, which is too few for the 8-byte long read later.
            output.WriteByte(5); output.WriteInt(4); output.WriteInt(7);
            // A zero code ends the response.
            output.WriteByte(0);
            output.Close();

            var input = new ExtendedDataInputStream(new MemoryStream(ms.ToArray()));
            Assert.Equal(-2, input.ReadLong());
            Assert.Equal("name", input.ReadUTF());
            Assert.Equal("Zoë \0 🐟", input.ReadUTF());
            Assert.Equal(string.Empty, input.ReadUTF());

            Assert.Equal(2, input.ReadByte());
            // BeginSegment limits reads to the given length, and EndSegment moves the stream past
            // the segment.
            input.BeginSegment(input.ReadInt());
            Assert.Equal(ulong.MaxValue, input.ReadUnsignedLong());
            input.EndSegment();

            Assert.Equal(4, input.ReadByte());
            input.BeginSegment(input.ReadInt());
            Assert.Equal(0xFFFFFFFFL, input.ReadUnsignedInt());
            // After the 4-byte unsigned int, 3 of the segment's 7 bytes remain.
            var rest = new byte[input.GetSegmentLengthRemaining()];
            input.ReadFully(rest);
            input.EndSegment();
            Assert.Equal(new byte[] { 1, 2, 3 }, rest);

            Assert.Equal(9, input.ReadByte());
            input.BeginSegment(input.ReadInt());
            // Skipping discards the unread payload, so the next code byte is read from the right
            // place.
            input.SkipToEndOfSegment();
            input.EndSegment();

            // A read past its segment throws and leaves the stream at the next segment.
            Assert.Equal(5, input.ReadByte());
            input.BeginSegment(input.ReadInt());
            Assert.Throws<SegmentException>(() => input.ReadLong());
            // The 0 read here is the end marker written after the short segment.
            Assert.Equal(0, input.ReadByte());
        }
    }
}

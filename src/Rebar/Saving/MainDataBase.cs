using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Rebar.Saving
{
    /// <summary>
    /// Who saved it, when and from which device.
    /// </summary>
    [Serializable]
    public class Metadata
    {
        public DateTime SaveDate;
        public string SavingDeviceID;
        public string SavingDeviceName;
        /// <summary>
        /// The lowest AbstractSaveManager.DataVersion that can read the save.
        /// </summary>
        public int MinimumVersion;

        public Metadata()
        {
        }

        public Metadata(DateTime saveDate, string savingDeviceID, string savingDeviceName, int minimumVersion)
        {
            SaveDate = saveDate;
            SavingDeviceID = savingDeviceID;
            SavingDeviceName = savingDeviceName;
            MinimumVersion = minimumVersion;
        }
    }

    /// <summary>
    /// The linked account: provider key ("facebook") and the account's id there; null when none.
    /// </summary>
    [Serializable]
    public class IdentityData
    {
        public string ID;
        public string Provider;
    }

    /// <summary>
    /// One stored save: each part is kept as bytes (reflection-serialized JSON) and/or as its object,
    /// either made from the other on first use. The whole is written with BinaryFormatter
    /// (ISerializable), which stores only the bytes.
    /// </summary>
    [Serializable]
    public abstract class MainDataBase<TGameData, TMergedTransactionData> : ISerializable
        where TGameData : GameDataBase
        where TMergedTransactionData : MergedTransactionDataBase
    {
        private IdentityData identity;
        private Metadata metadata;
        private TGameData gameData;
        private TMergedTransactionData transactionData;
        private byte[] identityBytes;
        private byte[] metadataBytes;
        private byte[] gameBytes;
        private byte[] transactionBytes;

        protected MainDataBase(SerializationInfo info, StreamingContext context)
        {
            identityBytes = (byte[])info.GetValue("IdentityBytes", typeof(byte[]));
            metadataBytes = (byte[])info.GetValue("MetadataBytes", typeof(byte[]));
            gameBytes = (byte[])info.GetValue("GameBytes", typeof(byte[]));
            transactionBytes = (byte[])info.GetValue("TransactionBytes", typeof(byte[]));
        }

        protected MainDataBase(IdentityData identity, Metadata metadata, TGameData gameData, TMergedTransactionData transactionData)
        {
            this.identity = identity;
            this.metadata = metadata;
            this.gameData = gameData;
            this.transactionData = transactionData;
        }

        protected MainDataBase(byte[] identity, byte[] metadata, byte[] game, byte[] transactions)
        {
            identityBytes = identity;
            metadataBytes = metadata;
            gameBytes = game;
            transactionBytes = transactions;
        }

        public IdentityData Identity
        {
            get { return BytesToObject(identityBytes, ref identity); }
        }

        public Metadata Metadata
        {
            get { return BytesToObject(metadataBytes, ref metadata); }
        }

        public TGameData GameData
        {
            get { return BytesToObject(gameBytes, ref gameData); }
        }

        public TMergedTransactionData TransactionData
        {
            get { return BytesToObject(transactionBytes, ref transactionData); }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IdentityBytes", ObjectToBytes(identity, ref identityBytes), typeof(byte[]));
            info.AddValue("MetadataBytes", ObjectToBytes(metadata, ref metadataBytes), typeof(byte[]));
            info.AddValue("GameBytes", ObjectToBytes(gameData, ref gameBytes), typeof(byte[]));
            info.AddValue("TransactionBytes", ObjectToBytes(transactionData, ref transactionBytes), typeof(byte[]));
        }

        /// <summary>
        /// Reads every part now, so that unreadable data shows at once (throws).
        /// </summary>
        public virtual void DeserializeAll()
        {
            BytesToObject(identityBytes, ref identity);
            BytesToObject(metadataBytes, ref metadata);
            BytesToObject(gameBytes, ref gameData);
            BytesToObject(transactionBytes, ref transactionData);
        }

        /// <summary>
        /// Keeps only the bytes, so that later changes to the live objects don't reach this copy.
        /// </summary>
        public virtual void ClearDataForDiff()
        {
            ObjectToBytes(identity, ref identityBytes);
            ObjectToBytes(metadata, ref metadataBytes);
            ObjectToBytes(gameData, ref gameBytes);
            ObjectToBytes(transactionData, ref transactionBytes);
            identity = null;
            metadata = null;
            gameData = null;
            transactionData = null;
        }

        public virtual bool DataIdenticalExceptMetadata(MainDataBase<TGameData, TMergedTransactionData> other)
        {
            return compareBytes(ObjectToBytes(identity, ref identityBytes), ObjectToBytes(other.identity, ref other.identityBytes))
                && compareBytes(ObjectToBytes(gameData, ref gameBytes), ObjectToBytes(other.gameData, ref other.gameBytes))
                && compareBytes(ObjectToBytes(transactionData, ref transactionBytes), ObjectToBytes(other.transactionData, ref other.transactionBytes));
        }

        /// <summary>
        /// The object, read from bytes the first time; null when there are neither.
        /// </summary>
        protected static T BytesToObject<T>(byte[] bytes, ref T obj)
        {
            if (obj == null && bytes != null)
            {
                obj = ReflectionDeserializer.Deserialize<T>(bytes);
            }
            return obj;
        }

        /// <summary>
        /// The bytes, written from the object the first time; null when there are neither.
        /// </summary>
        protected static byte[] ObjectToBytes<T>(T obj, ref byte[] bytes)
        {
            if (bytes == null && obj != null)
            {
                bytes = ReflectionSerializer.SerializeToBytes(obj);
            }
            return bytes;
        }

        protected static bool compareBytes(byte[] a, byte[] b)
        {
            return a == null ? b == null : b != null && a.SequenceEqual(b);
        }
    }
}

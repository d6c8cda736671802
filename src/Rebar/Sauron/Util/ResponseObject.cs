using System.Collections.Generic;
using System.IO;
using System.Text;
using Rebar.Util;

namespace Rebar.Sauron.Util
{
	/// <summary>
	/// One object of a server response: a type byte, a 4-byte big-endian length and that many payload
	/// bytes. Type 0 ends the response.
	/// </summary>
	public class ResponseObject
	{
		private ResponseObject(byte type, byte[] payload)
		{
			Type = type;
			Payload = payload;
		}

		public byte Type { get; private set; }
		public byte[] Payload { get; private set; }

		public int Length
		{
			get { return Payload.Length; }
		}

		public string PayloadAsString
		{
			get { return Encoding.UTF8.GetString(Payload); }
		}

		/// <summary>
		/// Throws when the bytes end in the middle of an object or before type 0.
		/// </summary>
		public static List<ResponseObject> ReadResponseObjects(byte[] bytes)
		{
			var input = new ExtendedDataInputStream(new MemoryStream(bytes));
			var result = new List<ResponseObject>();
			for (byte type = input.ReadByte(); type != 0; type = input.ReadByte())
			{
				int length = input.ReadInt();
				if (length < 0)
				{
					throw new IOException("Invalid response object length: " + length);
				}
				var payload = new byte[length];
				input.ReadFully(payload);
				result.Add(new ResponseObject(type, payload));
			}
			return result;
		}
	}
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using Rebar.Util;
using ICSharpCode.SharpZipLib.GZip;

namespace Rebar.Config {

	/// <summary>
	/// Turns the bytes of a configuration file into its root dictionary; throws on unreadable data.
	/// </summary>
	public interface IConfigurationFileReader {
		Dictionary<string, object> Read(byte[] data);
	}

	/// <summary>
	/// UTF-8 JSON whose root is an object. Objects become Dictionary&lt;string, object&gt;, arrays
	/// List&lt;object&gt;, whole numbers long, other numbers double.
	/// </summary>
	public class JSONConfigurationFileReader : IConfigurationFileReader {

		public Dictionary<string, object> Read(byte[] data) {
			JSONObject root = JSONObject.Parse(Encoding.UTF8.GetString(data));
			if (root == null) {
				throw new InvalidDataException("The configuration is not a JSON object");
			}
			return root.ToDictionary();
		}
	}

	/// <summary>
	/// Unzips gzip data for the inner reader; data that is not gzip (no gzip magic bytes) goes to
	/// the inner reader as it is, so the copy shipped with the game may be plain.
	/// </summary>
	public class GZippedConfigurationFileReader : IConfigurationFileReader {

		readonly IConfigurationFileReader inner;

		public GZippedConfigurationFileReader(IConfigurationFileReader inner) {
			this.inner = inner;
		}

		public Dictionary<string, object> Read(byte[] data) {
			if (data.Length < 2 || data[0] != 0x1f || data[1] != 0x8b) {
				return inner.Read(data);
			}
			using (var input = new GZipInputStream(new MemoryStream(data)))
			using (var output = new MemoryStream()) {
				input.CopyTo(output);
				return inner.Read(output.ToArray());
			}
		}
	}
}

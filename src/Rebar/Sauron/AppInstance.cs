using System;
using System.IO;
using System.Linq;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// What the server is told about this install: app and OS versions, device model and screen
	/// sizes, and the app instance ID the server gave it.
	/// </summary>
	public class AppInstance
	{
		private ulong appInstanceID;

		public AppInstance()
		{
		}

		public AppInstance(long versionCode, string versionName, string deviceType, long osVersionCode, string osVersionName,
			int screenWidth, int screenHeight, int deviceWidth, int deviceHeight)
		{
			VersionCode = versionCode;
			VersionName = versionName;
			DeviceType = deviceType;
			OsVersionCode = osVersionCode;
			OsVersionName = osVersionName;
			ScreenWidth = screenWidth;
			ScreenHeight = screenHeight;
			DeviceWidth = deviceWidth;
			DeviceHeight = deviceHeight;
		}

		public long VersionCode { get; private set; }
		public string VersionName { get; private set; }
		public string DeviceType { get; private set; }
		public long OsVersionCode { get; private set; }
		public string OsVersionName { get; private set; }
		public int ScreenWidth { get; private set; }
		public int ScreenHeight { get; private set; }
		public int DeviceWidth { get; private set; }
		public int DeviceHeight { get; private set; }

		public ulong GetAppInstanceID()
		{
			return appInstanceID;
		}

		public void SetAppInstanceID(ulong id)
		{
			appInstanceID = id;
		}

		public bool EqualsExceptForAppInstanceID(AppInstance other)
		{
			return other != null && ToBytes(false).SequenceEqual(other.ToBytes(false));
		}

		/// <summary>
		/// A checksum of every field, the app instance ID included, and of salt when it is given.
		/// </summary>
		public long Check(string salt)
		{
			long check = 0;
			foreach (byte b in ToBytes(true))
			{
				check = check * 31 + b;
			}
			foreach (char c in salt ?? string.Empty)
			{
				check = check * 31 + c;
			}
			return check;
		}

		public void Read(ExtendedDataInputStream input)
		{
			appInstanceID = input.ReadUnsignedLong();
			VersionCode = input.ReadLong();
			VersionName = input.ReadUTF();
			DeviceType = input.ReadUTF();
			OsVersionCode = input.ReadLong();
			OsVersionName = input.ReadUTF();
			ScreenWidth = input.ReadInt();
			ScreenHeight = input.ReadInt();
			DeviceWidth = input.ReadInt();
			DeviceHeight = input.ReadInt();
		}

		/// <summary>
		/// Without includeAppInstanceID the ID is written as 0, so Read still reads the result.
		/// </summary>
		public void Write(ExtendedDataOutputStream output, bool includeAppInstanceID)
		{
			output.WriteUnsignedLong(includeAppInstanceID ? appInstanceID : 0UL);
			output.WriteLong(VersionCode);
			output.WriteUTF(VersionName ?? string.Empty);
			output.WriteUTF(DeviceType ?? string.Empty);
			output.WriteLong(OsVersionCode);
			output.WriteUTF(OsVersionName ?? string.Empty);
			output.WriteInt(ScreenWidth);
			output.WriteInt(ScreenHeight);
			output.WriteInt(DeviceWidth);
			output.WriteInt(DeviceHeight);
		}

		/// <summary>
		/// Up to four dot-separated numbers, three digits each: "10.3.1" gives 10003001000. A part
		/// that is not a number counts as 0.
		/// </summary>
		public static long EncodeVersion(string version)
		{
			string[] parts = (version ?? string.Empty).Split('.');
			long code = 0;
			for (int i = 0; i < 4; i++)
			{
				int part = 0;
				if (i < parts.Length)
				{
					int.TryParse(parts[i], out part);
				}
				code = code * 1000 + Math.Min(Math.Max(part, 0), 999);
			}
			return code;
		}

		private byte[] ToBytes(bool includeAppInstanceID)
		{
			var stream = new MemoryStream();
			Write(new ExtendedDataOutputStream(stream), includeAppInstanceID);
			return stream.ToArray();
		}
	}
}

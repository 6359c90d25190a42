using System;
using WDTransport.Orion;

namespace WDTransportMyCloud.Functions
{
	/// <summary>
	/// The paths of this plug-in: "MyCloud:SERIAL\share\folder\file", '\' or '/' alike. The same
	/// path under the other routes differs only in its scheme, so the To*Path statics swap it; a
	/// path without a scheme is given back as it is.
	/// </summary>
	public class MyCloudPath : OrionPath
	{
		public const string MyCloudScheme = "MyCloud:";
		public const string SambaScheme = "Samba:";
		public const string WebDAVScheme = "WebDAV:";

		public MyCloudPath() : base(MyCloudScheme)
		{
		}

		public static string ToOrionPath(string path)
		{
			return ChangeScheme(path, MyCloudScheme, OrionScheme);
		}

		public static string ToSambaPath(string path)
		{
			return ChangeScheme(path, MyCloudScheme, SambaScheme);
		}

		public static string ToWebDAVPath(string path)
		{
			return ChangeScheme(path, MyCloudScheme, WebDAVScheme);
		}

		/// <summary> Back from any of the routes' forms. </summary>
		public static string ToMyCloudPath(string path)
		{
			path = ChangeScheme(path, OrionScheme, MyCloudScheme);
			path = ChangeScheme(path, SambaScheme, MyCloudScheme);
			return ChangeScheme(path, WebDAVScheme, MyCloudScheme);
		}
	}
}

/*
 * Records, for one hour label, a byte count per host type in a dictionary that starts empty and
 * can be replaced whole.
 */
namespace WDManifest
{
	public class BytesTransfer : IBytesTransfer
	{
		public string Hour { get; set; }

		public System.Collections.Generic.Dictionary<HostTypes, ulong> HostTypeBytes
		{
			get { return _hostTypeBytes; }

			set { _hostTypeBytes = value; }
		}

		private System.Collections.Generic.Dictionary<HostTypes, ulong> _hostTypeBytes = new System.Collections.Generic.Dictionary<HostTypes, ulong>();

		public BytesTransfer(string hour)
		{
			Hour = hour;
		}
		
		/// <summary>
		/// Overwrites an existing count for the host type instead of calling Add, which would throw
		/// on a duplicate key.
		/// </summary>
		public void SetBytes(HostTypes hostType, ulong bytes)
		{
			if (HostTypeBytes.ContainsKey(hostType))
			{
				HostTypeBytes[hostType] = bytes;
				return;
			}

			HostTypeBytes.Add(hostType, bytes);
		}
	}
}

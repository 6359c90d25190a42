using System;

namespace WDTransportMyCloud.ConnectionStates
{
	/// <summary>
	/// Finds how a device is reached. Each enterForeground tries, in turn, the local address, the
	/// remote one (when the internet is reachable) and the addresses the central server gives
	/// (redirect), and ends in exactly one of: url changed / url unchanged (logged in), no access
	/// (credentials refused), offline (no network at all) or no connect. OnIsPending is signalled
	/// first; it is not an outcome.
	/// </summary>
	public class DeviceConnection
	{
		private enum Outcome { Connected, Refused, Failed }

		#region Fields

		private readonly bool UseLanSecure;
		private Uri Lan, LanSecure, Wan, WanSecure;
		private uint ConnectionType;
		private Uri ConnectedUrl;

		private readonly Action<Uri, Action, Action, Action> DeviceLogin;
		private readonly Func<bool> LocalConnectionAvailable;
		private readonly Func<bool> RemoteConnectionAvailable;
		private readonly Action<Uri, Uri, Uri, Uri, uint, Action, Action, Action, Action, Action<Uri>, Action<Uri>, Action<Uri>, Action<Uri>, Action<uint>> RedirectUpdate;
		private readonly Action<Uri, Uri> OnUrlChanged;
		private readonly Action OnNoUrlChanged;
		private readonly Action OnIsPending;
		private readonly Action OnNoAccess;
		private readonly Action OnNoConnect;
		private readonly Action OnOffline;

		#endregion

		public DeviceConnection(
				bool useLanSecure, Uri lan, Uri lanSecure, Uri wan, Uri wanSecure, uint connectionType,
				Action<Uri, Action, Action, Action> deviceLogin,
				Func<bool> localConnectionAvailable, Func<bool> remoteConnectionAvailable,
				Action<Uri, Uri, Uri, Uri, uint, Action, Action, Action, Action, Action<Uri>, Action<Uri>, Action<Uri>, Action<Uri>, Action<uint>> redirectUpdate,
				Action<Uri, Uri> onUrlChanged, Action onNoUrlChanged, Action onIsPending, Action onNoAccess, Action onNoConnect, Action onOffline)
		{
			UseLanSecure = useLanSecure;
			Lan = lan;
			LanSecure = lanSecure;
			Wan = wan;
			WanSecure = wanSecure;
			ConnectionType = connectionType;
			DeviceLogin = deviceLogin;
			LocalConnectionAvailable = localConnectionAvailable;
			RemoteConnectionAvailable = remoteConnectionAvailable;
			RedirectUpdate = redirectUpdate;
			OnUrlChanged = onUrlChanged;
			OnNoUrlChanged = onNoUrlChanged;
			OnIsPending = onIsPending;
			OnNoAccess = onNoAccess;
			OnNoConnect = onNoConnect;
			OnOffline = onOffline;
		}

		/// <summary> Logging hook: message, location, force. </summary>
		public Action<string, string, bool> LogString { get; set; }

		/// <summary>
		/// Runs the checks on the calling thread and signals the one outcome before it returns.
		/// </summary>
		public void enterForeground()
		{
			OnIsPending();
			try
			{
				// local, then remote
				if (Finish(Try(Lan, LanSecure), Lan, LanSecure) || (RemoteConnectionAvailable() && Finish(Try(Wan, WanSecure), Wan, WanSecure)))
				{
					return;
				}

				// the central server's addresses
				bool changed = false, refused = false;
				RedirectUpdate(Lan, LanSecure, Wan, WanSecure, ConnectionType,
					() => changed = true, () => { }, () => refused = true, () => { },
					url => Lan = url, url => LanSecure = url, url => Wan = url, url => WanSecure = url, type => ConnectionType = type);
				if (refused)
				{
					Log("refused by the central server");
					OnNoAccess();
					return;
				}
				if (changed && (Finish(Try(Lan, LanSecure), Lan, LanSecure) || Finish(Try(Wan, WanSecure), Wan, WanSecure)))
				{
					return;
				}

				if (!LocalConnectionAvailable() && !RemoteConnectionAvailable())
				{
					Log("offline");
					OnOffline();
				}
				else
				{
					Log("no connection");
					OnNoConnect();
				}
			}
			catch (Exception ex)
			{
				Log("failed: " + ex.Message);
				OnNoConnect();
			}
		}

		#region Helpers

		/// <summary> Logs in at the address of the pair in use; a missing address fails. </summary>
		private Outcome Try(Uri url, Uri urlSecure)
		{
			var target = UseLanSecure ? urlSecure : url;
			if (target == null)
			{
				return Outcome.Failed;
			}
			var outcome = Outcome.Failed;
			DeviceLogin(target, () => outcome = Outcome.Connected, () => outcome = Outcome.Refused, () => outcome = Outcome.Failed);
			Log(string.Format("login at {0}: {1}", target, outcome));
			return outcome;
		}

		/// <summary> Signals a login's outcome; false when it failed and the next address is to be tried. </summary>
		private bool Finish(Outcome outcome, Uri url, Uri urlSecure)
		{
			switch (outcome)
			{
				case Outcome.Connected:
					var target = UseLanSecure ? urlSecure : url;
					if (target == ConnectedUrl)
					{
						OnNoUrlChanged();
					}
					else
					{
						ConnectedUrl = target;
						OnUrlChanged(url, urlSecure);
					}
					return true;
				case Outcome.Refused:
					OnNoAccess();
					return true;
				default:
					return false;
			}
		}

		private void Log(string message)
		{
			if (LogString != null)
			{
				LogString("DeviceConnection " + message, "DeviceConnection.enterForeground", false);
			}
		}

		#endregion
	}
}

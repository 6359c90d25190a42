/*
 * Represents one session to a networked device addressed by a path whose first token holds an
 * identifier (with a device id after a colon) and an optional share. Endpoint URLs, credentials
 * and names are cached in backing fields and read from or written to the session configuration.
 * CheckConnectionState builds a DeviceConnection state machine that calls back into this class for
 * login, redirect updates and connectivity checks. It then blocks until one of the outcome events
 * or cancellation fires, and turns each into an exception or a normal return. Login runs that
 * check, creates and authorizes an Orion child session, then refreshes device details. Logout
 * cancels the state machine and disposes the child sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Security;
using System.Reflection;
using System.ComponentModel.Composition;
using System.Configuration;

using WDTransport;
using WDTransport.Factories;
using WDTransport.Functions;
using WDTransport.Helpers;

using WDOrionAPI;
using WDOrionAPI.Serializable;

using WDTransportMyCloud.Functions;
using WDTransportMyCloud.ConnectionStates;

using WDUPnP;

namespace WDTransportMyCloud.Factories
{
	public class MyCloudSession : WDTransport.Factories.ISessionMyCloud, IDisposable
	{
		/// <summary>
		/// SyncRoot guards the child-session fields and the URL pushes in RedirectUpdate and the
		/// Url setter, so Logout cannot dispose a session while it is being updated;
		/// ConnectionSyncRoot serializes CheckConnectionState's reset-and-create step.
		/// </summary>
		private object SyncRoot = new object();
		private object ConnectionSyncRoot = new object();

		/// <summary>
		/// Outcome signals raised by the state machine callbacks. The ManualResetEvents stay
		/// signaled until CheckConnectionState resets them; the two AutoResetEvents are cleared by
		/// the single WaitAny that observes them.
		/// </summary>
		private ManualResetEvent IsPendingEvent;
		private ManualResetEvent NoAccessEvent = new ManualResetEvent(false);
		private ManualResetEvent NoConnectEvent = new ManualResetEvent(false);
		private AutoResetEvent UrlChangedEvent = new AutoResetEvent(false);
		private AutoResetEvent NoUrlChangedEvent = new AutoResetEvent(false);
		private ManualResetEvent OfflineEvent = new ManualResetEvent(false);

		public MyCloudSession(string path)
		{
			Log = new BaseLog();
			IsPendingEvent = new ManualResetEvent(true);
			_pathHelper = new MyCloudPath();

			// The first token holds the identifier and an optional share, split on '\' and '/'
			// alike; the tokens after it make the path.
			var elements = PathHelper.Tokenize(path).ToArray();
			// Example: a first token "ab:123\share" splits into ["ab:123", "share"], giving
			// Identifier "ab:123" and Share "share"; empty pieces from doubled separators are
			// dropped.
			var segments = elements[0].Split(new char[] { '\\', System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
			Identifier = segments[0];
			if (segments.Length > 1)
			{
				Share = segments[1];
			}
			if (elements.Length > 1)
			{
				// Path stays null when the input has only the identifier token; otherwise the
				// remaining tokens are joined with the platform separator, e.g. ["a", "b"] becomes
				// "a\b" on Windows.
				Path = System.IO.Path.Combine(elements.Skip(1).ToArray());
			}
			UseSnapshot = false;

			PathHelper.AbsoluteRootPath = System.IO.Path.AltDirectorySeparatorChar.ToString();
			// The abstract root is the identifier followed by the directory separator, e.g.
			// "ab:123\".
			PathHelper.AbstractRootPath = segments[0] + System.IO.Path.DirectorySeparatorChar;
			BasePath = path;

			segments = Identifier.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
			// The identifier must contain a colon followed by a non-empty part; with "ab:123"
			// DeviceID becomes "123", and with no colon segments[1] throws
			// IndexOutOfRangeException.
			DeviceID = segments[1];
		}

		public string DeviceID { get; set; }
		public string Share { get; set; }
		public string Path { get; set; }

		public ISession OrionSession { get; private set; }
		public ISession WebDAVSession { get; private set; }
		public ISession SambaSession { get; private set; }

		public bool UseSnapshot { get; set; }

		#region Logging (wrapper methods)
		protected ILog _log;

		/// <summary> Gets or sets the Log Interface. </summary>
		public ILog Log
		{
			// Lazily creates a BaseLog, so a null assigned through the internal setter is replaced
			// on the next read.
			get
			{
				if (_log == null)
				{
					_log = new BaseLog();
				}
				return _log;
			}

			internal set
			{
				_log = value;
			}
		}

		/// <summary> Logging helper function.  Will only log if the config item "LogLevel" is set to anything but "None" OR if forceLogging is set to "true". </summary>
		private void LogString(string message, string location, bool forceLogging)
		{
			// The local log gets the message with NUL characters removed and " Location=..."
			// appended, while Orion.LogString receives the original message and location
			// separately.
			if (Orion.IsLogging || forceLogging)
			{
				var formattedMessage = string.Format("{0}{1}", (string.IsNullOrEmpty(message) ? string.Empty : message.Replace("\0", string.Empty)),
																(string.IsNullOrEmpty(location) ? string.Empty : " Location=" + location));
				Log.LogMessage.Invoke(formattedMessage);
				Orion.LogString(message, location, forceLogging);
			}
		}

		/// <summary> Logging helper function.  Will only log if the config item "LogLevel" is set to anything but "None" OR if forceLogging is set to "true". </summary>
		private void LogError(string message, string location, bool forceLogging)
		{
			if (Orion.IsLogging || forceLogging)
			{
				var formattedMessage = string.Format("{0}{1}", (string.IsNullOrEmpty(message) ? string.Empty : message.Replace("\0", string.Empty)),
																(string.IsNullOrEmpty(location) ? string.Empty : " Location=" + location));
				Log.LogError.Invoke(formattedMessage);
				Orion.LogError(message, location, forceLogging);
			}
		}

		/// <summary> Convert whole stream to string and pass it to the logger. Errors while reading the stream are ignored; the stream is rewound afterwards. </summary>
		private void LogStream(Stream inStream, string location, bool forceLogging)
		{
			// interact with Orion's log manager: to our module this is work only when the logging is enabled (or forced) 
			if (Orion.IsLogging || forceLogging)
			{
				/* do not do this when the incoming stream is null */
				if (inStream == null)
				{
					return;
				}

				// The stream is buffered so it can be decoded in one pass; GetBuffer may be longer
				// than the data, so only Length bytes are decoded.
				using (var cacheInStream = new MemoryStream())
				{
					try
					{
						/* cache whole stream in this scope: safe for ASCII & UTF8 only (not support UTF16, UTF32,...)  */
						inStream.CopyTo(cacheInStream);

						/* convert cache back to string */
						var streamText = System.Text.Encoding.UTF8.GetString(cacheInStream.GetBuffer(), 0, (int)cacheInStream.Length);

						// interact with Orion's log manager
						LogString(streamText, location, false);
					}
					catch (Exception)
					{
						// A read or decode failure only skips logging; the finally block still
						// rewinds the stream for the real consumer.
						return;
					}
					finally
					{
						inStream.Seek(0, SeekOrigin.Begin);
					}
				}
			}
		}
		#endregion

		/// <summary> The XML DeviceTypeUrn string used to discover devices of a particular type. </summary>
		/// <remarks> In order to cache the device type in config and avoid repetitive hits, a backing field is used here in addition to the device config item of the
		/// same name. </remarks>
		private string _deviceTypeUrn;
		/// <summary>
		/// Read from configuration only once; a missing key yields "" and that empty value is
		/// cached, so later reads do not hit the configuration again. The setter ignores null or
		/// empty values and persists the rest under a lock on the configuration object.
		/// </summary>
		public string DeviceTypeUrn
		{
			get
			{
				if (SessionConfiguration != null && _deviceTypeUrn == null)
				{
					var configuration = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
					_deviceTypeUrn = SessionConfigurationHelper.GetValue(configuration, "DeviceTypeUrn", "");
				}
				return _deviceTypeUrn;
			}
			set
			{
				if (!String.IsNullOrEmpty(value))
				{
					_deviceTypeUrn = value;
					if (SessionConfiguration != null)
					{
						lock (SessionConfiguration)
						{
							var configuration = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);

							SessionConfigurationHelper.SetValue(configuration, "DeviceTypeUrn", value);
							SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, configuration);
						}
					}
				}
			}
		}

		private Uri _lan;
		/// <summary>
		/// Falls back to a loopback HTTP URL on port 80 when the key is missing. The setter calls
		/// value.ToString(), so a null value throws NullReferenceException; failures while
		/// persisting are swallowed and the in-memory value still changes.
		/// </summary>
		public Uri lan
		{
			get
			{
				if ((SessionConfiguration != null) && (null == _lan))
				{
					var configuration = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
					_lan = new Uri(SessionConfigurationHelper.GetValue(configuration, "lan", "http://127.0.0.1:80"));
				}
				return _lan;
			}
			set
			{
				// Only if value is not empty
				if (!string.IsNullOrEmpty(value.ToString()))
				{
					_lan = value;
					try
					{
						if ((SessionConfiguration != null) && (null != _lan))
						{
							lock (SessionConfiguration)
							{
								var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
								SessionConfigurationHelper.SetValue(config, "lan", value.ToString());
								SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
							}
						}
					}
					catch { }
				}
			}
		}

		private Uri _lanSecure;
		/// <summary>
		/// Same pattern as lan, with a loopback HTTPS default on port 443 and the "lanSecure" key.
		/// </summary>
		public Uri lanSecure
		{
			get
			{
				if ((SessionConfiguration != null) && (null == _lanSecure))
				{
					var configuration = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
					_lanSecure = new Uri(SessionConfigurationHelper.GetValue(configuration, "lanSecure", "https://127.0.0.1:443"));
				}
				return _lanSecure;
			}
			set
			{
				// Only if value is not empty
				if (!string.IsNullOrEmpty(value.ToString()))
				{
					_lanSecure = value;
					try
					{
						if ((SessionConfiguration != null) && (null != _lanSecure))
						{
							lock (SessionConfiguration)
							{
								var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
								SessionConfigurationHelper.SetValue(config, "lanSecure", value.ToString());
								SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
							}
						}
					}
					catch { }
				}
			}
		}

		private Uri _wan;
		/// <summary>
		/// Same pattern as lan, stored under the "wan" key; UpdateDeviceInfo and the Url setter
		/// write it for DNS-named hosts.
		/// </summary>
		public Uri wan 
		{
			get
			{
				if ((SessionConfiguration != null) && (null == _wan))
				{
					var configuration = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
					_wan = new Uri(SessionConfigurationHelper.GetValue(configuration, "wan", "http://127.0.0.1:80"));
				}
				return _wan;
			}
			set
			{
				// Only if value is not empty
				if (!string.IsNullOrEmpty(value.ToString()))
				{
					_wan = value;
					try
					{
						if ((SessionConfiguration != null) && (null != _wan))
						{
							lock (SessionConfiguration)
							{
								var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
								SessionConfigurationHelper.SetValue(config, "wan", value.ToString());
								SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
							}
						}
					}
					catch { }
				}
			}
		}

		private Uri _wanSecure;
		/// <summary>
		/// Same pattern as lanSecure, stored under the "wanSecure" key.
		/// </summary>
		public Uri wanSecure 		{
			get
			{
				if ((SessionConfiguration != null) && (null == _wanSecure))
				{
					var configuration = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
					_wanSecure = new Uri(SessionConfigurationHelper.GetValue(configuration, "wanSecure", "https://127.0.0.1:443"));
				}
				return _wanSecure;
			}
			set
			{
				// Only if value is not empty
				if (!string.IsNullOrEmpty(value.ToString()))
				{
					_wanSecure = value;
					try
					{
						if ((SessionConfiguration != null) && (null != _wanSecure))
						{
							lock (SessionConfiguration)
							{
								var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
								SessionConfigurationHelper.SetValue(config, "wanSecure", value.ToString());
								SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
							}
						}
					}
					catch { }
				}
			}
		}

		private uint _connectionType;
		/// <summary>
		/// Not persisted; UpdateDeviceInfo copies the value reported by the central server,
		/// LocalDiscovery sets 0, and the value is passed to the state machine when it is built.
		/// </summary>
		public uint ConnectionType
		{
			get { return _connectionType; }
			set
			{
				_connectionType = value;
			}
		}

		#region ISessionMyCloud

		public ulong FileSizeLimit
		{
			get
			{
				// Reports 0 until Login has created the Orion session.
				return OrionSession != null ? OrionSession.FileSizeLimit : 0;
			}
		}

		public ulong DataRateLimit
		{
			get
			{
				return OrionSession != null ? OrionSession.DataRateLimit : 0;
			}
		}

		protected bool IsLocal(Uri url)
		{
			if (url != null)
			{
				if (url.HostNameType != UriHostNameType.Dns)
				{
					return true;
				}
			}
			return false;
		}

		protected Uri _url;
		public Uri Url
		{
			// Unlike the other endpoints there is no default: the result stays null until a
			// non-empty "Url" is configured or assigned.
			get
			{
				if ((SessionConfiguration != null) && (null == _url))
				{
					var configuration = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
					string urlStr = SessionConfigurationHelper.GetValue(configuration, "Url", null);
					if (!string.IsNullOrEmpty(urlStr))
					{
						_url = new Uri(urlStr);
					}
				}
				return _url;
			}
			set
			{
				// Only if value is not empty
				if (!string.IsNullOrEmpty(value.ToString()))
				{
					try
					{
						if (value.HostNameType == UriHostNameType.Dns)
						{
							wanSecure = new Uri(value.AbsoluteUri.Replace("http:", "https:"));
							wan = new Uri(value.AbsoluteUri.Replace("https:", "http:"));
						}
						else
						{
							lanSecure = new Uri(value.AbsoluteUri.Replace("http:", "https:"));
							lan = new Uri(value.AbsoluteUri.Replace("https:", "http:"));
						}
					}
					catch { }

					_url = value;
					// Every existing child session receives the new URL under SyncRoot, so a
					// concurrent Logout cannot dispose one mid-update.
					lock (SyncRoot)
					{
						if (OrionSession != null)
						{
							((ISessionMyCloud)OrionSession).Url = _url;
						}
						if (SambaSession != null)
						{
							((ISessionMyCloud)SambaSession).Url = _url;
						}
						if (WebDAVSession != null)
						{
							((ISessionMyCloud)WebDAVSession).Url = _url;
						}
					}
					try
					{
						if ((SessionConfiguration != null) && (null != _url))
						{
							lock (SessionConfiguration)
							{
								var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
								SessionConfigurationHelper.SetValue(config, "Url", value.ToString());
								SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
							}
						}
					}
					catch { }
				}
			}
		}

		protected bool _useLanSecure;
		public bool useLanSecure
		{
			// Each read resyncs from the process-wide TransportProperties.UseLanSecure, so a
			// change made elsewhere wins. The setter calls OnUrlChanged with the current lan pair
			// only when the local value actually changes, then writes the value back to
			// TransportProperties.
			get
			{
				if (_useLanSecure != WDTransport.Factories.TransportProperties.UseLanSecure)
				{
					_useLanSecure = WDTransport.Factories.TransportProperties.UseLanSecure;
				}
				return _useLanSecure;
			}
			set
			{
				if (_useLanSecure != value)
				{
					_useLanSecure = value;
					OnUrlChanged(lan, lanSecure);
				}
				if (_useLanSecure != WDTransport.Factories.TransportProperties.UseLanSecure)
				{
					WDTransport.Factories.TransportProperties.UseLanSecure = _useLanSecure;
				}
			}
		}

		protected string _centralServerUrl;
		public string CentralServerUrl
		{
			// An empty value counts as unset, so the "wd2go" key (or its built-in default host) is
			// reread while the field is empty; the setter persists only non-empty values.
			get
			{
				if ((SessionConfiguration != null) && string.IsNullOrEmpty(_centralServerUrl))
				{
					var configuration = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
					_centralServerUrl = SessionConfigurationHelper.GetValue(configuration, "wd2go", "www.central-server.example");
				}
				return _centralServerUrl;
			}
			set
			{
				_centralServerUrl = value;
				if ((SessionConfiguration != null) && !string.IsNullOrEmpty(_centralServerUrl))
				{
					lock (SessionConfiguration)
					{
						var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
						SessionConfigurationHelper.SetValue(config, "wd2go", value);
						SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
					}
				}
			}
		}

		/// <summary>
		/// Check connection state.  And throw the multitude of exceptions we need to.
		/// </summary>
		public void CheckConnectionState()
		{
			// Stale signals from an earlier check are cleared before the state machine runs again,
			// so only outcomes raised during this call decide the result.
			lock (ConnectionSyncRoot)
			{
				OfflineEvent.Reset();
				UrlChangedEvent.Reset();
				NoUrlChangedEvent.Reset();
				NoConnectEvent.Reset();
				NoAccessEvent.Reset();

				if (ConnectionStateMachine == null)
				{
					// The state machine is built once and reused until Logout clears it; it
					// receives the current endpoint values and this class's methods as callbacks,
					// and a fresh cancellation source is created alongside it.
					IsPendingEvent.Set();
					CancelConnectionStateMachine = new CancellationTokenSource();
					CancelConnection = CancelConnectionStateMachine.Token;
					ConnectionStateMachine =
						new WDTransportMyCloud.ConnectionStates.DeviceConnection(
							useLanSecure,
							lan, lanSecure,
							wan, wanSecure,
							ConnectionType,
							DeviceLogin,
							LocalConnectionAvailable,
							RemoteConnectionAvailable,
							RedirectUpdate,
							OnUrlChanged,
							OnNoUrlChanged,
							OnIsPending,
							OnNoAccess,
							OnNoConnect,
							OnOffline);
					// Our logging...
					ConnectionStateMachine.LogString = LogString;
				}
				if (ConnectionStateMachine != null)
				{
					// Runs for both a new and a reused state machine, restarting its connection
					// attempt.
					ConnectionStateMachine.enterForeground();
				}
			}
			// wait for
			// Offline
			//  -- or --
			// NoConnect / NoAccess
			//  -- or --
			// updated/setup url
			switch (WaitHandle.WaitAny(new WaitHandle[] { CancelConnection.WaitHandle, OfflineEvent, NoAccessEvent, NoConnectEvent, UrlChangedEvent, NoUrlChangedEvent }, 5 * 60 * 1000))
			{
				// WaitAny returns the lowest index among signaled handles, so cancellation
				// outranks offline, which outranks no-access and no-connect; the wait gives up
				// after 300000 ms (5 minutes).
				case 0:
					throw new OperationCanceledException();
				case 1:
					throw new WDTransport.Extensions.OfflineException();
				case 2:
					throw new WDTransport.Extensions.InvalidUserException();
				case 3:
					throw new WDTransport.Extensions.ConnectionException();
				// WaitTimeout is 258, so it cannot clash with the handle indices 0 to 5.
				case WaitHandle.WaitTimeout:
					throw new WDTransport.Extensions.TimeoutException();
				// A changed or confirmed URL means the connection is usable and the method returns
				// normally.
				case 4:
				case 5:
					break;
			}
		}

		/// <summary>
		/// True when a device auth code is available.
		/// </summary>
		public bool HasValidCredentials
		{
		  get
		  {
			 // Only the auth code is checked; see GetHasValidCredentials.
			 return GetHasValidCredentials();
		  }
		}



		public string DataPath { get; set; }
		#endregion
		#region Connection Callbacks

		/// <summary>
		/// Each callback is invoked by the state machine and sets the event that
		/// CheckConnectionState is waiting on.
		/// </summary>
		private void OnIsPending()
		{
			IsPendingEvent.Set();
			Log.LogMessage.Invoke("OnIsPending");
		}

		private void OnNoAccess()
		{
			NoAccessEvent.Set();
			Log.LogMessage.Invoke("OnNoAccess");
		}

		private void OnNoConnect()
		{
			NoConnectEvent.Set();
			Log.LogMessage.Invoke("OnNoConnect");
		}

		private void OnOffline()
		{
			OfflineEvent.Set();
			Log.LogMessage.Invoke("OnOffline");
		}

		private void OnNoUrlChanged()
		{
			NoUrlChangedEvent.Set();
			Log.LogMessage.Invoke("OnNoUrlChanged");
		}

		/// <summary>
		/// With a null url nothing is set and the waiter is not released by this call. Otherwise
		/// the Url setter sorts the chosen address into the lan or wan fields and updates the child
		/// sessions, and the finally block signals UrlChangedEvent even if that setter throws.
		/// </summary>
		private void OnUrlChanged(Uri url, Uri urlSecure)
		{
			if (url != null)
			{
				try
				{
					Url = useLanSecure ? urlSecure : url;
				}
				finally
				{
					UrlChangedEvent.Set();
					Log.LogMessage.Invoke(string.Format("OnUrlChanged - {0}", url.ToString()));
				}
			}
		}


		/// <summary>
		/// A successful login calls authenticationSuccess; an HTTP 401 calls authenticationFail;
		/// any other failure, including a rethrown WebException or an exception from a callback,
		/// ends in connectFail. The Orion connection is created with a 300000 ms wait timeout.
		/// </summary>
		protected void DeviceLogin(Uri url, Action authenticationSuccess, Action authenticationFail, Action connectFail)
		{
			try
			{
				try
				{
					new OrionFactory();
					using (var connection = Orion.CreateInstanceById(DeviceTypeUrn, url, DeviceUser, DeviceUserAuthCode.ConvertToUnsecureString(), /* WaitTimeout */ 300000))
					{
						// Our logging...
						connection.ActionLogString = LogString;
						connection.ActionLogError = LogError;
						connection.ActionLogStream = LogStream;

						connection.Login((TextWriter)null);

						authenticationSuccess();
					}
				}
				catch (WebException ex)
				{
					Log.LogError.Invoke("DeviceLogin WebException - " + ex.Message);
					if (Unauthorized(ex))
					{
						authenticationFail();
					}
					else
					{
						throw;
					}
				}
			}
			catch (Exception ex)
			{
				Log.LogError.Invoke(string.Format("DeviceLogin Exception - {0}", ex.Message));
				connectFail();
			}
		}

		/// <summary>
		/// True only when the exception carries an HttpWebResponse with status 401; timeouts and
		/// name-resolution failures have no response and give false.
		/// </summary>
		protected bool Unauthorized(WebException ex)
		{
			var unauthorized = false;
			var response = ex.Response as HttpWebResponse;
			if (response != null)
			{
				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					unauthorized = true;
				}
			}
			return unauthorized;
		}


		private static string GetValue(IEnumerable<XElement> elements, string name)
		{
			var value = string.Empty;
			// Matches on the local name only, ignoring namespaces, and takes the first match; a
			// missing element yields an empty string.
			var element = elements.FirstOrDefault(x => x.Name.LocalName.Equals(name));
			if (element != null)
			{
				value = element.Value;
			}
			return value;
		}

		protected void LocalDiscovery()
		{
			// Discovery is skipped when no device type is known, since the UPnP search filters on
			// it.
			if (!string.IsNullOrEmpty(DeviceTypeUrn))
			{
				UPnP discover = null;
				var deviceEvent = new UPnP.DeviceAddedDelegate((device) =>
				{
					try
					{
						// Only the device whose serial number exactly equals DeviceID is taken;
						// its IP gets fixed ports 80 and 443, the connection type becomes 0 and
						// discovery stops. Each setter also persists the value.
						if (string.Equals(device.SerialNumber, DeviceID))
						{
							lan = new Uri(string.Format("http://{0}:{1}", device.IP, 80));
							lanSecure = new Uri(string.Format("https://{0}:{1}", device.IP, 443));
							ConnectionType = 0;
							discover.Stop();
						}
					}
					catch { }
				});

				try
				{
					// discover is assigned before the handler is subscribed, so the handler's call
					// to discover.Stop() sees the instance; errors during the search are swallowed
					// and the handler is always detached.
					discover = new UPnP();
					discover.DeviceAdded += deviceEvent;
					discover.DiscoverDeviceTypes = new String[] { DeviceTypeUrn };
					discover.Refresh(true, true);
				}
				catch
				{
				}
				finally
				{
					if (discover != null)
					{
						discover.DeviceAdded -= deviceEvent;
					}
				}
			}
		}


		protected void UpdateDeviceInfo()
		{
			using (var orionCentralServer = new OrionCentralServer(CentralServerUrl, null))
			{
				// Our logging...
				orionCentralServer.ActionLogString = LogString;
				orionCentralServer.ActionLogError = LogError;
				orionCentralServer.ActionLogStream = LogStream;

				// The central server is queried with this session's stored user and auth code;
				// exceptions propagate, and RedirectUpdate and Login each handle them differently.
				var user = orionCentralServer.DeviceUser(DeviceUser, DeviceUserAuthCode.ConvertToUnsecureString());
				if (!string.Equals(FriendlyName, user.Device.Name))
				{
					FriendlyName = user.Device.Name;
				}
				// A port of 0 is treated as "not reported" and leaves the stored endpoint
				// unchanged.
				if (user.Device.LocalHttpPort != 0)
				{
					lan = new Uri(string.Format("http://{0}:{1}", user.Device.LocalIp, user.Device.LocalHttpPort));
				}
				if (user.Device.LocalHttpsPort != 0)
				{
					var dns = string.IsNullOrEmpty(user.Device.LocalDnsName) ? user.Device.LocalIp : user.Device.LocalDnsName;
					if (!string.IsNullOrEmpty(dns))
					{
						lanSecure = new Uri(string.Format("https://{0}:{1}", dns, user.Device.LocalHttpsPort));
					}
				}
				// Without a reported DNS name the host is composed from the friendly name and
				// domains, e.g. "box", "user1" and "example.net" give "box.user1.example.net"; the
				// composed text always contains the dots, so it is never empty.
				var externalDns = string.IsNullOrEmpty(user.Device.DnsName) ? string.Format("{0}.{1}.{2}", FriendlyName, user.Device.UserSubDomain, user.Device.ServerDomain) : user.Device.DnsName;
				if (!string.IsNullOrEmpty(externalDns))
				{
					if (user.Device.HttpPort != 0)
					{
						wan = new Uri(string.Format("http://{0}:{1}", externalDns, user.Device.HttpPort));
					}
					if (user.Device.HttpsPort != 0)
					{
						wanSecure = new Uri(string.Format("https://{0}:{1}", externalDns, user.Device.HttpsPort));
					}
				}
				ConnectionType = user.Device.Connection;
			}
		}

		/// <summary>
		/// Refreshes device info and compares the result with the state machine's current
		/// endpoints. Uri == compares values, so an unchanged refresh reports noUrlChange.
		/// Otherwise the state machine's setters receive every endpoint and the connection type
		/// before urlChange.
		/// </summary>
		protected void RedirectUpdate(
				Uri currentLanUri, Uri currentSecureLanUri, Uri currentWanUri, Uri currentSecureWanUri, uint currentConnectionType,
				Action urlChange, Action noUrlChange, Action redirectAuthenticationFail, Action connectFail,
				Action<Uri> setLanUrl, Action<Uri> setSecureLanUrl, Action<Uri> setWanUrl, Action<Uri> setSecureWanUrl, Action<uint> setConnection
				)
		{
			try
			{
				try
				{
					UpdateDeviceInfo();
					if (
						lan == currentLanUri &&
						lanSecure == currentSecureLanUri &&
						wan == currentWanUri &&
						wanSecure == currentSecureWanUri
						)
					{
						noUrlChange();
					}
					else
					{
						// Held across the setters and urlChange so a concurrent Url update or
						// Logout sees either the old set or the new one.
						lock (SyncRoot)
						{
							setLanUrl(lan);
							setSecureLanUrl(lanSecure);
							setWanUrl(wan);
							setSecureWanUrl(wanSecure);
							setConnection(ConnectionType);
							urlChange();
						}
					}
				}
				catch (WebException ex)
				{
					Log.LogError.Invoke("RedirectUpdate WebException - " + ex.Message);
					// A 401 from the central server is reported as an authentication failure and
					// is not retried locally.
					if (Unauthorized(ex))
					{
						redirectAuthenticationFail();
					}
					else
					{
						// For other web errors local UPnP discovery is tried; only a changed LAN
						// pair is pushed, and if nothing changed the original exception is
						// rethrown and ends in connectFail.
						LocalDiscovery();
						if (lan != currentLanUri || lanSecure != currentSecureLanUri)
						{
							setLanUrl(lan);
							setSecureLanUrl(lanSecure);
							urlChange();
						}
						else
						{
							throw;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.LogError.Invoke(string.Format("RedirectUpdate Exception - {0}", ex.Message));
				connectFail();
			}
		}

		protected bool RemoteConnectionAvailable()
		{
			bool success = false;
			try
			{
				using (var ping = new Ping())
				{
					// A single ICMP ping to a public host name with the default timeout; any
					// exception, such as a failed name lookup, leaves the result false.
					success = ping.Send("www.google.com").Status == IPStatus.Success;
				}
			}
			catch (Exception)
			{
			}
			return success;
		}

		protected bool LocalConnectionAvailable()
		{
			// True when any network interface other than loopback or tunnel is up; it does not
			// prove the device is reachable.
			return NetworkInterface.GetIsNetworkAvailable();
		}


		/// <summary>
		/// Checked first by CheckConnectionState's wait; replaced whenever a new state machine is
		/// created, and cancelled by Logout.
		/// </summary>
		public CancellationToken CancelConnection { get; set; }
		protected CancellationTokenSource CancelConnectionStateMachine;
		private DeviceConnection _csm;
		protected DeviceConnection ConnectionStateMachine
		{
			get { return _csm; }
			set
			{
				_csm = value;
			}
		}
		#endregion

		#region Authentication

		/// <summary>
		/// Hands this session's stored user and auth code to the child session's Authorize and
		/// always reports success.
		/// </summary>
		private bool RequestCredentials(ISession session, Action<string> setDeviceUser, Action<SecureString> setDeviceUserAuthCode)
		{
			setDeviceUser(DeviceUser);
			setDeviceUserAuthCode(DeviceUserAuthCode);
			return true;
		}

		/// <summary>
		/// Returns true when there is no Orion session or its login succeeds; a failed login is
		/// logged and returns false.
		/// </summary>
		private bool TryOrionSessionLogin()
		{
			var result = false;
			try
			{
				if (OrionSession != null)
				{
					(OrionSession as ISessionAuthentication).Login();
				}
				result = true;
			}
			catch (Exception e)
			{
				Log.LogException(MethodBase.GetCurrentMethod(), e);
			}
			return result;
		}

		public void Login()
		{
			// Throws if the device cannot be reached, so no Orion session is created without a
			// working URL.
			CheckConnectionState();
			if (OrionSession == null)
			{
				// The Orion session inherits this session's data path, credentials (through
				// RequestCredentials) and current Url before logging in.
				string orionPath = MyCloudPath.ToOrionPath(BasePath);
				var orionSession = SessionFactory.GetSession(orionPath);
				// A null result or one that is not ISessionMyCloud fails this test and raises the
				// exception below.
				if (orionSession is ISessionMyCloud)
				{
					var session = orionSession as ISessionMyCloud;
					session.DataPath = this.DataPath;
					session.Authorize(this.RequestCredentials);
					if (Url != null)
					{
						session.Url = Url;
					}
				}
				else
				{
					throw new Exception("Unable to create an Orion Session.");
				}

				if (orionSession.Log != null && this.Log != null)
				{
					orionSession.Log.LogException = this.Log.LogException;
					orionSession.Log.LogError = this.Log.LogError;
					orionSession.Log.LogMessage = this.Log.LogMessage;
				}

				// Assigned before the login call, so if that login throws the session stays
				// assigned and the next Login skips creation.
				OrionSession = orionSession;
				Log.LogMessage.Invoke(string.Format("Orion session created. {0} = {1} = {2}", Identifier, (Url != null ? Url.ToString() : string.Empty), FriendlyName));
				if (OrionSession != null)
				{
					(OrionSession as ISessionAuthentication).Login();
				}
			}
			try
			{
				// Device info is refreshed on a best-effort basis; failures leave the cached
				// values in place.
				UpdateDeviceInfo();
			}
			catch { }
			if (!string.IsNullOrEmpty(FriendlyName))
			{
				// Example: a friendly name "box" gives the friendly root "box/".
				PathHelper.FriendlyRootPath = string.Format("{0}{1}", FriendlyName, System.IO.Path.AltDirectorySeparatorChar);
			}
		}

		public void Logout()
		{
			lock (SyncRoot)
			{
				// Cancelling signals index 0 in any pending CheckConnectionState wait, which then
				// throws OperationCanceledException; clearing the state machine makes the next
				// check build a new one from the stored endpoints.
				if (CancelConnectionStateMachine != null)
				{
					CancelConnectionStateMachine.Cancel();
				}
				CancelConnectionStateMachine = null;
				ConnectionStateMachine = null;
				if (OrionSession != null)
				{
					OrionSession.Dispose();
					OrionSession = null;
				}
				if (WebDAVSession != null)
				{
					WebDAVSession.Dispose();
					WebDAVSession = null;
				}
				if (SambaSession != null)
				{
					SambaSession.Dispose();
					SambaSession = null;
				}
				// Cleared so Folder builds a new root folder after the next login.
				BaseFolder = null;
			}
		}

		public Task<bool> HasValidCredentialsTask()
		{
			// Runs the credential check on a thread-pool task.
			return Task.Factory.StartNew(() =>
			{
				return GetHasValidCredentials();
			});
		}



		/// <summary> The auth code of the device user; kept encrypted in the session configuration. </summary>
		private SecureString _deviceUserAuthCode;
		/// <summary>
		/// Read once from configuration and kept as a SecureString; when the key is missing or
		/// empty the field stays null and the configuration is read again on the next get. The
		/// private setter persists the encrypted form; assigning null clears only the field.
		/// </summary>
		public SecureString DeviceUserAuthCode
		{
			get
			{
				if ((SessionConfiguration != null) && (_deviceUserAuthCode == null))
				{
					lock (SessionConfiguration)
					{
						var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
						var userAuthCode = SessionConfigurationHelper.GetValue(config, "DeviceUserAuthCode", null);
						if (!string.IsNullOrEmpty(userAuthCode))
						{
							_deviceUserAuthCode = userAuthCode.ConvertToEncryptedSecureString();
						}
					}
				}
				return _deviceUserAuthCode;
			}

			private set
			{
				_deviceUserAuthCode = value;
				if ((SessionConfiguration != null) && (_deviceUserAuthCode != null))
				{
					lock (SessionConfiguration)
					{
						var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
						SessionConfigurationHelper.SetValue(config, "DeviceUserAuthCode", DeviceUserAuthCode.ConvertToEncryptedString());
						SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
					}
				}
			}
		}

		/// <summary> The user account on the device that we are to interact with. </summary>
		private string _deviceUser;
		/// <summary>
		/// Same caching as the auth code: a missing key leaves the field null, and a null
		/// assignment is not persisted.
		/// </summary>
		public string DeviceUser
		{
			get
			{
				if ((SessionConfiguration != null) && (_deviceUser == null))
				{
					lock (SessionConfiguration)
					{
						var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
						_deviceUser = SessionConfigurationHelper.GetValue(config, "DeviceUser", null);
					}
				}
				return _deviceUser;
			}

			private set
			{
				_deviceUser = value;
				if ((SessionConfiguration != null) && (_deviceUser != null))
				{
					lock (SessionConfiguration)
					{
						var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
						SessionConfigurationHelper.SetValue(config, "DeviceUser", value);
						SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
					}
				}
			}
		}

		protected bool GetHasValidCredentials()
		{
			// The user name is not checked; an empty auth code counts as missing.
			if (DeviceUserAuthCode == null || DeviceUserAuthCode.Length == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The callback fills the two locals through the setters it is given; if it never calls
		/// them, an empty user and empty auth code are stored. SessionConfiguration must be
		/// non-null here, since locking null throws ArgumentNullException.
		/// </summary>
		public void Authorize(RequestCredentials<ISession, Action<string>, Action<SecureString>> requestCredentials)
		{
			string deviceUser = string.Empty;
			var deviceUserAuthCode = new SecureString();
			if (requestCredentials(this, user => deviceUser = user, authCode => deviceUserAuthCode = authCode))
			{
				lock (SessionConfiguration)
				{
					DeviceUser = deviceUser;
					DeviceUserAuthCode = deviceUserAuthCode;
				}
				// Clears a no-access signal raised with the old credentials.
				this.NoAccessEvent.Reset();
			}
			else
			{
				throw new System.UnauthorizedAccessException();
			}
		}
		#endregion

		private string _friendlyName;
		public string Identifier { get; set; }
		/// <summary>
		/// Read from configuration once; only non-empty names are persisted.
		/// </summary>
		public string FriendlyName
		{
			get
			{
				if ((SessionConfiguration != null) && (_friendlyName == null))
				{
					lock (SessionConfiguration)
					{
						var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
						_friendlyName = SessionConfigurationHelper.GetValue(config, "FriendlyName", null);
					}
				}
				return _friendlyName;
			}
			private set
			{
				_friendlyName = value;
				if ((SessionConfiguration != null) && !string.IsNullOrEmpty(_friendlyName))
				{
					lock (SessionConfiguration)
					{
						var config = SessionConfigurationHelper.ReadConfiguration(SessionConfiguration);
						SessionConfigurationHelper.SetValue(config, "FriendlyName", value);
						SessionConfigurationHelper.SaveConfiguration(SessionConfiguration, config);
					}
				}
			}
		}
		public string BasePath { get; set; }

		protected IPath _pathHelper;
		public IPath PathHelper { get { return _pathHelper; } }

		protected IFolder BaseFolder;
		public System.Configuration.Configuration SessionConfiguration { get; set; }
		public IFolder Folder
		{
			get
			{
			  // The root folder is created lazily with an empty relative path and reused until
			  // Logout clears it.
			  if (BaseFolder == null)
			  {
				 BaseFolder = new MyCloudFolder(this, string.Empty, null);
			  }
			  return BaseFolder;
		   }
		}

		public Version VersionInfo
		{
			get
			{
				if (OrionSession != null)
				{
					return this.OrionSession.VersionInfo;
				}
				// Without an Orion session a default Version (0.0) is reported.
				return new Version();
			}
		}
		public IStorageInfo StorageInfo
		{
			get
			{
				if (OrionSession != null)
				{
					return this.OrionSession.StorageInfo;
				}
				// Without an Orion session a fresh MyCloudStorageInfo is returned.
				return new MyCloudStorageInfo();
			}
		}
		public IBlacklist Blacklist
		{
			get
			{
				if (OrionSession != null)
				{
					return this.OrionSession.Blacklist;
				}
				// Callers must handle null until Login has created the Orion session.
				return null;
			}
		}

		public object Tag { get; set; }

		public IFolder Snapshot(bool enlistWriters = false)
		{
			if (OrionSession != null)
			{
				// Snapshots come only from the Orion session; before Login this throws
				// NotSupportedException.
				return this.OrionSession.Snapshot(enlistWriters);
			}
			throw new NotSupportedException();
		}

		public IJournal CreateJournal()
		{
			// Each call returns a new journal bound to this session.
			return new MyCloudJournal(this);
		}
		#region IDisposable
		/// <summary> Flag: Has Dispose already been called? </summary>
		bool IsDisposed { get; set; }

		/// <summary> This object's destructor. Normally, Dispose() is called before the Garbage Collector. </summary>
		~MyCloudSession()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of readability and maintainability.
			Dispose(false);
		}

		/// <summary>
		/// Public Dispose Method. Dispose of unmanaged resources. Suppress Garbage Collection (should not be necessary as this is dispose)
		/// </summary>
		public void Dispose()
		{
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose of unmanaged resources.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
			// Be sure we have not already been disposed!
			if (!IsDisposed)
			{
				// If disposing equals true, dispose all managed and unmanaged resources.
				if (isDisposing)
				{
					// Dispose managed resources: log out of the session.
					try
					{
						// Logout runs only on an explicit Dispose, not from the finalizer, and its
						// errors are ignored so disposal always completes.
						Logout();
					}
					catch { }
				}
				// Indicate that the instance has been disposed.
				IsDisposed = true;
			}
		}
		#endregion
	}

}

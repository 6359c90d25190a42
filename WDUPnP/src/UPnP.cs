namespace WDUPnP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;

    /// <summary>
    /// Finds devices of the given types on the local network by SSDP: an M-SEARCH is sent to
    /// 239.255.255.250:1900 for each type, and each device that answers has its description read
    /// from the LOCATION it gives. DeviceAdded is raised once for each device (by UDN).
    /// </summary>
    public class UPnP
    {
        public delegate void DeviceAddedDelegate(Device device);

        /// <summary> Raised on the searching thread for each new device. </summary>
        public event DeviceAddedDelegate DeviceAdded;

        private static readonly IPEndPoint SsdpEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
        private readonly object SyncRoot = new object();
        private readonly Dictionary<string, Device> Found = new Dictionary<string, Device>();
        private volatile bool Stopped;

        public UPnP()
        {
            DiscoverDeviceTypes = new string[0];
        }

        /// <summary> The device type URNs searched for. </summary>
        public string[] DiscoverDeviceTypes { get; set; }

        /// <summary> How long answers are waited for. </summary>
        private const int SearchSeconds = 3;

        /// <summary>
        /// Searches again; clear forgets the devices found before (so they are raised again), and
        /// wait returns only when the search is over, else it runs on its own thread.
        /// </summary>
        public void Refresh(bool clear, bool wait)
        {
            Stopped = false;
            if (clear)
            {
                lock (SyncRoot)
                {
                    Found.Clear();
                }
            }
            if (wait)
            {
                Search();
            }
            else
            {
                new Thread(Search) { IsBackground = true, Name = "UPnP" }.Start();
            }
        }

        /// <summary> Ends a search early. </summary>
        public void Stop()
        {
            Stopped = true;
        }

        private void Search()
        {
            using (var client = new UdpClient(0))
            {
                client.Client.ReceiveTimeout = 500;
                foreach (var type in DiscoverDeviceTypes)
                {
                    var request = Encoding.ASCII.GetBytes(string.Format("M-SEARCH * HTTP/1.1\r\nHOST: {0}\r\nMAN: \"ssdp:discover\"\r\nMX: {1}\r\nST: {2}\r\n\r\n", SsdpEndPoint, Math.Max(1, SearchSeconds - 1), type));
                    client.Send(request, request.Length, SsdpEndPoint);
                }
                var end = DateTime.UtcNow.AddSeconds(SearchSeconds);
                while (!Stopped && DateTime.UtcNow < end)
                {
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var answer = Encoding.ASCII.GetString(client.Receive(ref from));
                        var location = Header(answer, "LOCATION");
                        if (location != null)
                        {
                            Describe(location, from.Address.ToString());
                        }
                    }
                    catch (SocketException)
                    {
                        // no answer within the receive timeout
                    }
                    catch (Exception)
                    {
                        // a device whose description cannot be read is passed over
                    }
                }
            }
        }

        private static string Header(string answer, string name)
        {
            return answer.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                .Select(line => line.Substring(name.Length + 1).Trim())
                .FirstOrDefault();
        }

        private void Describe(string location, string ip)
        {
            var description = XDocument.Load(location);
            var element = description.Descendants().FirstOrDefault(e => e.Name.LocalName == "device");
            if (element == null)
            {
                return;
            }
            Func<string, string> value = name => element.Elements().Where(e => e.Name.LocalName == name).Select(e => e.Value.Trim()).FirstOrDefault();
            var device = new Device
            {
                IP = ip,
                UDN = value("UDN"),
                DeviceType = value("deviceType"),
                FriendlyName = value("friendlyName"),
                ModelName = value("modelName"),
                ModelNumber = value("modelNumber"),
                SerialNumber = value("serialNumber")
            };
            lock (SyncRoot)
            {
                if (device.UDN == null || Found.ContainsKey(device.UDN))
                {
                    return;
                }
                Found[device.UDN] = device;
            }
            var handler = DeviceAdded;
            if (handler != null)
            {
                handler(device);
            }
        }
    }
}

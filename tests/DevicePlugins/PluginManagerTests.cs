using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using ObsaVio.DevicePlugin;
using Xunit;

namespace VelroTor.Tests.DevicePlugins
{
    public class PluginManagerTests
    {
        private class Device : IDeviceModel
        {
            public string VendorID { get; set; }
            public string ProductID { get; set; }
            public string DeviceUniqueID { get; set; }
            public string DeviceName { get; set; }
            public string FriendlyName { get; set; }
            public string SerialNumber { get; set; }
            public string ModelNumber { get; set; }
            public ulong Capacity { get; set; }
        }

        /// <summary>
        /// Runs once before any test here. UriParser.Register throws when the scheme is already
        /// registered, so it checks first.
        /// </summary>
        static PluginManagerTests()
        {
            // The WPF host registers the pack scheme; without WPF it is registered here.
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
        }

        [Fact]
        public void MatchingDeviceGetsItsPluginsNameKeyAndImage()
        {
            // The product ID is in upper case here and still has to match a plug-in.
            Device device = new Device { VendorID = "1058", ProductID = "URN:SCHEMAS-WD-COM:DEVICE:WDNAS-DEV_0064:1" };
            IDeviceViewModel result;

            Assert.True(PluginManager.TryCreateNasDeviceViewModel(device, device.VendorID, device.ProductID, out result));
            Assert.Equal("GENERIC_DEVICE_MYCLOUD", result.DeviceName);
            Assert.EndsWith("/MyCloud_144x144.png", result.DeviceImageFrontFacing.ToString());
            // The image is a WPF resource of the assembly the pack URI names.
            string[] image = result.DeviceImageFrontFacing.AbsolutePath.Split(new[] { ";component/" }, StringSplitOptions.None);
            Assembly plugin = result.GetType().Assembly;
            Assert.Equal("/" + plugin.GetName().Name, image[0]);
            using (ResourceReader resources = new ResourceReader(plugin.GetManifestResourceStream(plugin.GetName().Name + ".g.resources")))
            {
                // WPF stores the keys of .g.resources in lower case, so the path from the URI is
                // lowered before the lookup.
                Assert.Contains(image[1].ToLowerInvariant(), resources.Cast<DictionaryEntry>().Select(x => (string)x.Key));
            }
            // The view model keeps the very instance it was given, not a copy.
            Assert.Same(device, result.DeviceModel);
        }

        [Fact]
        public void UnknownDeviceGetsNoViewModel()
        {
            Device device = new Device { VendorID = "1058", ProductID = "urn:schemas-wd-com:device:WdNAS-DEV_FFFF:1" };
            IDeviceViewModel result;

            Assert.False(PluginManager.TryCreateNasDeviceViewModel(device, device.VendorID, device.ProductID, out result));
            // When no plug-in matches, the out value is null as well as the result false.
            Assert.Null(result);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;

namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// Finds the device plug-ins ("DeviceViewModelFactory" exports) in the assemblies beside the
    /// program and asks the one whose metadata matches a device for its view model.
    /// </summary>
    public static class PluginManager
    {
        #region private vars
        private static readonly object _lock = new object();
        private static List<Lazy<IDeviceViewModelFactory, IDeviceViewModelFactoryMetadata>> _factories;
        #endregion  // private vars

        #region public methods
        /// <summary>
        /// Creates the view model of a NAS device through the plug-in whose UDN, model number or
        /// Orion model number equals the product id (case is ignored).
        /// </summary>
        /// <param name="model">The device</param>
        /// <param name="vendorID">The device's vendor id</param>
        /// <param name="productID">The device's product id</param>
        /// <param name="viewModel">The view model, or null</param>
        /// <returns>true if a plug-in matched the device</returns>
        public static bool TryCreateNasDeviceViewModel(IDeviceModel model, string vendorID, string productID, out IDeviceViewModel viewModel)
        {
            viewModel = null;
            if (String.IsNullOrEmpty(productID))
                return false;
            foreach (Lazy<IDeviceViewModelFactory, IDeviceViewModelFactoryMetadata> factory in Factories)
            {
                IDeviceViewModelFactoryMetadata meta = factory.Metadata;
                if (IsMatch(meta.UDN, productID) || IsMatch(meta.ModelNumber, productID) || IsMatch(meta.OrionModelNumber, productID))
                {
                    viewModel = factory.Value.CreateDeviceViewModel(model);
                    return null != viewModel;
                }
            }
            return false;
        }
        #endregion  // public methods

        #region private methods
        private static bool IsMatch(string id, string productID)
        {
            return !String.IsNullOrEmpty(id) && String.Equals(id, productID, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The exported factories of every assembly in the program's folder, read once. An
        /// assembly that cannot be loaded or read is passed over.
        /// </summary>
        private static List<Lazy<IDeviceViewModelFactory, IDeviceViewModelFactoryMetadata>> Factories
        {
            get
            {
                lock (_lock)
                {
                    if (null == _factories)
                    {
                        AggregateCatalog catalog = new AggregateCatalog();
                        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                        {
                            try
                            {
                                AssemblyCatalog assemblyCatalog = new AssemblyCatalog(file);
                                if (assemblyCatalog.Parts.Any())
                                    catalog.Catalogs.Add(assemblyCatalog);
                            }
                            catch (Exception)
                            {
                                // not a plug-in assembly
                            }
                        }
                        CompositionContainer container = new CompositionContainer(catalog);
                        _factories = container.GetExports<IDeviceViewModelFactory, IDeviceViewModelFactoryMetadata>("DeviceViewModelFactory").ToList();
                    }
                    return _factories;
                }
            }
        }
        #endregion  // private methods
    }
}

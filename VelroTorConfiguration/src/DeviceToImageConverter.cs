namespace VelroTorConfiguration
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using WDUtilities;
    using ObsaVio.DevicePlugin;
    using DataContracts = VelroTorDataContracts.DeviceInfo;

    /// <summary>
    /// Converts a device to the Uri of its image.
    /// </summary>
    public class DeviceToImageConverter : IValueConverter
    {
        #region DeviceImageState Enumeration
        /// <summary>
        /// Enumeration for the image's state.
        /// </summary>
        public enum DeviceImageState
        {
            /// <summary>
            /// Image is in its normal state.
            /// </summary>
            Normal,

            /// <summary>
            /// Image is selected.
            /// </summary>
            Selected,

            /// <summary>
            /// Image is in the mouse over state.
            /// </summary>
            Over
        }
        #endregion DeviceImageState Enumeration

        #region Public Static Functions

        /// <summary>
        /// Convert data to the appropriate Uri.
        /// </summary>
        /// <param name="productID">Product ID of device to convert</param>
        /// <param name="state">State of the device item container this image resides in.</param>
        /// <returns>Uri of the device image.</returns>
        public static Uri Convert(string productID, DeviceImageState state)
        {
            // A null or empty ID returns null without asking the plugin manager.
            if (String.IsNullOrEmpty(productID))
                return null;

            Uri uri = null;
            // Only VendorID and ProductID are filled in; every other field of the lookup device
            // stays at its default.
            DeviceLite device = new DeviceLite { VendorID = "1058", ProductID = productID};

            // First choice: Use VM               
            ObsaVio.DevicePlugin.IDeviceViewModel result;

            // A plugin image wins and is used for every state; the table below applies only when
            // no plugin view model can be created.
            if (PluginManager.TryCreateNasDeviceViewModel(device, device.VendorID, device.ProductID, out result))
                uri = result.DeviceImageFrontFacing;
            else
            {
                // Invariant upper-casing makes the match case-insensitive whatever the UI culture,
                // so a lower-case ID still finds its image.
                switch (productID.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    // Two IDs share one image pair. In every case Selected and Over use the
                    // highlighted image; Normal uses the plain one.
                    case "URN:SCHEMAS-WD-COM:DEVICE:WDNAS-DEV_0064:1":
                    case "URN:SCHEMAS-WD-COM:DEVICE:WDNAS-DEV_0096:1":
                        switch (state)
                        {
                            case DeviceImageState.Selected:
                            case DeviceImageState.Over:
                                uri = new Uri("pack://application:,,,/WDSyncConfiguration;component/Images/Devices/MyCloud_VelroTor_Selected.png", UriKind.Absolute);
                                break;

                            default:
                                uri = new Uri("pack://application:,,,/WDSyncConfiguration;component/Images/Devices/MyCloud_VelroTor.png", UriKind.Absolute);
                                break;
                        }
                        break;   
                    case "URN:SCHEMAS-WD-COM:DEVICE:WDNAS-DEV_0094:1":
                        switch (state)
                        {
                            case DeviceImageState.Selected:
                            case DeviceImageState.Over:
                                uri = new Uri("pack://application:,,,/WDSyncConfiguration;component/Images/Devices/ZIN_desk_sync_img_device_selected.png", UriKind.Absolute);
                                break;

                            default:
                                uri = new Uri("pack://application:,,,/WDSyncConfiguration;component/Images/Devices/ZIN_desk_sync_img_device.png", UriKind.Absolute);
                                break;
                        }
                        break;

                    case "URN:SCHEMAS-WD-COM:DEVICE:WDNAS-DEV_0092:1":
                        switch (state)
                        {
                            case DeviceImageState.Selected:
                            case DeviceImageState.Over:
                                uri = new Uri("pack://application:,,,/WDSyncConfiguration;component/Images/Devices/mycloudex2_selected.png", UriKind.Absolute);
                                break;

                            default:
                                uri = new Uri("pack://application:,,,/WDSyncConfiguration;component/Images/Devices/mycloudex2.png", UriKind.Absolute);
                                break;
                        }
                        break;

                    case "URN:SCHEMAS-WD-COM:DEVICE:WDNAS-DEV_0083:1":
                        switch (state)
                        {
                            case DeviceImageState.Selected:
                            case DeviceImageState.Over:
                                uri = new Uri("pack://application:,,,/WDSyncConfiguration;component/Images/Devices/mycloudex4_selected.png", UriKind.Absolute);
                                break;

                            default:
                                uri = new Uri("pack://application:,,,/WDSyncConfiguration;component/Images/Devices/mycloudex4.png", UriKind.Absolute);
                                break;
                        }
                        break;
                }
                
            }
            // An ID that matches no case returns null.
            return uri;
        }

        /// <summary>
        /// Convert data to the appropriate Uri.
        /// </summary>
        /// <param name="device">Device view model to get image for</param>
        /// <param name="state">State of the device item container this image resides in.</param>
        /// <returns>Uri of the device image.</returns>
        public static Uri Convert(ViewModels.SyncDeviceViewModel device, DeviceImageState state)
        {
            // DesignerProperties.IsInDesignModeProperty.Metadata.DefaultValue has to be cast as a bool because it is boxed
            if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                return null;

            // Only reached outside the designer, where the boxed default of IsInDesignMode is
            // false; a null device or DeviceModel gives null.
            Uri uri = null;

            // Ensure we have what we need to find the bitmap
            if (device != null && device.DeviceModel != null)
            {
                uri = DeviceToImageConverter.Convert(device.DeviceModel.ProductID, state);
            }
            return uri;
        }
        #endregion Public Static Functions

        #region Public Functions

        #region IValueConverter Members

        /// <summary>
        /// Converts a device to the Uri of its image.
        /// </summary>
        /// <param name="value">Device to get the image for.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">True to use the mouse over image when the device is not selected.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Uri of the device image.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Uri uri = null;
            bool isMouseOver = false;

            // The parameter may be a bool or a string; anything that does not parse as a boolean
            // leaves isMouseOver false.
            if (parameter != null)
                Boolean.TryParse(parameter.ToString(), out isMouseOver);

            // DesignerProperties.IsInDesignModeProperty.Metadata.DefaultValue has to be cast as a bool because it is boxed
            if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                return uri;

            // In the designer this returns null before the value is looked at.
            if (value != null)
            {
                // Determine the appropriate image
                DataContracts.Device dev = value as DataContracts.Device;
                // A value that is not a Device gives null.
                if (dev != null)
                {
                    DataContracts.DeviceType type = dev.Type;
                    // The device's own IsSelected wins; the parameter can only raise Normal to
                    // Over. For example, IsSelected false with parameter "True" gives Over.
                    DeviceImageState state = (dev.IsSelected) ? DeviceImageState.Selected : ((isMouseOver) ? DeviceImageState.Over : DeviceImageState.Normal);

                    // LocalDiscoverType serves as the product ID key for the image lookup.
                    uri = DeviceToImageConverter.Convert(type.LocalDiscoverType, state);
                }
            }

            return uri;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="value">Not used.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Never returns.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
        #endregion Public Functions
    }
}

/*
 * Multi-binding converter that picks a device button image from the device model, online state,
 * selection, selection root, lock flag and button placement. The images are loaded once into a
 * static dictionary keyed by file name. Convert then builds a file name from the inputs and looks
 * it up. Any input that does not fit, or a name with no image, yields null.
 */
using lordaTra.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace lordaTra.UI.Common
{
    public class DeviceImageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Shared by every instance and filled only by the first constructor that finds it null.
        /// </summary>
        private static Dictionary<string, BitmapImage> _imageList;

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        public DeviceImageConverter()
        {
            // イメージファイルを作る
            if (_imageList == null)
            {
                // Fourteen images: eight Rx images, which include Lock variants, and six Tx images
                // without Lock.
                var imageFileList = new List<string>();

                imageFileList.Add("Rx_On_Default.png");
                imageFileList.Add("Rx_On_Selected.png");
                imageFileList.Add("Rx_On_Unselected.png");
                imageFileList.Add("Rx_On_Lock.png");

                imageFileList.Add("Rx_Off_Default.png");
                imageFileList.Add("Rx_Off_Selected.png");
                imageFileList.Add("Rx_Off_Unselected.png");
                imageFileList.Add("Rx_Off_Lock.png");

                imageFileList.Add("Tx_On_Default.png");
                imageFileList.Add("Tx_On_Selected.png");
                imageFileList.Add("Tx_On_Unselected.png");
                imageFileList.Add("Tx_Off_Default.png");
                imageFileList.Add("Tx_Off_Selected.png");
                imageFileList.Add("Tx_Off_Unselected.png");

                _imageList = new Dictionary<string, BitmapImage>();
                imageFileList.ForEach(path =>
                {
                    // Each image comes from the application's resources in the DeviceButton image
                    // folder, under its file name.
                    var uri =
                        @"pack://application:,,,/garlatix Media Transporter E Model;component/image/DeviceButton/" + path;
                    var img = new BitmapImage();
                    img.BeginInit();
                    // OnLoad reads the whole image during EndInit, and Freeze makes the bitmap
                    // read-only so it can be shared across threads and elements.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.UriSource = new Uri(uri);
                    img.EndInit();
                    img.Freeze();

                    // Dictionary.Add throws on a duplicate key, so each file name may appear only
                    // once in the list.
                    _imageList.Add(path, img);
                });
            }
        }

        #region IMultiValueConverter メンバ

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var key = "";

            // Requires exactly six values in this order and these types. Otherwise key stays empty
            // and the lookup returns null.
            if (values.Count() == 6 &&
                values[0] is DeviceModel &&
                values[1] is bool &&
                values[2] is bool &&
                values[3] is DeviceViewModel.SelectRoot &&
                values[4] is bool &&
                values[5] is DeviceButtonPlace)
            {
                var dev_kind = (DeviceModel) values[0];
                var isOnline = (bool) values[1];
                var isSelected = (bool) values[2];
                var selectRoot = (DeviceViewModel.SelectRoot) values[3];
                var isLock = (bool) values[4];
                var place = (DeviceButtonPlace) values[5];

                // Only MV500R is drawn as a receiver; every other model uses the Tx images.
                if (dev_kind == DeviceModel.MV500R)
                {
                    // Rx
                    var head = "Rx_";
                    var onoff = (isOnline ? "On_" : "Off_");
                    var selected = "";
                    if (place == DeviceButtonPlace.Management)
                    {
                        // In the management placement, the lock flag decides the image and
                        // selection is ignored.
                        selected = isLock ? "Lock" : "Default";
                    }
                    else
                    {
                        // Elsewhere, an unselected device is Unselected. A selection made through
                        // a group shows the Lock image; any other selection shows Selected. For
                        // example, an online device selected through a group outside management
                        // maps to Rx_On_Lock.png.
                        selected = !isSelected
                            ? "Unselected"
                            : selectRoot == DeviceViewModel.SelectRoot.Group ? "Lock" : "Selected";
                    }
                    key = head + onoff + selected + ".png";
                }
                else
                {
                    // Tx
                    var head = "Tx_";
                    var onoff = (isOnline ? "On_" : "Off_");
                    var selected = "";
                    if (place == DeviceButtonPlace.Management)
                    {
                        selected = "Default";
                    }
                    else
                    {
                        // Tx buttons ignore the lock flag and the selection root.
                        selected = !isSelected ? "Unselected" : "Selected";
                    }
                    key = head + onoff + selected + ".png";
                }
            }

            // An empty or unknown key returns null, leaving the bound image empty.
            if (!_imageList.ContainsKey(key))
            {
                return null;
            }
            return _imageList[key];
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // One-way only; converting an image back to its inputs is not supported.
            throw new NotImplementedException();
        }

        #endregion
    }
}

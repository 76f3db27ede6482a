/*
 * Multi-binding converter that chooses a transmitter button image from its online and selected
 * flags. The six Tx images are loaded once into a static dictionary, separate from
 * DeviceImageConverter's cache. Convert builds a file name from the flags and returns the matching
 * image, or null when the inputs do not fit.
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
    public class TxButtonImageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Shared by every instance and filled only by the first constructor that finds it null.
        /// </summary>
        private static Dictionary<string, BitmapImage> _imageList;

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        public TxButtonImageConverter()
        {
            // イメージファイルを作る
            if (_imageList == null)
            {
                var imageFileList = new List<string>();

                imageFileList.Add("Tx_On_Default.png");
                imageFileList.Add("Tx_On_Selected.png");
                imageFileList.Add("Tx_On_Unselected.png");
                imageFileList.Add("Tx_Off_Default.png");
                imageFileList.Add("Tx_Off_Selected.png");
                imageFileList.Add("Tx_Off_Unselected.png");

                _imageList = new Dictionary<string, BitmapImage>();
                // Loads each image fully and freezes it, as DeviceImageConverter does, so one
                // bitmap can be shared across elements.
                imageFileList.ForEach(path =>
                {
                    var uri =
                        @"pack://application:,,,/garlatix Media Transporter E Model;component/image/DeviceButton/" + path;
                    var img = new BitmapImage();
                    img.BeginInit();
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.UriSource = new Uri(uri);
                    img.EndInit();
                    img.Freeze();

                    _imageList.Add(path, img);
                });
            }
        }

        #region IMultiValueConverter メンバ

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var key = "";

            // values[0] is only type-checked; only the two flags shape the key.
            if (values.Count() == 3 &&
                values[0] is DeviceViewModel &&
                values[1] is bool &&
                values[2] is bool)
            {
                var isOnline = (bool) values[1];
                var isSelected = (bool) values[2];

                var head = "Tx_";
                var onoff = (isOnline ? "On_" : "Off_");
                // For example, online and selected gives Tx_On_Selected.png, and offline and
                // unselected gives Tx_Off_Unselected.png.
                var selected = isSelected ? "Selected" : "Unselected";
                key = head + onoff + selected + ".png";
            }

            // Inputs that do not match leave key empty, which returns null.
            if (!_imageList.ContainsKey(key))
            {
                return null;
            }
            return _imageList[key];
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

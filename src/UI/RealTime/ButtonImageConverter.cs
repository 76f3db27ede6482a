/*
 * Turns a PlayStatus into the image for the play/stop button: Stop shows the play image, and any
 * other status shows the stop image. Both images are loaded from the application's pack resources
 * into a static dictionary. That dictionary is filled once and shared by every converter instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace lordaTra.UI.RealTime
{
    public class ButtonImageConverter : IValueConverter
    {
        /// <summary>
        /// Filled by the first instance that is constructed; later instances find it non-null and
        /// skip loading.
        /// </summary>
        static Dictionary<string, BitmapImage> _imageList;

        public ButtonImageConverter()
        {
            if (_imageList == null)
            {
                _imageList = new Dictionary<string, BitmapImage>();

                List<string> fileNames = new List<string>() { "Play.png", "Stop.png" };
				fileNames.ForEach(delegate (string fileName)
				{
					string uriString = "pack://application:,,,/garlatix Media Transporter E Model;component/image/RealTime/" + fileName;
					BitmapImage bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					// OnLoad reads the image fully during EndInit, and Freeze makes it immutable,
					// so one instance can be shared across bindings and threads.
					bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
					bitmapImage.UriSource = new Uri(uriString);
					bitmapImage.EndInit();
					bitmapImage.Freeze();
					_imageList.Add(fileName, bitmapImage);
				});
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string imageName = string.Empty;
            if (value is PlayStatus)
            {
                PlayStatus status = (PlayStatus)value;
                if (status == PlayStatus.Stop)
                {
                    imageName = "Play.png";
                }
                else
                {
                    imageName = "Stop.png";
                }
            }
            // A value that is not a PlayStatus leaves the name empty, which is not a key, so the
            // binding receives null.
            if (_imageList.ContainsKey(imageName) == false)
            {
                return null;
            }
            return _imageList[imageName];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Maps a TransferStatus to one of five status icons for the UI. The first instance loads each PNG
 * from the application's resources into a static dictionary keyed by file name, and all later
 * instances and calls share it. Convert picks a file name by status and looks it up, returning
 * null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using lordaTra.Data;

namespace lordaTra
{
    public class StatusImageConverter : IValueConverter
    {
        // 参照用のDictionary
        private static Dictionary<string, BitmapImage> _imageList;

        public StatusImageConverter()
        {
            // Filled only by the first instance; later constructors find the dictionary already
            // set and skip loading.
            if (_imageList == null)
            {
                // Imageを読み込んでDictionaryに保持
                _imageList = new Dictionary<string, BitmapImage>();

                var pathList = new List<string>
                {
                    "Status_Wait.png",
                    "Status_Warning.png",
                    "Status_Progress.png",
                    "Status_Success.png",
                    "Status_Error.png"
                };

                // Add throws if the same name appears twice in the list, so each name must stay
                // unique.
                pathList.ForEach(path =>
                {
                    var uriString = $@"pack://application:,,,/garlatix Media Transporter E Model;component/image/Status/{path}";
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // キャッシュのメモリ上の扱い
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(uriString);
                    bitmap.EndInit();
                    bitmap.Freeze();

                    // READMEに従って、ファイル名を「Status_◯◯.png」に変更したらここも自動で変わるようにする.
                    _imageList.Add(path, bitmap);
                });
            }
        }

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
             string path = string.Empty;
 
            if (value is TransferStatus)
            {
                // For example, Complete gives Status_Success.png and Error gives Status_Error.png,
                // while statuses with no case here, such as TimeSync or Authorization, fall to the
                // progress icon.
                switch ((TransferStatus)value)
                {
                // 待機
                case TransferStatus.Idle:
                case TransferStatus.WaitForTransfer:
                case TransferStatus.WaitCheck:
                    path = "Status_Wait.png";
                    break;
                // キャンセル
                case TransferStatus.Canceled:
                    path = "Status_Warning.png";
                    break;
                // エラー
                case TransferStatus.AuthFailed:
                case TransferStatus.Unsupport:
                case TransferStatus.Error:
                case TransferStatus.Offline:
                case TransferStatus.ErrMonitorUnconnected:
                    path = "Status_Error.png";
                    break;
                // 完了
                case TransferStatus.Complete:
                    path = "Status_Success.png";
                    break;
                // その他
                default:
                    path = "Status_Progress.png";
                    break;
                }
            }

            // A value that is not a TransferStatus leaves path empty, which is never a key, so the
            // binding gets null and shows no image.
            if (_imageList.ContainsKey(path) == false)
            {   // 未定義パスが来たら表示しない.
                return null;
            }

            return _imageList[path];
        }
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

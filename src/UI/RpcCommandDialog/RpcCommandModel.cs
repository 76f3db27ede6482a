/*
 * View model and value converters for the RPC command dialog. Target devices are held in three
 * lists: all targets, those whose results have arrived, and those still waiting. Title, Caption,
 * SubCaption and Status are stored through the base class's SetValue, while the three lists and
 * ControlCommand are plain auto-properties. TxListVisibilityConverter hides the waiting list when
 * it is empty or missing, and CloseButtonTextConverter changes the button text from Cancel to
 * Close once the job status is Completed.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Windows.Data;
using lordaTra.Data;

namespace lordaTra.UI.RpcCommandDialog
{
    /// <summary>
    /// Txリストの表示可否を決めるコンバーター
    /// </summary>
    public class TxListVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a List<DeviceViewModel>, including null, gives Collapsed, and
            // so does an empty list. For example, a list with 3 waiting devices gives Visible.
            List<DeviceViewModel> txList = value as List<DeviceViewModel>;
            if (txList != null)
            {
                return (txList == null || txList.Count == 0) ?
                    System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            else
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both converters work one way only, from the view model to the view.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Closeボタンのテキスト切り替えコンバータ
    /// </summary>
    public class CloseButtonTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Cancel is the default, so any value that is not a JobStatus, and any status other
            // than Completed, shows Cancel.
            string result = Properties.Resources.Button_Cancel;
            if (value is JobStatus)
            {
                JobStatus status = (JobStatus)value;
                if (status == JobStatus.Completed)
                {
                    result = Properties.Resources.Button_Close;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// RPCコマンド実行画面用のVM
    /// </summary>
    public class RpcCommandModel : ViewModel
    {
        /// <summary>
        /// 対象デバイスのリスト
        /// </summary>
        public List<DeviceViewModel> DeviceList { get; set; }

        /// <summary>
        /// 結果取得済みリスト
        /// </summary>
        public List<DeviceViewModel> RxList { get; set; }

        /// <summary>
        /// 結果取得待ちリスト
        /// </summary>
        public List<DeviceViewModel> TxList { get; set; }

        /// <summary>
        /// 制御用のコマンド
        /// </summary>
        public System.Windows.Input.ICommand ControlCommand { get; set; }

        /// <summary>
        /// 一番上に表示するタイトルテキスト
        /// </summary>
        private string _title;
        public string Title
        {
            get => _title;
            // Title, Caption and SubCaption hold the dialog's text areas and are changed during a
            // run, so they go through SetValue like Status.
            set => SetValue(ref _title, value);
        }

        /// <summary>
        /// メッセージエリアのテキスト
        /// </summary>
        private string _caption;
        public string Caption
        {
            get => _caption;
            set => SetValue(ref _caption, value);
        }

        /// <summary>
        /// サブメッセージエリアのテキスト
        /// </summary>
        private string _subCaption;
        public string SubCaption
        {
            get => _subCaption;
            set => SetValue(ref _subCaption, value);
        }

        /// <summary>
        /// ジョブのステータス
        /// </summary>
        private JobStatus _status;

        /// <summary>
        /// ジョブのステータス
        /// </summary>
        public JobStatus Status { get => _status; set => SetValue(ref _status, value); }
    }
}

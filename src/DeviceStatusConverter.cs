/*
 * Turns a TransferStatus bound from the UI into the localized text for the status column, reading
 * every string from Properties.Resources. Any value that is not a TransferStatus, including null,
 * produces an empty string, and conversion back is rejected, so the converter only suits one-way
 * bindings. StatusImageConverter maps the same statuses to icons, and the two switches group them
 * differently: WaitCheck has its own text here but shares the wait icon there.
 */
using lordaTra.Data;
using System;
using System.Windows.Data;

namespace lordaTra
{
    /// <summary>
    /// ステータス欄表示用
    /// </summary>
    public class DeviceStatusConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Stays empty when the value is not a TransferStatus, so the column shows nothing
            // rather than failing.
            string statusText = string.Empty;

            if(value is TransferStatus)
            {
                TransferStatus status = (TransferStatus)value;

                switch (status)
                {
                // Idle and WaitForTransfer both read as waiting to the user.
                case TransferStatus.Idle:
                case TransferStatus.WaitForTransfer:
                    statusText = Properties.Resources.Status_Waiting;
                    break;
                case TransferStatus.AuthFailed:
                    statusText = Properties.Resources.Status_AuthFaile;
                    break;
                case TransferStatus.Canceled:
                    statusText = Properties.Resources.Status_Cancel;
                    break;
                case TransferStatus.Unsupport:
                    statusText = Properties.Resources.Status_Fail_Unsupport;
                    break;
                case TransferStatus.Complete:
                    statusText = Properties.Resources.Status_Complete;
                    break;
                case TransferStatus.ErrMonitorUnconnected:
                    statusText = Properties.Resources.Status_ErrMonitorUnconnected;
                    break;
                case TransferStatus.Authorization:
                    // Authorizationは送信時のステータスで未登録は認証失敗.
                    statusText = Properties.Resources.Status_Authorization;
                    break;
                // ControlMonitor shows the Status_CECControl text and CheckNodeList shows
                // Status_GetNodeList, so resource names do not always match status names.
                case TransferStatus.ControlMonitor:
                    statusText = Properties.Resources.Status_CECControl;
                    break;
                case TransferStatus.TimeSync:
                    statusText = Properties.Resources.Status_TimeSync;
                    break;
                case TransferStatus.Offline:
                    statusText = Properties.Resources.Status_Offline;
                    break;
                case TransferStatus.SetNode:
                    statusText = Properties.Resources.Status_SetNode;
                    break;
                case TransferStatus.CheckNodeList:
                    statusText = Properties.Resources.Status_GetNodeList;
                    break;
                case TransferStatus.WaitCheck:
                    statusText = Properties.Resources.Status_WaitCheck;
                    break;
                // Error and every other status without a case here show the generic failure
                // text. A new status needs a case here and in StatusImageConverter, whose default
                // shows the progress icon instead.
                default:
                    statusText = Properties.Resources.Status_Fail;
                    break;
                }
            }

            return statusText;
        }
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws for any call, so a TwoWay binding through this converter fails when it tries
            // to write back.
            throw new NotSupportedException();
        }
    }
}

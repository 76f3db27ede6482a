/*
 * Shows groups and devices and turns group selection into device selection. Each group in
 * GroupList is watched for IsSelected changes, and GroupCheckChanged then selects or releases that
 * group's member devices in DeviceList with the Group root. SelectedDeviceList is a snapshot
 * rebuilt from DeviceList after a device toggle event and after RemoveAllCheck. Four star-sized
 * grid areas are driven by dependency properties, which Control_SizeChanged also writes back.
 * ImageConverter picks a check image from a device's select root and selected flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace lordaTra.UI.Common
{
    #region RxGroupControl

    /// <summary>
    /// RxGroupControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RxGroupControl : UserControl
    {
        public RxGroupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Attaches to every group currently in GroupList; it is called from OnGroupListChanged
        /// after the old list is detached. Only assigning a new list reaches this code.
        /// List&lt;T&gt; raises no change events, so groups added to the same list later are not
        /// watched. A group listed twice is attached twice.
        /// </summary>
        private void UpdateGroupList()
        {
            if (GroupList == null)
                return;

            foreach (var group in GroupList)
            {
                group.PropertyChanged += GroupModel_PropertyChanged;
            }
        }

        /// <summary>
        /// 그룹이 변경 됐을 때
        /// </summary>
        /// <param name="group"></param>
        private void GroupCheckChanged(GroupViewModel group)
        {
            // The group's new state sets the direction for every member: true selects the device
            // and false releases it.
            bool isSelected = group.IsSelected;

            // Members are matched by Source.Id against DeviceList, and IDs with no matching device
            // are skipped.
            foreach (var deviceID in group.Source.DeviceList)
            {
                var device = DeviceList.FirstOrDefault(model => model.Source.Id == deviceID);
                if (device != null)
                {
                    // In RealTime, a device that another group is transmitting on is left alone,
                    // whether this group is being selected or released.
                    if (UsedPlace == DeviceButtonPlace.RealTime && device.GroupStatus == GroupStatus.OtherTX)
                    {
                        continue; // 실시간인데 다른 그룹이 송출중이면 무조건 패쓰~
                    }

                    // Selecting always applies. Releasing applies only when no other selected
                    // group lists the same device. For example, with device 7 in groups A and B
                    // and both selected, unchecking A leaves 7 selected because B still holds it;
                    // unchecking B afterwards releases it.
                    if (isSelected || !GroupList.Any(other => other.Source.Id != group.Source.Id &&
                                                                   other.IsSelected &&
                                                                   other.Source.DeviceList.Any(id => id == deviceID)))
                    {
                        device.ChangeSelectState(isSelected, DeviceViewModel.SelectRoot.Group);
                    }
                }
            }
        }

        /// <summary>
        /// SelectedDeviceList를 갱신
        /// </summary>
        private void UpdateSelectedDevices()
        {
            // Builds a new list on each call, so the binding sees a new value. A null DeviceList
            // gives a null SelectedDeviceList.
            SelectedDeviceList = DeviceList?.Where(dev => dev.IsSelected).ToList();
        }

        /// <summary>
        /// 모든 Device, Group 선택 해지
        /// </summary>
        public void RemoveAllCheck()
        {
            // Devices are cleared first with the Force root, then groups. A group's IsSelected
            // write can reach GroupCheckChanged, which then finds its devices already cleared.
            // SelectedDeviceList is rebuilt once, at the end.
            if (DeviceList != null)
            {
                foreach (var deviceModel in DeviceList)
                {
                    deviceModel.ChangeSelectState(false, DeviceViewModel.SelectRoot.Force);
                }
            }

            if (GroupList != null)
            {
                foreach (var groupModel in GroupList)
                {
                    groupModel.IsSelected = false;
                }
            }

            UpdateSelectedDevices();
        }

        private static void OnGroupListChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is RxGroupControl control)
            {
                // Old groups are detached before UpdateGroupList attaches the new ones.
                if (e.OldValue is List<GroupViewModel> oldList)
                {
                    foreach (var group in oldList)
                    {
                        group.PropertyChanged -= control.GroupModel_PropertyChanged;
                    }
                }
                control.UpdateGroupList();
            }
        }

        /// <summary>
        /// Applies TopAreaHeight as a star weight on TopAreaRow. Zero or negative values, including
        /// the 0.0 default, leave the row's XAML height in place. For example, with Top 1 and
        /// Bottom 3 as the only star rows, the top row gets a quarter of the space they share.
        /// </summary>
        private static void OnTopAreaHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is RxGroupControl control && control.TopAreaHeight > 0)
            {
                control.TopAreaRow.Height = new GridLength(control.TopAreaHeight, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Same rule as OnTopAreaHeightChanged, applied to BottomAreaRow.
        /// </summary>
        private static void OnBottomAreaHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is RxGroupControl control && control.BottomAreaHeight > 0)
            {
                control.BottomAreaRow.Height = new GridLength(control.BottomAreaHeight, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Same rule, applied as a star width on LeftAreaColumn.
        /// </summary>
        private static void OnLeftAreaWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is RxGroupControl control && control.LeftAreaWidth > 0)
            {
                control.LeftAreaColumn.Width = new GridLength(control.LeftAreaWidth, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Same rule, applied as a star width on RightAreaColumn.
        /// </summary>
        private static void OnRightAreaWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is RxGroupControl control && control.RightAreaWidth > 0)
            {
                control.RightAreaColumn.Width = new GridLength(control.RightAreaWidth, GridUnitType.Star);
            }
        }

        /// <summary>
        /// 개별 버튼 클릭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Flips the device bound to the clicked button with the Self root. Buttons whose
            // DataContext is not a DeviceViewModel are ignored.
            if (sender is Button button)
            {
                if (button.DataContext is DeviceViewModel device)
                {
                    device.ChangeSelectState(!device.IsSelected, DeviceViewModel.SelectRoot.Self);
                }
            }
        }

        /// <summary>
        /// Only IsSelected changes drive member-device selection; other properties and senders that
        /// are not groups are ignored.
        /// </summary>
        private void GroupModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GroupViewModel model = sender as GroupViewModel;
            if (model == null)
                return;

            if (string.Compare(e.PropertyName, nameof(model.IsSelected)) == 0)
            {
                GroupCheckChanged(model);
            }
        }

        /// <summary>
        /// Rebuilds the selected snapshot whenever a routed event wired to this handler arrives.
        /// </summary>
        private void DeviceSelectedChanged(object sender, RoutedEventArgs e)
        {
            UpdateSelectedDevices();
        }

        #region 이벤트

        /// <summary>
        /// Copies the grid's current values back into the four properties. Value is taken without
        /// its unit. Any positive value that differs from the stored one goes through the change
        /// callbacks and is reapplied as a star weight.
        /// </summary>
        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TopAreaHeight = TopAreaRow.Height.Value;
            BottomAreaHeight = BottomAreaRow.Height.Value;

            LeftAreaWidth = LeftAreaColumn.Width.Value;
            RightAreaWidth = RightAreaColumn.Width.Value;
        }
        #endregion

        #region GroupList :: Dependency Property 'GroupListProperty'

        public List<GroupViewModel> GroupList
        {
            get { return (List<GroupViewModel>)GetValue(GroupListProperty); }
            set
            {
                SetValue(GroupListProperty, value);
            }
        }

        /// <summary>
        /// Has a change callback, unlike DeviceList, so group subscriptions follow list
        /// replacement.
        /// </summary>
        public static readonly DependencyProperty GroupListProperty
           = DependencyProperty.Register(nameof(GroupList),
                                         typeof(List<GroupViewModel>),
                                         typeof(RxGroupControl),
                                         new FrameworkPropertyMetadata(null, OnGroupListChanged));
        #endregion

        #region DeviceList ::Dependency Property 'DeviceListCollection'
        /// <summary>
        /// 컨트롤에 표시할 DeviceList를 가진다.
        /// </summary>
        public List<DeviceViewModel> DeviceList
        {
            get { return (List<DeviceViewModel>)GetValue(DeviceListProperty); }
            set
            {
                SetValue(DeviceListProperty, value);
            }
        }

        /// <summary>
        /// No change callback: assigning DeviceList neither attaches to devices nor rebuilds
        /// SelectedDeviceList.
        /// </summary>
        public static readonly DependencyProperty DeviceListProperty
            = DependencyProperty.Register(nameof(DeviceList),
                                          typeof(List<DeviceViewModel>),
                                          typeof(RxGroupControl),
                                          new FrameworkPropertyMetadata(null));
        #endregion

        #region SelectedDevices :: Dependency Property '_SelectedDevices'
        // 선택된 디바이스들을 보유한다.
        // self나 Group에서 선택한 항목들
        public List<DeviceViewModel> SelectedDeviceList
        {
            get { return (List<DeviceViewModel>)GetValue(SelectedDeviceListProperty); }
            set { SetValue(SelectedDeviceListProperty, value); }
        }

        /// <summary>
        /// Written by UpdateSelectedDevices. It holds the devices whose IsSelected was true at the
        /// last rebuild, whether they were selected on their own or through a group.
        /// </summary>
        public static readonly DependencyProperty SelectedDeviceListProperty
           = DependencyProperty.Register(nameof(SelectedDeviceList),
                                         typeof(List<DeviceViewModel>),
                                         typeof(RxGroupControl),
                                         new FrameworkPropertyMetadata(null));
        #endregion

        #region TopAreaHeight
        public static readonly DependencyProperty TopAreaHeightProperty =
            DependencyProperty.Register(nameof(TopAreaHeight),
                                        typeof(double),
                                        typeof(RxGroupControl),
                                        new FrameworkPropertyMetadata(0.0, OnTopAreaHeightChanged));

        public double TopAreaHeight
        {
            get { return (double)GetValue(TopAreaHeightProperty); }
            set { SetValue(TopAreaHeightProperty, value); }
        }
        #endregion

        #region BottomAreaHeight
        public static readonly DependencyProperty BottomAreaHeightProperty =
            DependencyProperty.Register(nameof(BottomAreaHeight),
                                        typeof(double),
                                        typeof(RxGroupControl),
                                        new FrameworkPropertyMetadata(0.0, OnBottomAreaHeightChanged));

        public double BottomAreaHeight
        {
            get { return (double)GetValue(BottomAreaHeightProperty); }
            set { SetValue(BottomAreaHeightProperty, value); }
        }
        #endregion

        #region LeftAreaWidth
        public static readonly DependencyProperty LeftAreaWidthProperty =
            DependencyProperty.Register(nameof(LeftAreaWidth),
                                        typeof(double),
                                        typeof(RxGroupControl),
                                        new FrameworkPropertyMetadata(0.0, OnLeftAreaWidthChanged));

        public double LeftAreaWidth
        {
            get { return (double)GetValue(LeftAreaWidthProperty); }
            set { SetValue(LeftAreaWidthProperty, value); }
        }
        #endregion

        #region RightAreaWidth
        public static readonly DependencyProperty RightAreaWidthProperty =
            DependencyProperty.Register(nameof(RightAreaWidth),
                                        typeof(double),
                                        typeof(RxGroupControl),
                                        new FrameworkPropertyMetadata(0.0, OnRightAreaWidthChanged));

        public double RightAreaWidth
        {
            get { return (double)GetValue(RightAreaWidthProperty); }
            set { SetValue(RightAreaWidthProperty, value); }
        }
        #endregion

        #region UsedPlace
        /// <summary>
        /// Only RealTime changes this control's behaviour, in GroupCheckChanged.
        /// </summary>
        public static readonly DependencyProperty UsedPlaceProperty =
            DependencyProperty.Register(nameof(UsedPlace),
                                        typeof(DeviceButtonPlace),
                                        typeof(RxGroupControl), 
                                        new FrameworkPropertyMetadata(DeviceButtonPlace.None));

        public DeviceButtonPlace UsedPlace
        {
            get { return (DeviceButtonPlace)GetValue(UsedPlaceProperty); }
            set { SetValue(UsedPlaceProperty, value); }
        }
        #endregion

        #region ListIsEnabled
        public static readonly DependencyProperty ListIsEnabledProperty =
            DependencyProperty.Register(nameof(ListIsEnabled),
                                        typeof(bool),
                                        typeof(RxGroupControl),
                                        new PropertyMetadata(true));

        public bool ListIsEnabled
        {
            get { return (bool)GetValue(ListIsEnabledProperty); }
            set { SetValue(ListIsEnabledProperty, value); }
        }
        #endregion
    }

    #endregion

    #region ImageConvertor

    /// <summary>
    /// 이미지 변환
    /// </summary>
    public class ImageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Keeps its own static cache of the three check images, loaded once by the first
        /// ImageConverter constructed and shared by every instance.
        /// </summary>
        static Dictionary<string, BitmapImage> _imageList;

        public ImageConverter()
        {
            if (_imageList == null)
            {
                List<string> pathList = new List<string>() {
                    "Check_ON.png", "Check_ON_Lock.png", "Check_OFF.png"
                };

                _imageList = new Dictionary<string, BitmapImage>();
                pathList.ForEach(path =>
                {
                    // Same resource folder as GroupImageConverter; the dictionary key is the bare
                    // file name.
                    string imagePath = "pack://application:,,,/garlatix Media Transporter E Model;component/image/RxGroup/" + path;

                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = new Uri(imagePath);
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();

                    _imageList.Add(path, bitmapImage);
                });

            }
        }

        /// <summary>
        /// Expects values[0] to be a SelectRoot and values[1] to be the selected flag. Unselected
        /// always gives Check_OFF. Selected with root Group gives Check_ON_Lock. Selected with any
        /// other root, such as Self or Force, gives Check_ON. A wrong count or type leaves no
        /// matching key and returns null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string key = string.Empty;

            if(values.Count() == 2) // 일치 안시키면 꽝난다.
            {
                DeviceViewModel.SelectRoot selectRoot;
                bool isSelected;

                object value = values[0];
                if (value is DeviceViewModel.SelectRoot)
                {
                    selectRoot = (DeviceViewModel.SelectRoot)value;

                    value = values[1];
                    if (value is bool)
                    {
                        isSelected = (bool)value;

                        if(isSelected == false)
                        {
                            key = "Check_OFF.png";
                        }
                        else if(selectRoot == DeviceViewModel.SelectRoot.Group)
                        {
                            key = "Check_ON_Lock.png";
                        }
                        else
                        {
                            key = "Check_ON.png";
                        }
                    }
                }
            }

            if(_imageList.ContainsKey(key) == false)
            {
                return null;
            }
            else
            {
                return _imageList[key];
            }
        }

        /// <summary>
        /// Throws, so this converter works only in one-way bindings.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    #endregion
}

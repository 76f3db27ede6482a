/*
 * A toggle button bound to one DeviceViewModel that keeps the button's check state and the model's
 * selection in step in both directions. A click reaches the model through ChangeSelectState with
 * the Self root and then bubbles out as the ToggleChanged routed event. An IsSelected change
 * raised by the model is copied back onto RootButton.IsChecked. Tunneling mouse and key handlers
 * swallow input before the toggle sees it, based on ButtonEnabled, UsedPlace and the model's group
 * state.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace lordaTra.UI.Common
{
    #region DeviceButton

    /// <summary>
    /// DeviceButton.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DeviceButton : UserControl
    {
        /// <summary>
        /// No model is attached here; the PropertyChanged subscription is made only through
        /// OnDeviceChanged when DeviceModel receives a value.
        /// </summary>
        public DeviceButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OnDeviceChanged detaches from the old model before this attaches to the new one, so
        /// each model is attached only once, however DeviceModel is set.
        /// </summary>
        private void UpdateDevice()
        {
            if (DeviceModel != null)
            {
                DeviceModel.PropertyChanged += DeviceModel_PropertyChanged;
            }
        }

        /// <summary>
        /// WPF calls this change callback after the new value is stored, so UpdateDevice reads the
        /// new model through the getter. Removing button.DeviceModel_PropertyChanged works because
        /// delegates to the same method on the same instance compare equal.
        /// </summary>
        private static void OnDeviceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is DeviceButton button)
            {
                if (e.OldValue is DeviceViewModel oldModel)
                {
                    oldModel.PropertyChanged -= button.DeviceModel_PropertyChanged;
                }
                button.UpdateDevice();
            }
        }

        /// <summary>
        /// Runs in the tunneling phase, before RootButton handles the press, so setting Handled
        /// stops the toggle from changing state. The checks run in order: ButtonEnabled, the
        /// RealTime group rule, the Management group rule, then the group-owned selection rule. The
        /// first one that matches blocks the press.
        /// </summary>
        private void RootButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ButtonEnabled == false)
            {
                e.Handled = true;
                return;
            }

            // With DeviceModel null, the lifted comparison is true, so in RealTime a button
            // without a model is blocked. Elsewhere a button without a model is let through.
            bool isGroupJoin = DeviceModel?.GroupStatus != GroupStatus.NoGroup;
            if(UsedPlace == DeviceButtonPlace.RealTime)
            {
                // 실시간
                if (isGroupJoin)
                {
                    e.Handled = true;
                    return;
                }
            }
            // Management tests IsGroupJoined rather than GroupStatus, and the null-conditional
            // comparison lets a button without a model through.
            if (UsedPlace == DeviceButtonPlace.Management)
            {
                // 장비 관리
                if (DeviceModel?.IsGroupJoined == true)
                {
                    e.Handled = true;
                    return;
                }
            }

            // A device selected through a group (root Group) cannot be toggled on its own. A
            // device selected with root Self still passes here, so the user can uncheck it.
            if (DeviceModel?.IsSelected == true && DeviceModel.Root == DeviceViewModel.SelectRoot.Group)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Tab is never blocked, so keyboard focus can still move through the buttons. Other keys,
        /// such as Space, are blocked only by ButtonEnabled and the RealTime group rule; the
        /// Management and group-owned checks of the mouse handler are not applied here.
        /// </summary>
        private void RootButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
            {
                if (ButtonEnabled == false)
                {
                    e.Handled = true;
                    return;
                }

                bool isGroupJoin = DeviceModel?.GroupStatus != GroupStatus.NoGroup;
                if (UsedPlace == DeviceButtonPlace.RealTime)
                {
                    // 실시간
                    if (isGroupJoin)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the toggle's new state to the model with root Self, then raises ToggleChanged,
        /// so ancestors react after the model has been updated.
        /// </summary>
        private void RootButton_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton button)
            {
                DeviceModel?.ChangeSelectState(button.IsChecked.Value, DeviceViewModel.SelectRoot.Self);
                RaiseEvent(new RoutedEventArgs(ToggleChangedEvent));
            }
        }

        /// <summary>
        /// Only IsSelected is mirrored, and other property names are ignored. This path shows
        /// selections made elsewhere, such as by a group or a forced clear, on the button.
        /// </summary>
        private void DeviceModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is DeviceViewModel model))
                return;

            if (string.Compare(e.PropertyName, nameof(model.IsSelected)) == 0)
            {
                RootButton.IsChecked = model.IsSelected;
            }
        }

        #region 로우의 버튼 클릭시 타고 올라갈 이벤트 관리
        /// <summary>
        /// CLR wrapper over the bubbling routed event, so handlers can be attached in code or XAML,
        /// including on ancestor elements.
        /// </summary>
        public event RoutedEventHandler ToggleChanged
        {
            add { AddHandler(ToggleChangedEvent, value); }
            remove { RemoveHandler(ToggleChangedEvent, value); }
        }
        #endregion

        #region DeviceModel :: Dependency Property '_DeviceModel'
        // 이 바인딩에 영향을 받고자 한다면, 선언할 때 아래 줄과 같이 하면 된다.
        public static RoutedEvent ToggleChangedEvent = EventManager.RegisterRoutedEvent(nameof(ToggleChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceButton));

        public DeviceViewModel DeviceModel
        {
            get { return (DeviceViewModel)GetValue(DeviceModelProperty); }
            set
            {
                SetValue(DeviceModelProperty, value);
            }
        }

        public static readonly DependencyProperty DeviceModelProperty
           = DependencyProperty.Register(nameof(DeviceModel),
                                         typeof(DeviceViewModel),
                                         typeof(DeviceButton),
                                         new FrameworkPropertyMetadata(null, OnDeviceChanged));
        #endregion

        #region UsedPlace
        // 이 버튼이 사용되는 페이지가 어디인가? : RxDeviceControl에서 Read/Write로 바인딩 체크를 한다.
        public DeviceButtonPlace UsedPlace
        {
            get { return (DeviceButtonPlace)GetValue(UsedPlaceProperty); }
            set
            {
                SetValue(UsedPlaceProperty, value);
            }
        }

        /// <summary>
        /// With the default None, neither the RealTime rule nor the Management rule applies. Only
        /// ButtonEnabled and the group-owned selection check remain.
        /// </summary>
        public static readonly DependencyProperty UsedPlaceProperty
           = DependencyProperty.Register(nameof(UsedPlace),
                                         typeof(DeviceButtonPlace),
                                         typeof(DeviceButton),
                                         new FrameworkPropertyMetadata(DeviceButtonPlace.None));
        #endregion

        #region ButtonEnabled :: Dependency Property '_ButtonEnabled'

        public bool ButtonEnabled
        {
            get { return (bool)GetValue(ButtonEnabledProperty); }
            set
            {
                SetValue(ButtonEnabledProperty, value);
            }
        }

        /// <summary>
        /// Separate from UIElement.IsEnabled. When false, the preview handlers swallow mouse
        /// presses and non-Tab keys instead.
        /// </summary>
        public static readonly DependencyProperty ButtonEnabledProperty
           = DependencyProperty.Register(nameof(ButtonEnabled),
                                         typeof(bool),
                                         typeof(DeviceButton),
                                         new FrameworkPropertyMetadata(true));
        #endregion
    }
    #endregion
}

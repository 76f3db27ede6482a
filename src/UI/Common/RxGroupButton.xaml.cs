/*
 * Provides a toggle button bound to one GroupViewModel, and the multi-value converter that picks
 * its group image. The button writes its check state into GroupModel.IsSelected and copies
 * IsSelected changes raised by the model back onto RootButton. It raises the bubbling
 * ToggleChanged event after each toggle. OnGroupChanged detaches the previous model before
 * UpdateGroup attaches the new one. GroupImageConverter loads two frozen bitmaps into a static
 * dictionary on first construction and returns one of them based on an enabled flag and a selected
 * flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace lordaTra.UI.Common
{
    #region RxGroupButton

    public partial class RxGroupButton : UserControl
    {
        public RxGroupButton()
        {
            InitializeComponent();
            // Attaches only if GroupModel already holds a model after InitializeComponent; later
            // assignments are attached through OnGroupChanged.
            UpdateGroup();
        }

        /// <summary>
        /// Each call attaches one more handler. OnGroupChanged therefore detaches from the old
        /// model first, however GroupModel is set, and then attaches to the new one here.
        /// </summary>
        private void UpdateGroup()
        {
            if(GroupModel != null)
            {
                GroupModel.PropertyChanged += GroupModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Runs after the new GroupModel is stored, so UpdateGroup sees it. Detaching the old model
        /// first keeps reassignments from stacking handlers on it.
        /// </summary>
        private static void OnGroupChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is RxGroupButton button)
            {
                if (e.OldValue is GroupViewModel oldModel)
                {
                    oldModel.PropertyChanged -= button.GroupModel_PropertyChanged;
                }
                button.UpdateGroup();
            }
        }

        /// <summary>
        /// Only ButtonEnabled gates a group button; there are no group-status or UsedPlace rules as
        /// on DeviceButton.
        /// </summary>
        private void RootButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(!ButtonEnabled)
            {
                e.Handled = true;
                return;
            }
        }

        private void RootButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab always passes, so focus navigation keeps working while the button is blocked.
            if (e.Key != Key.Tab)
            {
                if (!ButtonEnabled)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the selection straight into the model rather than through a select-state method.
        /// RxGroupControl watches IsSelected on these same group models and selects or releases
        /// member devices when the model reports the change. ToggleChanged is raised only after the
        /// model write.
        /// </summary>
        private void RootButton_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton button)
            {
                GroupModel.IsSelected = button.IsChecked.Value;
                RaiseEvent(new RoutedEventArgs(ToggleChangedEvent));
            }
        }

        /// <summary>
        /// Mirrors IsSelected changes raised by the model, such as RemoveAllCheck clearing every
        /// group, onto the toggle; other properties are ignored.
        /// </summary>
        private void GroupModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is GroupViewModel model))
                return;

            if (string.Compare(e.PropertyName, nameof(model.IsSelected)) == 0)
            {
                RootButton.IsChecked = model.IsSelected;
            }
        }

        #region 로우의 버튼 클릭시 타고 올라갈 이벤트 관리
        /// <summary>
        /// Bubbling routed event, so a containing control can handle toggles from any group button
        /// with one handler.
        /// </summary>
        public event RoutedEventHandler ToggleChanged
        {
            add { AddHandler(ToggleChangedEvent, value); }
            remove { RemoveHandler(ToggleChangedEvent, value); }
        }
        #endregion

        #region GroupModel :: Dependency Property '_GroupModel'
        // 이 바인딩에 영향을 받고자 한다면, 선언할 때 아래 줄과 같이 하면 된다.
        public static RoutedEvent ToggleChangedEvent = EventManager.RegisterRoutedEvent(nameof(ToggleChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RxGroupButton));

        public GroupViewModel GroupModel
        {
            get { return (GroupViewModel)GetValue(GroupModelProperty); }
            set
            {
                SetValue(GroupModelProperty, value);
            }
        }

        public static readonly DependencyProperty GroupModelProperty
           = DependencyProperty.Register(nameof(GroupModel),
                                         typeof(GroupViewModel),
                                         typeof(RxGroupButton),
                                         new FrameworkPropertyMetadata(null, OnGroupChanged));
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
        /// Defaults to true. When false, the preview handlers swallow mouse presses and non-Tab
        /// keys while the control stays enabled in the WPF sense.
        /// </summary>
        public static readonly DependencyProperty ButtonEnabledProperty
           = DependencyProperty.Register(nameof(ButtonEnabled),
                                         typeof(bool),
                                         typeof(RxGroupButton),
                                         new FrameworkPropertyMetadata(true));
        #endregion
    }

    #endregion

    #region GroupImageConverter

    /// <summary>
    /// Expects a MultiBinding of two values and returns one of the shared cached BitmapImage
    /// objects, or null.
    /// </summary>
    public class GroupImageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Static, so the two bitmaps are loaded once and shared by every converter instance; the
        /// keys are the bare file names.
        /// </summary>
        static Dictionary<string, BitmapImage> _imageList;

        public GroupImageConverter()
        {
            // Only the first converter constructed fills the cache. Later instances find it
            // non-null and skip loading.
            if (_imageList == null)
            {
                List<string> pathList = new List<string>() {
                    "Group_Enable.png", "Group_Disable.png"
                };

                _imageList = new Dictionary<string, BitmapImage>();
                pathList.ForEach(path =>
                {
                    // Pack URI into the application's component resources under image/RxGroup; the
                    // dictionary key stays the short file name.
                    string imagePath = "pack://application:,,,/garlatix Media Transporter E Model;component/image/RxGroup/" + path;

                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // OnLoad reads the whole image during EndInit. Freeze makes the bitmap
                    // read-only, so one instance can back many bindings and be read from other
                    // threads.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = new Uri(imagePath);
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();

                    _imageList.Add(path, bitmapImage);
                });

            }
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string key = string.Empty;

            // values[0] is the enabled flag and values[1] is the selected flag. Only false and false
            // picks Group_Disable; true/false and false/true both pick Group_Enable. A wrong count
            // or a non-bool value, such as an unset binding, leaves the key empty and yields no
            // image.
            if (values.Count() == 2) // 일치 안시키면 꽝난다.
            {
                bool isEnabled, isSelected;

                object value = values[0];
                if (value is bool)
                {
                    isEnabled = (bool)value;

                    value = values[1];
                    if (value is bool)
                    {
                        isSelected = (bool)value;

                        if (isSelected == false && isEnabled == false)
                        {
                            key = "Group_Disable.png";
                        }
                        else
                        {
                            key = "Group_Enable.png";
                        }
                    }
                }
            }

            // Any key other than the two loaded file names returns null instead of throwing.
            if (_imageList.ContainsKey(key) == false)
            {
                return null;
            }
            else
            {
                return _imageList[key];
            }
        }

        /// <summary>
        /// Throws, so bindings using this converter must be one-way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    #endregion
}

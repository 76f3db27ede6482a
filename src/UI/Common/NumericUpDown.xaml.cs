/*
 * A spinner for whole numbers. It shows Value in a text box, zero-padded to Digits digits, and its
 * up and down buttons and arrow keys step Value between MinValue and MaxValue, optionally
 * wrapping, with Reverse swapping the directions. Typed text is filtered to digits, then parsed
 * and clamped into Value on every change, but the box is only rewritten to the formatted value on
 * Enter or when it loses focus. The _enteringText and _useValueText flags keep the text-to-Value
 * and Value-to-text paths from feeding each other. Holding a button repeats the step after one
 * second, faster with each further second, driven by a timer.
 */
namespace lordaTra.UI.Common
{
    using System;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DragEventArgs = System.Windows.DragEventArgs;
    using KeyEventArgs = System.Windows.Input.KeyEventArgs;
    using Timer = System.Windows.Forms.Timer;

    /// <summary>
    /// NumericUpDown.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        /// <summary>
        /// Which button is being held, read by each timer tick to pick the step direction; None
        /// after release, so later ticks step nothing.
        /// </summary>
        private enum DownButtonType
        {
            None,
            Up,
            Down
        }

        //--------------------------------------------------
        //  Const
        //--------------------------------------------------
        private const int INT_LIMIT = int.MaxValue;

        /// <summary>
        /// Ten matches the digit count of int.MaxValue, 2147483647; MaxLength is capped to this.
        /// </summary>
        private const int INT_LEN_LIMIT = 10;

        //--------------------------------------------------
        //  Members
        //--------------------------------------------------
        private const int TimerInterval_Default = 1;
        /// <summary>
        /// Repeat intervals in milliseconds for the held-button stages that begin at 1, 2 and 3
        /// seconds: 100 ms is about ten steps a second, 10 ms about a hundred. The 1 ms default
        /// only polls the elapsed time during the first second, when ticks do not step.
        /// </summary>
        private const int TimerInterval_Level1 = 100;
        private const int TimerInterval_Level2 = 50;
        private const int TimerInterval_Level3 = 10;

        /// <summary>
        /// A Windows Forms timer raises Tick through the message loop of the thread that created
        /// it, so the tick handler can set Value and touch the text box directly.
        /// </summary>
        private System.Windows.Forms.Timer _longPressTimer;
        /// <summary>
        /// Set on each button press; tick handling measures the hold time from it.
        /// </summary>
        private DateTime _pressStartTime;
        private DownButtonType _downButtonType;
        /// <summary>
        /// True while a typed change is being pushed into Value, so UpdateValue leaves the user's
        /// text as typed instead of reformatting it mid-edit.
        /// </summary>
        private bool _enteringText;
        /// <summary>
        /// True while UpdateValue writes formatted text, so the TextChanged it causes is ignored
        /// rather than parsed back into Value.
        /// </summary>
        private bool _useValueText;

        /// <summary>
        /// Text that to be input value text box
        /// </summary>
        private string ValueText
        {
            get
            {
                // The D format with a digit count pads with leading zeros: Value 7 and Digits 3
                // give "007", while Value 1234 with Digits 3 stays "1234".
                string format = "D" + this.Digits.ToString();
                return this.Value.ToString(format);
            }
        }

        //--------------------------------------------------
        //  Dependency Properties
        //--------------------------------------------------
        /// <summary>
        /// DependencyProperty for Value
        /// </summary>
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown),
                  new FrameworkPropertyMetadata(0, OnValueChanged));


        /// <summary>
        /// DependencyProperty for Digits
        /// </summary>
        public static readonly DependencyProperty DigitsProperty
            = DependencyProperty.Register("Digits", typeof(int), typeof(NumericUpDown),
                  new FrameworkPropertyMetadata(1, OnValueChanged));


        /// <summary>
        /// DependencyProperty for MaxValue
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty
            = DependencyProperty.Register("MaxValue", typeof(int), typeof(NumericUpDown),
                  new FrameworkPropertyMetadata(INT_LIMIT, OnMaxValueChanged));


        /// <summary>
        /// DependencyProperty for MinValue
        /// </summary>
        public static readonly DependencyProperty MinValueProperty
            = DependencyProperty.Register("MinValue", typeof(int), typeof(NumericUpDown),
                  new FrameworkPropertyMetadata(0));


        /// <summary>
        /// DependencyProperty for MaxLength
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty
            = DependencyProperty.Register("MaxLength", typeof(int), typeof(NumericUpDown),
                  new FrameworkPropertyMetadata(INT_LEN_LIMIT, OnMaxLengthValueChanged));


        /// <summary>
        /// DependencyProperty for ValueLoop
        /// </summary>
        public static readonly DependencyProperty ValueLoopProperty
            = DependencyProperty.Register("ValueLoop", typeof(bool), typeof(NumericUpDown),
                  new FrameworkPropertyMetadata(false));


        /// <summary>
        /// DependencyProperty for Reverse
        /// </summary>
        public static readonly DependencyProperty ReverseProperty
            = DependencyProperty.Register("Reverse", typeof(bool), typeof(NumericUpDown),
                  new FrameworkPropertyMetadata(false));


        /// <summary>
        /// DependencyProperty for HorizontalTextAlignment
        /// </summary>
        public static readonly DependencyProperty HorizontalTextAlignmentProperty
            = DependencyProperty.Register("HorizontalTextAlignment",
                  typeof(HorizontalAlignment), typeof(NumericUpDown),
                  new PropertyMetadata(HorizontalAlignment.Left, OnTextAlignmentChanged));


        /// <summary>
        /// DependencyProperty for VerticalTextAlignment
        /// </summary>
        public static readonly DependencyProperty VerticalTextAlignmentProperty
            = DependencyProperty.Register("VerticalTextAlignment",
                  typeof(VerticalAlignment), typeof(NumericUpDown),
                  new PropertyMetadata(VerticalAlignment.Top, OnTextAlignmentChanged));

        //--------------------------------------------------
        //  Public Properties
        //--------------------------------------------------
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set
            {
                // An equal value is not stored again; otherwise OnValueChanged reformats the text
                // and raises ValueChanged.
                if (Value != value)
                {
                    SetValue(ValueProperty, value);
                }
            }
        }

        public int Digits
        {
            // Shares OnValueChanged with Value, so changing Digits rewrites the text with the new
            // padding and also raises ValueChanged.
            get => (int)GetValue(DigitsProperty);
            set
            {
                SetValue(DigitsProperty, value);
            }
        }

        /// <summary>
        /// If you set a number bigger than INT_LIMIT for this, the number is replaced by INT_LIMIT
        /// </summary>
        public int MaxValue
        {
            // Changing this does not re-clamp the current Value; only parsed text is clamped, and
            // steps stop at the bound.
            get => (int)GetValue(MaxValueProperty);
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        public int MinValue
        {
            // Default 0 and no change callback, so raising or lowering it leaves the current Value
            // as it is.
            get => (int)GetValue(MinValueProperty);
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// If you set a number bigger than INT_LEN_LIMIT for this, the number is replaced by INT_LEN_LIMIT
        /// </summary>
        public int MaxLength
        {
            // Default 10; OnMaxLengthValueChanged caps it at 10 and copies it to the text box,
            // limiting how many characters can be typed.
            get => (int)GetValue(MaxLengthProperty);
            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        public bool ValueLoop
        {
            // When true, stepping past MaxValue lands on MinValue and stepping below MinValue
            // lands on MaxValue.
            get => (bool)GetValue(ValueLoopProperty);
            set
            {
                SetValue(ValueLoopProperty, value);
            }
        }

        public bool Reverse
        {
            // When true, the up button and Up key decrease Value and the down ones increase it.
            get => (bool)GetValue(ReverseProperty);
            set
            {
                SetValue(ReverseProperty, value);
            }
        }

        public HorizontalAlignment HorizontalTextAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalTextAlignmentProperty);
            set
            {
                SetValue(HorizontalTextAlignmentProperty, value);
            }
        }

        public VerticalAlignment VerticalTextAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalTextAlignmentProperty);
            set
            {
                SetValue(VerticalTextAlignmentProperty, value);
            }
        }

        //--------------------------------------------------
        //  New Events to raise(just for publish, not assigned to this)
        //--------------------------------------------------
        public event RoutedEventHandler ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        /// <summary>
        /// Tunnel routing delivers this from the root of the tree down to this control, so handlers
        /// on ancestors run first. It is raised after every change of Value or Digits, including
        /// changes typed into the box.
        /// </summary>
        public static RoutedEvent ValueChangedEvent
            = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Tunnel,
                  typeof(RoutedEventHandler), typeof(NumericUpDown));


        public event RoutedEventHandler PreviewUpDownButtonMouseDown
        {
            add => AddHandler(PreviewUpDownButtonMouseDownEvent, value);
            remove => RemoveHandler(PreviewUpDownButtonMouseDownEvent, value);
        }

        /// <summary>
        /// Raised at the start of each up or down button press, before the value steps.
        /// </summary>
        public static RoutedEvent PreviewUpDownButtonMouseDownEvent
            = EventManager.RegisterRoutedEvent("PreviewUpDownButtonMouseDown", RoutingStrategy.Tunnel,
                  typeof(RoutedEventHandler), typeof(NumericUpDown));


        //BUG No.1105 Request to highlight text.
        public event RoutedEventHandler ValueTextGotFocus
        {
            add => AddHandler(ValueTextGotFocusEvent, value);
            remove => RemoveHandler(ValueTextGotFocusEvent, value);
        }

        /// <summary>
        /// Raised each time the text box gets focus, just before its text is selected.
        /// </summary>
        public static RoutedEvent ValueTextGotFocusEvent
            = EventManager.RegisterRoutedEvent("ValueTextGotFocus", RoutingStrategy.Tunnel,
                  typeof(RoutedEventHandler), typeof(NumericUpDown));

        //--------------------------------------------------
        //  Constructor
        //--------------------------------------------------
        public NumericUpDown()
        {
            InitializeComponent();

            // Default property values never run OnValueChanged, so the first text is written here;
            // with Value 0 and Digits 1 it is "0".
            this.ValueTextBox.Text = this.ValueText;

            _longPressTimer = new System.Windows.Forms.Timer();
            // Starts at the default interval; LongPressTimerTickJob raises it stage by stage and
            // AfterMouseButtonUp puts it back.
            _longPressTimer.Interval = TimerInterval_Default;
            _longPressTimer.Tick += this._longPressTimer_Tick;

            _downButtonType = DownButtonType.None;

            this._enteringText = false;
        }

        //--------------------------------------------------
        //  Event Handlers for dependency properties
        //--------------------------------------------------
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericUpDown numericupdown)
            {
                //this is needed to reformat value text with digits
                numericupdown.UpdateValue();

                // Raised after the text update, so handlers see the box already reformatted unless
                // the change came from typing.
                numericupdown.RaiseValueChanged();
            }
        }


        private static void OnMaxValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericUpDown numericupdown)
            {
                if (numericupdown.MaxValue > INT_LIMIT)
                {
                    numericupdown.MaxValue = INT_LIMIT;
                }
            }
        }


        private static void OnMaxLengthValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericUpDown numericupdown)
            {
                if (numericupdown.MaxLength > INT_LEN_LIMIT)
                {
                    // Assigning the capped value re-enters this callback, which then copies 10 to
                    // the text box.
                    numericupdown.MaxLength = INT_LEN_LIMIT;
                }
                numericupdown.ValueTextBox.MaxLength = numericupdown.MaxLength;
            }
        }


        private static void OnTextAlignmentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericUpDown numericupdown)
            {
                // Copies both alignments to the text box, however they were set.
                numericupdown.ValueTextBox.HorizontalContentAlignment = numericupdown.HorizontalTextAlignment;
                numericupdown.ValueTextBox.VerticalContentAlignment = numericupdown.VerticalTextAlignment;
            }
        }


        //--------------------------------------------------
        //  Private Methods
        //--------------------------------------------------

        /// <summary>
        /// Update ValueTextBox.Text to display formatted value with Digit property.
        /// </summary>
        private void UpdateValue()
        {
            // While typing pushes its parsed value in, the text is left alone, so the caret and
            // the user's unpadded digits are not replaced.
            if (!this._enteringText)
            {
                // Set around the write so the TextChanged it triggers does not parse the formatted
                // text back into Value.
                this._useValueText = true;
                this.ValueTextBox.Text = this.ValueText;
                this._useValueText = false;
            }
        }

        private void ValueUp()
        {
            // Stops at MaxValue unless ValueLoop is set. With MinValue 0, MaxValue 9 and Value 9,
            // a step up gives 0 when looping and stays 9 otherwise.
            if (Value < MaxValue)
            {
                Value++;
            }
            else
            {
                if (ValueLoop)
                {
                    Value = MinValue;
                }
            }
        }

        private void ValueDown()
        {
            // Mirror of ValueUp: at MinValue it wraps to MaxValue only when ValueLoop is set.
            if (Value > MinValue)
            {
                Value--;
            }
            else
            {
                if (ValueLoop)
                {
                    Value = MaxValue;
                }
            }
        }

        /// <summary>
        /// Entry points for the buttons, arrow keys and timer ticks; Reverse decides which way each
        /// one moves.
        /// </summary>
        private void ValueUpRequest()
        {
            if (Reverse)
            {
                ValueDown();
            }
            else
            {
                ValueUp();
            }
        }

        private void ValueDownRequest()
        {
            if (Reverse)
            {
                ValueUp();
            }
            else
            {
                ValueDown();
            }
        }

        private int GetValidValue()
        {
            string val = this.ValueTextBox.Text;

            // TryParse writes 0 on failure, replacing the -1, so empty text becomes 0 and is then
            // clamped. Parsing as long lets text above the int range, such as "9999999999", clamp
            // to MaxValue.
            long parsed = -1;
            long.TryParse(val, out parsed);
            // Example with MinValue 1 and MaxValue 50: "75" gives 50, "0" and empty text give 1,
            // and "12" stays 12.
            parsed = (parsed < MinValue) ? MinValue : parsed;
            parsed = (parsed > MaxValue) ? MaxValue : parsed;

            // The cast cannot overflow, because the value now lies between two int bounds.
            return (int)parsed;
        }

        private void ValueTextChanged()
        {
            // Formatted text written by UpdateValue stops here; only user edits go on.
            if (this._useValueText)
            {
                return;
            }

            int validvalue = GetValidValue();

            // Every keystroke updates Value at once, clamped, while _enteringText keeps the text
            // as typed. The box can therefore show "75" while Value is 50, until AdjustValue runs.
            this._enteringText = true;
            Value = validvalue;
            this._enteringText = false;
        }

        private void AdjustValue()
        {
            // Commits typed text on Enter and on lost focus.
            Value = GetValidValue();

            // Needed when the clamped value equals the current Value. Typing "75" already stored
            // 50, so setting 50 again changes nothing and no callback reformats; this rewrite then
            // replaces "75" with "50". The TextChanged it raises parses "50" back to the same
            // Value.
            if (string.Compare(this.ValueTextBox.Text, this.ValueText) != 0)
            {
                this.ValueTextBox.Text = this.ValueText;
            }
        }

        private void AfterMouseButtonUp()
        {
            // Clearing the direction makes any later tick step nothing.
            _downButtonType = DownButtonType.None;

            _longPressTimer.Stop();
            // The interval must return to the default, because each speed-up stage only fires from
            // the previous interval; the next hold then starts again from the slow stages.
            _longPressTimer.Interval = TimerInterval_Default;
        }

        private void UpButtonMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Listeners hear about the press before the value moves.
            this.RaisePreviewUpDownButtonMouseDown();

            // One step happens immediately; repeats come from the timer once the button has been
            // held for a second.
            ValueUpRequest();

            _downButtonType = DownButtonType.Up;
            _pressStartTime = DateTime.Now;
            _longPressTimer.Start();
        }

        private void DownButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.RaisePreviewUpDownButtonMouseDown();

            ValueDownRequest();

            _downButtonType = DownButtonType.Down;
            _pressStartTime = DateTime.Now;
            _longPressTimer.Start();
        }

        private void LongPressTimerTickJob()
        {
            // Hold time since the press, floored to whole milliseconds and compared with the
            // one-second stage borders.
            TimeSpan span = (DateTime.Now - _pressStartTime);
            double millis = Math.Floor(span.TotalMilliseconds);

            // During the first second, ticks only poll and nothing steps.
            if (millis < 1000)
            {
                return;
            }

            // Each stage changes the interval only if it still holds the previous stage's value,
            // so the interval moves from 1 to 100 to 50 to 10 ms in order and is not rewritten on
            // every tick. Example: at 1500 ms it becomes 100, at 2200 ms 50, and at 3100 ms 10.
            if (millis < 2000)
            {
                if (_longPressTimer.Interval == TimerInterval_Default)
                {
                    _longPressTimer.Interval = TimerInterval_Level1;
                }
            }
            else if (millis < 3000)
            {
                if (_longPressTimer.Interval == TimerInterval_Level1)
                {
                    _longPressTimer.Interval = TimerInterval_Level2;
                }
            }
            else
            {
                if (_longPressTimer.Interval == TimerInterval_Level2)
                {
                    _longPressTimer.Interval = TimerInterval_Level3;
                }
            }

            // After the stage check, each tick steps once in the held direction.
            if (_downButtonType == DownButtonType.Up)
            {
                ValueUpRequest();
            }
            else if (_downButtonType == DownButtonType.Down)
            {
                ValueDownRequest();
            }
        }

        //--------------------------------------------------
        //  Raise routed events
        //--------------------------------------------------
        private void RaiseValueChanged()
        {
            RoutedEventArgs eventargs = new RoutedEventArgs();
            eventargs.RoutedEvent = ValueChangedEvent;
            this.RaiseEvent(eventargs);
        }

        private void RaisePreviewUpDownButtonMouseDown()
        {
            RoutedEventArgs eventargs = new RoutedEventArgs();
            eventargs.RoutedEvent = PreviewUpDownButtonMouseDownEvent;
            this.RaiseEvent(eventargs);
        }

        private void RaiseValueTextGotFocus()
        {
            RoutedEventArgs eventargs = new RoutedEventArgs();
            eventargs.RoutedEvent = ValueTextGotFocusEvent;
            this.RaiseEvent(eventargs);
        }

        //--------------------------------------------------
        //  Event Handlers
        //--------------------------------------------------
        private void UpDownButtonMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AfterMouseButtonUp();
        }

        private void _longPressTimer_Tick(object sender, EventArgs e)
        {
            LongPressTimerTickJob();
        }

        private void ValueTextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Input is blocked unless the composed text contains at least one digit, so a lone
            // minus sign or letter is rejected.
            Regex re = new Regex("[0-9]");
            e.Handled = !re.IsMatch(e.Text);
        }

        private void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // ignore space key
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
                return;
            }

            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter commits the typed text and is marked handled so it is not passed on up the
                // tree.
                AdjustValue();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                // Arrow keys step like the buttons but are not marked handled, so later handlers
                // still receive them.
                ValueUpRequest();
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                ValueDownRequest();
            }
        }

        private void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValueTextChanged();
        }

        private void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste is cancelled because pasted text does not pass through the digit filter in
            // PreviewTextInput.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // The selection is queued on the dispatcher rather than made here, so it runs after
            // the current focus handling has finished.
            RaiseValueTextGotFocus();

            //BUG No.1105 Request to highlight text.
            this.Dispatcher.InvokeAsync(() =>
            {
                Task.Delay(0);
                ((TextBox)sender).SelectAll();
            });
        }

        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box commits the text as Enter does, so Value and the display agree once
            // focus moves away.
            AdjustValue();
        }

        private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus lands on the control itself, for example by Tab, it is passed to the text
            // box and the original move is marked handled.
            if (e.NewFocus == this)
            {
                ValueTextBox.Focus();
                e.Handled = true;
            }
        }
    }
}

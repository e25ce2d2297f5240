/*
 * Combines a DatePicker and a TimePickerUpDown, both declared in the XAML half of this class, into
 * one date-and-time value exposed as SelectedDateTime. Setting SelectedDateTime splits it into the
 * date picker's date and a time of day that the time editor holds as a DateTime on the first
 * calendar day. The other direction goes through UpdateValue, which rebuilds SelectedDateTime from
 * the children while the inUpdate flag keeps the property callback from writing back into them.
 * RefreshValue first pushes any text that is only typed into both children, then recombines them.
 */
using MelleRa.Windows.Controls.Gantt.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    /// <summary>
    /// Interaction logic for DateTimePicker.xaml
    /// </summary>
    public partial class DateTimePicker : StackPanel, IRefreshable
    {
        /// <summary>
        /// Value candidate binding target property. 
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty =
                DependencyProperty.Register(
                "SelectedDateTime",
                typeof(DateTime),
                typeof(DateTimePicker),
                new PropertyMetadata(DateTime.UtcNow, SelectedDateTimeChangedCallback));

        /// <summary>
        /// A change here, or to SelectedTime, makes UpdateValue re-read both children instead of
        /// using the new value directly.
        /// </summary>
        internal static readonly DependencyProperty SelectedDateProperty =
                DependencyProperty.Register(
                "SelectedDate",
                typeof(DateTime),
                typeof(DateTimePicker),
                new PropertyMetadata(DateTime.UtcNow.Date, ChangeDirtyFlagCallback));

        /// <summary>
        /// The default is the local time of day placed on the first calendar day with Kind Utc;
        /// like the other defaults here, it is computed once for the type, not per instance.
        /// </summary>
        internal static readonly DependencyProperty SelectedTimeProperty =
                DependencyProperty.Register(
                "SelectedTime",
                typeof(DateTime),
                typeof(DateTimePicker),
                new PropertyMetadata(new DateTime(DateTime.Now.Ticks - DateTime.Today.Ticks, DateTimeKind.Utc),
                ChangeDirtyFlagCallback));
        /// <summary>
        /// Gets or sets candidate value of the control. 
        /// </summary>
        public DateTime SelectedDateTime
        {
            get
            {
                return (DateTime)GetValue(SelectedDateTimeProperty);
            }
            set
            {
                SetValue(SelectedDateTimeProperty, value);
            }
        }
        /// <summary>
        /// Gets TimePickerControl.
        /// </summary>
        /// <value>The TimePickerControl.</value>
        public TimePickerUpDown TimePickerControl
        {
            get
            {
                return timeEditor;
            }
        }

        /// <summary>
        /// Gets DatePickerControl.
        /// </summary>
        /// <value>The DatePickerControl.</value>
        public DatePicker DatePickerControl
        {
            get
            {
                return dtPicker;
            }
        }
        /// <summary>
        /// True only while UpdateValue writes SelectedDateTime, so that the callback's
        /// UpdateChildren call does nothing and the children are not rewritten from the value they
        /// just produced.
        /// </summary>
        private bool inUpdate = false;
        /// <summary>
        /// Creates a new runtime instance of <see cref="DateTimePicker"/>. 
        /// </summary>
        public DateTimePicker()
        {
            InitializeComponent();
            // The property callback does not run for a default value, so the children are filled
            // from the default SelectedDateTime by hand.
            UpdateChildren(SelectedDateTime);
            Loaded += new RoutedEventHandler(DateTimePicker_Loaded);
        }

        private void DateTimePicker_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Called when the selected date or time changes. 
        /// </summary>
        internal static void ChangeDirtyFlagCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DateTimePicker).UpdateValue();
        }
        /// <summary>
        /// Called when the selected date and time changes. 
        /// </summary>
        internal static void SelectedDateTimeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DateTimePicker).UpdateChildren((DateTime)e.NewValue);
        }
        internal void UpdateChildren(DateTime newDate)
        {
            if (!inUpdate)
            {
                // Example: 15:42:30 on some day sets the date picker to that day's midnight and
                // the time editor to 15:42:30 on the first calendar day.
                DatePickerControl.SelectedDate = newDate.Date;
                TimePickerControl.Value = new DateTime(newDate.Ticks - newDate.Date.Ticks, DateTimeKind.Utc);
            }
        }
        internal void BeginUpdate()
        {
            inUpdate = true;
        }

        internal void EndUpdate()
        {
            inUpdate = false;
        }

        public void RefreshValue()
        {
            // Copying the inner TextBox text into Text makes the DatePicker parse what was typed
            // but not yet committed; the time editor then pushes its own text into Value.
            var _textBox = DatePickerControl.GetChild<TextBox>(true);
            DatePickerControl.Text = _textBox.Text;
            TimePickerControl.RefreshValue();
            UpdateValue();
        }
        /// <summary>
        /// Updates the <see cref="SelectedDateTimeProperty"/> value from children controls. 
        /// </summary>
        public void UpdateValue()
        {
            // The finally clears the flag even if the set throws; otherwise later SelectedDateTime
            // changes would never reach the children again.
            BeginUpdate();
            try
            {
                SetValue(SelectedDateTimeProperty, GetCurrentValueFromChildren());
            }
            finally
            {
                EndUpdate();
            }
        }

        internal DateTime GetCurrentValueFromChildren()
        {
            var date = DateTime.Now.Date;
            date = date.Date;
            DateTime dtPickerDate = new DateTime(date.Ticks, DateTimeKind.Utc);
            if (dtPicker.SelectedDate != null)
                dtPickerDate = (DateTime)dtPicker.SelectedDate;

            DateTime timePickerDate = TimePickerControl.Value;
            date = TimePickerControl.Value;
            // Subtracting the value's own date leaves the time of day, whatever day the time
            // editor has stepped to.
            TimeSpan timeTicks = timePickerDate - date.Date;

            // Only hours and minutes are kept: a time of 14:37:52 adds 14 hours 37 minutes to the
            // picked date, or to today's local date when none is picked.
            timeTicks = new TimeSpan(timeTicks.Hours,timeTicks.Minutes,0);
            return dtPickerDate + timeTicks;
        }
    }

    /// <summary>
    /// One-way converter: a null date becomes the current local clock ticks tagged as Utc, and
    /// ConvertBack throws NotSupportedException.
    /// </summary>
    class NullDateToDateConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = (DateTime?)value;
            if (val.HasValue)
                return val.Value;
            else
                return new DateTime(DateTime.Now.Ticks, DateTimeKind.Utc);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

}

/*
 * Adds a typed Value to the up-down base and shows it in the template's text box through a two-way
 * binding whose converter calls the subclass's FormatValue and ParseValue. Each change is reported
 * as a bubbling ValueChanged routed event. Durations and times of day step by thirty minutes,
 * numbers by a settable Increment between MinValue and MaxValue, and percentages by one, by
 * default between 0 and 100. At a boundary, IsCyclic decides whether the value wraps to the other
 * end. Unparsable text keeps the current Value in DurationPicker, PercentUpDown and
 * TimePickerUpDown.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    /// <summary>
    /// The generic version of <see cref="UpDownBase"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class UpDownBase<T> : UpDownBase
    {
        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(default(T), OnValueChanged));

        /// <summary>
        /// Gets or sets the Value of this UpDown instance.
        /// </summary>
        public T Value
        {
            // ValueProperty is a static field of a generic type, so each closed type registers its
            // own Value property; NumericUpDown and PercentUpDown share the one for
            // UpDownBase<double>.
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Identifies the ValueChanged routed event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<T>), typeof(UpDownBase<T>));

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Runs for every change of Value, whether from the text binding or from stepping, and
            // wraps the old and new values as typed event arguments.
            UpDownBase<T> updown = (UpDownBase<T>)obj;
            RoutedPropertyChangedEventArgs<T> e = new RoutedPropertyChangedEventArgs<T>((T)args.OldValue, (T)args.NewValue, ValueChangedEvent);
            updown.OnValueChanged(e);
        }

        /// <summary>
        /// Occurs when the value changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<T> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Called when value changes.
        /// </summary>
        /// <param name="args">The <see cref="RoutedPropertyChangedEventArgs&lt;T&gt;"/> instance containing the event data.</param>
        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<T> args)
        {
            RaiseEvent(args);
        }

        public abstract T ParseValue(string text);
        public abstract string FormatValue(T value);
        /// <summary>
        /// Builds the visual tree for the UpDownBase control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The binding needs the TextBox found by the base OnApplyTemplate, so the base call
            // must come first; the converter keeps this control so that conversion uses its
            // FormatValue and ParseValue.
            Binding bind = new Binding("Value");
            bind.Source = this;
            bind.Mode = BindingMode.TwoWay;
            bind.Converter = new ValueToTextConverter<T>(this);
            TextBox.SetBinding(TextBox.TextProperty, bind);
        }
    }

    public enum RoundToOptions
    {
        None,
        Seconds,
        SixtySeconds
    };

    /// <summary>
    /// An up-down box for durations.
    /// </summary>
    public class DurationPicker : UpDownBase<TimeSpan>
    {

        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(string), typeof(DurationPicker), new PropertyMetadata(String.Empty));

        public DurationPicker()
        {
            this.Loaded += new RoutedEventHandler(DurationPicker_Loaded);
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (TextBox != null)
            {
                TextBox.TextChanged += new TextChangedEventHandler(_textBox_TextChanged);
            }
        }


        void _textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateTooltip();
        }

        void DurationPicker_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateTooltip();
        }

        private void UpdateTooltip()
        {
            TimeSpan ts;
            // Checking the raw text lets the tooltip report a format problem while typing. The
            // qualified RoundToOptions is the one in the Gantt namespace, not the enum declared in
            // this file.
            if (TextBox != null && TimeSpan.TryParse(TextBox.Text, out ts))
                ToolTipText = ToStringType.FromTimeSpan(ts, MelleRa.Windows.Controls.Gantt.RoundToOptions.None);
            else
                ToolTipText = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("PleaseProvideCorrectFormatString");
        }

        protected override void OnIncrement()
        {
            try
            {
                // TimeSpan.Add throws OverflowException past TimeSpan.MaxValue; the handlers then
                // go to TimeSpan.MinValue when IsCyclic, otherwise to TimeSpan.MaxValue.
                Value = Value.Add(TimeSpan.FromMinutes(30));
            }
            catch (ArgumentOutOfRangeException)
            {
                Value = IsCyclic ? TimeSpan.MinValue : TimeSpan.MaxValue;
            }
            catch (OverflowException)
            {
                Value = IsCyclic ? TimeSpan.MinValue : TimeSpan.MaxValue;
            }
        }

        protected override void OnDecrement()
        {
            try
            {
                TimeSpan ts = Value.Add(TimeSpan.FromMinutes(-30));
                // Stepping never goes below zero: 00:20 minus 30 minutes gives -00:10, which
                // becomes 00:00.
                if (ts < TimeSpan.Zero)
                    ts = TimeSpan.Zero;
                Value = ts;
            }
            catch (ArgumentOutOfRangeException)
            {
                Value = IsCyclic ? TimeSpan.MaxValue : TimeSpan.MinValue;
            }
            catch (OverflowException)
            {
                Value = IsCyclic ? TimeSpan.MaxValue : TimeSpan.MinValue;
            }
        }

        public override TimeSpan ParseValue(string text)
        {
            TimeSpan result;
            // Unparsable text returns the current Value, so the binding writes back an unchanged
            // value.
            if (TimeSpan.TryParse(text, out result))
                return result;
            else
                return Value;
        }

        public override string FormatValue(TimeSpan value)
        {
            // TimeSpan's constant format: 1 day 2 hours 30 minutes gives 1.02:30:00.
            return value.ToString();
        }
    }

    /// <summary>
    /// An up-down box for numbers.
    /// </summary>
    public class NumericUpDown : UpDownBase<double>
    {
        public NumericUpDown()
            : base()
        {
            // Increment 1 and the widest double range are the defaults; MaxValue, MinValue and
            // Increment are plain properties, so changing them does not re-check the current
            // Value.
            Value = (double)0;
            MaxValue = Double.MaxValue;
            MinValue = Double.MinValue;
            Increment = 1;
        }

        /// <summary>
        /// Gets or sets the maximum. The default value is Double.MaxValue.
        /// </summary>
        /// <value>The maximum.</value>
        public double MaxValue { get; set; }
        /// <summary>
        /// Gets or sets the minimum. The default value is Double.MinValue.
        /// </summary>
        /// <value>The minimum.</value>
        public double MinValue { get; set; }

        public double Increment { get; set; }

        public bool IsDecimal { get; set; }


        protected override void OnIncrement()
        {
            try
            {
                double t = Value + Increment;
                // The bound is exclusive: with MaxValue 10, Increment 1 and Value 9, the sum 10 is
                // not below MaxValue, so the value wraps to MinValue when IsCyclic and otherwise
                // stays 9.
                if (t < MaxValue)
                    Value = t;
                else
                {
                    if (IsCyclic)
                        Value = MinValue;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        protected override void OnDecrement()
        {
            try
            {
                double t = Value - Increment;
                // Likewise, reaching MinValue exactly wraps to MaxValue when IsCyclic.
                if (t > MinValue)
                    Value = t;
                else
                {
                    if (IsCyclic)
                        Value = MaxValue;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        public override double ParseValue(string text)
        {
            // Double.Parse with the current culture throws FormatException for text that is not a
            // number; parsed values are clamped, so 250 with MaxValue 100 becomes 100.
            double result = Double.Parse(text,System.Globalization.CultureInfo.CurrentCulture);
            if (result > MaxValue)
                return MaxValue;
            else if (result < MinValue)
                return MinValue;
            else
                return result;
        }

        public override string FormatValue(double value)
        {
            // "F" gives two decimals in the current culture, so 2.5 shows as 2.50; the other
            // branch rounds the control's current Value up, so 2.1 shows as 3 and -2.7 as -2.
            if (IsDecimal)
                return value.ToString("F");
            else
                return ((int)Math.Ceiling(Value)).ToString();
        }

    }

    /// <summary>
    /// An up-down box for percentages.
    /// </summary>
    public class PercentUpDown : UpDownBase<double>
    {
        public PercentUpDown()
            : base()
        {
            MaxValue = 100d;
            MinValue = 0d;
        }

        /// <summary>
        /// Gets or sets the maximum. The default value is 100.
        /// </summary>
        /// <value>The maximum.</value>
        public double MaxValue { get; set; }
        /// <summary>
        /// Gets or sets the minimum. The default value is 0.
        /// </summary>
        /// <value>The minimum.</value>
        public double MinValue { get; set; }

        protected override void OnIncrement()
        {
            try
            {
                // The check uses the value before stepping: 100 with the default range wraps to 0
                // when IsCyclic and otherwise stays.
                if (Value < MaxValue)
                    Value += 1;
                else
                {
                    if (IsCyclic)
                        Value = MinValue;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        protected override void OnDecrement()
        {
            try
            {
                // At MinValue, which defaults to 0, a decrement wraps to MaxValue when IsCyclic.
                if (Value > MinValue)
                    Value -= 1;
                else
                {
                    if (IsCyclic)
                        Value = MaxValue;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }
        public override double ParseValue(string text)
        {
            double result = 0d;
            // Double.TryParse uses the current culture; numbers outside the range are clamped, and
            // unparsable text keeps the current Value.
            if (Double.TryParse(text, out result))
            {
                if (result > MaxValue)
                    return MaxValue;
                else if (result < MinValue)
                    return MinValue;
                else
                    return result;
            }
            else
                return Value;
        }

        public override string FormatValue(double value)
        {
            // Rounded up to a whole number, so 42.1 shows as 43.
            return ((int)Math.Ceiling(value)).ToString();
        }
    }

    /// <summary>
    /// An up-down box for times of day.
    /// </summary>
    public class TimePickerUpDown : UpDownBase<DateTime>
    {

        protected override void OnIncrement()
        {
            try
            {
                // Stepping past midnight moves the date to the next day, which DateTimePicker
                // drops because it keeps only the time of day.
                Value = Value.AddHours(0.5);
            }
            catch (ArgumentOutOfRangeException)
            {
                Value = IsCyclic ? DateTime.MinValue : DateTime.MaxValue;
            }
        }

        protected override void OnDecrement()
        {
            try
            {
                // AddHours throws ArgumentOutOfRangeException outside DateTime's range: from 00:15
                // on the first calendar day, where DateTimePicker puts its times, this step throws
                // and, when IsCyclic, lands on DateTime.MaxValue, which DateTimePicker reads as
                // 23:59.
                Value = Value.AddHours(-0.5);
            }
            catch (ArgumentOutOfRangeException)
            {
                Value = IsCyclic ? DateTime.MaxValue : DateTime.MinValue;
            }
        }

        public override DateTime ParseValue(string text)
        {
            DateTime result = new DateTime(0, DateTimeKind.Utc);
            // A time-only text such as 14:30 parses onto today's date; only its time of day
            // matters to DateTimePicker.
            if (DateTime.TryParse(text, out result))
                return result;
            else
                return Value;
        }

        public override string FormatValue(DateTime value)
        {
            var formatted = value;
            // The current culture's short time pattern, so seconds and the date are not shown.
            return formatted.ToShortTimeString();
        }        
    }

    /// <summary>
    /// Converts between a box's Value and its text, passing both directions to the box it was
    /// created for.
    /// </summary>
    public class ValueToTextConverter<T> : IValueConverter
    {
        UpDownBase<T> upDown;

        public ValueToTextConverter(UpDownBase<T> upDown)
        {
            this.upDown = upDown;
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            return upDown.FormatValue((T)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Empty or null text is read as "0", so clearing a duration box gives a zero duration
            // and a number or percent box gives 0 clamped into its range.
            if (String.IsNullOrEmpty((string)value))
                return upDown.ParseValue("0");
            else
                //Value must not be null
                return upDown.ParseValue((string)value);
        }
    }

}

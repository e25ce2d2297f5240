/*
 * Provides binding helpers: copying a Binding or MultiBinding with or without its source, wiring a
 * path binding onto an element, and reading or writing a public instance property by name through
 * reflection with an optional value converter.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Windows;
using System.Reflection;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class BindingUtils
    {

        /// <summary>
        /// Returns a fresh binding that can be changed and applied without touching the source
        /// binding; any BindingBase other than Binding or MultiBinding gives null.
        /// </summary>
        public static BindingBase CreateBindingCopy(BindingBase source, bool copySource)
        {
            Binding b1, b2;
            if (source is Binding)
            {
                b1 = new Binding();
                 b2 = source as Binding;

                 // With copySource false, the copy has no Source and resolves its Path against the
                 // target's DataContext; for example, Path "Start" then reads Start from whatever
                 // object that DataContext holds.
                 if (copySource) b1.Source = b2.Source;
                 // Only Path, Converter, ConverterParameter, FallbackValue and Mode carry over;
                 // every other Binding setting keeps its default value.
                 b1.Path = b2.Path;
                 b1.Converter = b2.Converter;
                 b1.ConverterParameter = b2.ConverterParameter;
                 b1.FallbackValue = b2.FallbackValue;
                 b1.Mode = b2.Mode;
                 return b1;
            }
            else if (source is MultiBinding)
            {
                MultiBinding mb2 = new MultiBinding();
                MultiBinding mb1 = source as MultiBinding;
                mb2.Converter = mb1.Converter;
                mb2.ConverterCulture = mb1.ConverterCulture;
                mb2.ConverterParameter = mb1.ConverterParameter;
                mb2.BindingGroupName = mb1.BindingGroupName ;
                mb2.FallbackValue = mb1.FallbackValue;
                mb2.Mode = mb1.Mode;
                mb2.NotifyOnSourceUpdated = mb1.NotifyOnSourceUpdated;
                mb2.NotifyOnTargetUpdated = mb1.NotifyOnTargetUpdated;
                mb2.NotifyOnValidationError = mb1.NotifyOnValidationError;
                mb2.StringFormat = mb1.StringFormat;
                mb2.TargetNullValue = mb1.TargetNullValue;
                mb2.UpdateSourceExceptionFilter = mb1.UpdateSourceExceptionFilter;
                mb2.UpdateSourceTrigger = mb1.UpdateSourceTrigger;
                mb2.ValidatesOnDataErrors = mb1.ValidatesOnDataErrors;
                mb2.ValidatesOnExceptions = mb1.ValidatesOnExceptions;

                foreach (BindingBase bb in mb1.Bindings)
                {
                    // Each child must be a Binding; any other BindingBase makes this cast throw
                    // InvalidCastException.
                    b2 = (Binding)bb; 
                    b1 = new Binding();

                    // Children get no Mode, so each keeps Binding's default and follows the mode
                    // of the enclosing MultiBinding.
                    if (copySource) b1.Source = b2.Source;
                    b1.Path = b2.Path;
                    b1.Converter = b2.Converter;
                    b1.ConverterParameter = b2.ConverterParameter;
                    b1.FallbackValue = b2.FallbackValue;
                    mb2.Bindings.Add(b1);
                }
                return mb2;
            }
            else return null;
            
           
           
        }
    }

    public static class ModelExtensions
    {
        /// <summary>
        /// Binds prop on dest to path on a fixed source object, optionally through conv, replacing
        /// any binding already set on that property.
        /// </summary>
        public static void SetupBinding(object source, string path, FrameworkElement dest, DependencyProperty prop, IValueConverter conv)
        {
            Binding binding = new Binding(path);
            binding.Source = source;
            binding.Converter = conv;
            
            dest.SetBinding(prop, binding);
        }


        /// <summary>
        /// Reads a public instance property named by path; path is a single property name, not a
        /// dotted binding path.
        /// </summary>
        public static T GetValue<T>(this object source, string path, IValueConverter converter)
        {
            PropertyInfo pi = source.GetType().GetProperty(path,
                BindingFlags.Public | BindingFlags.Instance);
            // A name that matches no property leaves pi null, and this call then throws
            // NullReferenceException.
            object value = pi.GetValue(source, null);

            // With a converter, the raw value passes through Convert before the cast to T; without
            // one, the cast needs the property value to already be a T.
            if (converter != null)
                return (T)converter.Convert(value, typeof(T), null, null);
            return (T)value;
        }

        /// <summary>
        /// Writes a public instance property by name; the same null result applies when no property
        /// has that name.
        /// </summary>
        public static void SetValue<T>(object source, string path, T value, IValueConverter converter)
        {
            PropertyInfo pi = source.GetType().GetProperty(path,
                BindingFlags.Public | BindingFlags.Instance);
            object outValue = value;
            if (converter != null)
                outValue = converter.ConvertBack(value, typeof(string), null, null);

            pi.SetValue(source, outValue, null);
        }
    }
}

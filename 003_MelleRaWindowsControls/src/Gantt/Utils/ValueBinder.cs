/*
 * Evaluates a WPF binding against an arbitrary object outside the visual tree and reports changes.
 * ValueBinder sets the object as its own DataContext, applies an unsourced copy of the binding to
 * its Value dependency property, and raises ValueChanged whenever that property changes until it
 * is disposed. ReadOnlyLookUpList wraps a LookUpList as a read-only observable collection that
 * also answers key lookups.
 */
using System;
using System.Windows.Data;
using System.Windows;
using MelleRa.Undo;
using MelleRa.Windows.Controls.FlexyGantt;
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Derives from FrameworkElement so it has a DataContext and can be a binding target, which is
    /// what lets a plain object serve as the binding source.
    /// </summary>
    public class ValueBinder<T> : FrameworkElement, IDisposable
    {
        /// <summary>
        /// The mode is set on the copy before SetBinding; WPF does not allow changing a binding
        /// once it has been applied, and the copy keeps the caller's original binding untouched.
        /// </summary>
        public ValueBinder(object bindTo, BindingBase binding, BindingMode mode)
        {
            SetupBinding(bindTo, binding);
            if (Binding != null)
            {
                if (Binding is Binding)
                {
                    ((Binding)Binding).Mode = mode;
                }
                else if (Binding is MultiBinding)
                {
                    ((MultiBinding)Binding).Mode = mode;
                }

                // With a null binding nothing is attached, IsBound is false and Value stays
                // default(T).
                SetBinding(ValueProperty, Binding);
            }
        }

        public ValueBinder(object bindTo, BindingBase binding)
        {
            SetupBinding(bindTo, binding);
            if (Binding != null)
            {
                SetBinding(ValueProperty, Binding);
            }
        }
        /// <summary>
        /// Must run before SetBinding, since the copy it stores in Binding is what gets applied.
        /// </summary>
        private void SetupBinding(object bindTo, BindingBase binding)
        {
            this.DataContext = bindTo;
            OriginalBinding = binding;
            if(binding!=null)
            {
                // The copy is made without a source so that it resolves against DataContext, which
                // was just set to bindTo.
                BindingBase binding2 = BindingUtils.CreateBindingCopy(binding, false);
                
                if (binding2 is Binding)
                {
                    // A converter without its own parameter gets bindTo as its ConverterParameter,
                    // so it can see the whole bound object and not only the value at the path; a
                    // parameter already set is left as is.
                    if (((Binding)binding2).Converter != null && ((Binding)binding2).ConverterParameter == null)
                        ((Binding)binding2).ConverterParameter = bindTo;
                }
                else if (binding2 is MultiBinding)
                {
                    MultiBinding mbinding2 = binding2 as MultiBinding;

                    foreach (BindingBase bb in mbinding2.Bindings)
                    {
                        if (bb is Binding)
                        {
                            if (((Binding)bb).Converter != null && ((Binding)bb).ConverterParameter == null)
                                ((Binding)bb).ConverterParameter = bindTo;
                        }
                     }
                }

                // Stays null when binding is null, which is how IsBound reports false.
                this.Binding = binding2;
            }

            


        }
        /// <summary>
        /// Keeps the caller's binding as given, while Binding holds the modified copy that is
        /// actually applied.
        /// </summary>
        public BindingBase OriginalBinding { get; set; }
        public bool IsBound
        {
            get { return Binding != null; }
        }

        public BindingBase Binding {get;private set;}

        /// <summary>
        /// Never assigned, so it holds default(T) when it becomes the default value of
        /// ValueProperty below.
        /// </summary>
        static T defValue;
        bool _isdisposed = false;
        /// <summary>
        /// The flag is set first because ClearValue can fire the property-changed callback, and
        /// OnValueChanged must not raise ValueChanged once disposal has started.
        /// </summary>
        public void Dispose()
        {
            _isdisposed = true;
            this.ClearValue(ValueProperty);
            BindingOperations.ClearAllBindings(this);
        }



        public T Value
        {
            get
            {
                return (T)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Registered once per closed generic type, so ValueBinder&lt;int&gt; and
        /// ValueBinder&lt;string&gt; each get their own Value property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(ValueBinder<T>),
                new PropertyMetadata(defValue,
              new PropertyChangedCallback(BoundValueChangedCallback)));

        private static void BoundValueChangedCallback(DependencyObject d,
                DependencyPropertyChangedEventArgs e)
        {
            ((ValueBinder<T>)d).OnValueChanged();
        }

        internal void OnValueChanged()
        {
            // After Dispose, value changes still reach this method but raise nothing.
            if (_isdisposed) return;
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        public event EventHandler ValueChanged;
    }

    /// <summary>
    /// Exposes a LookUpList as a read-only observable collection of its values while keeping key
    /// lookup available.
    /// </summary>
    public class ReadOnlyLookUpList<T1, T2> : ReadOnlyObservableCollection<T2>
    {
        LookUpList<T1, T2> list;

        public ReadOnlyLookUpList(LookUpList<T1, T2> list)
            : base(list)
        {
            this.list = list;
        }
        internal LookUpList<T1, T2> GetLookUpList()
        {
            return list;
        }
        /// <summary>
        /// Returns default(T2) for a missing key instead of throwing; for a reference type T2 that
        /// is null, so a missing key and a stored null look alike.
        /// </summary>
        public virtual T2 this[T1 key]
        {
            get
            {
                if (list.ContainsKey(key)) return list[key];
                return default(T2);
            }
        }

        public bool ContainsKey(T1 key)
        {
            if (list.ContainsKey(key)) return true;
            return false;
        }
    }

}

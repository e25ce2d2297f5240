/*
 * Shows a drop-down list of checkboxes for picking several items out of ItemsSource and keeps
 * SelectedItems and a comma-separated SelectionText in step with the checks. Whenever ItemsSource
 * or SelectedItems is set from outside, the list is rebuilt as SelectionModel wrappers, each
 * holding one item, its display text and a checked flag. A checkbox click reads the checked
 * wrappers back into a new SelectedItems list. The _loading flag stops that write-back from
 * rebuilding the list the user is clicking in. Each SelectedItems change refreshes SelectionText
 * and then raises SelectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    /// <summary>
    /// A Combobox which allow multi selections, while providing a list of checkbox as user interface.
    /// </summary>
    public partial class CheckboxDropDown : UserControl
    {
        /// <summary>
        /// Setting this rebuilds the drop-down wrappers, marking those items already found in
        /// SelectedItems.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(CheckboxDropDown),
            new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(IEnumerable), typeof(CheckboxDropDown),
            new PropertyMetadata(null, OnSelectedItemsChanged));

        /// <summary>
        /// Never parsed back; it is recomputed from the checked wrappers on each SelectedItems
        /// change.
        /// </summary>
        public static readonly DependencyProperty SelectionTextProperty = DependencyProperty.Register(
            "SelectionText", typeof(string), typeof(CheckboxDropDown),
            new PropertyMetadata(""));

        /// <summary>
        /// True only while CheckBox_Click writes SelectedItems, so OnSelectedItemsChanged keeps the
        /// current wrappers instead of replacing them mid-click.
        /// </summary>
        private bool _loading = false;

        public CheckboxDropDown()
        {
            this.InitializeComponent();
            // Lets the XAML under the named root element bind to this control's own properties.
            root.DataContext = this;
        }

        private static void OnItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CheckboxDropDown ctrl = o as CheckboxDropDown;
            if (ctrl != null)
            {
                ctrl.OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
                // Clearing the source also clears the selection, which in turn refreshes
                // SelectionText and raises SelectionChanged.
                if (e.NewValue == null)
                    ctrl.SelectedItems = null;
            }
        }

        /// <summary>
        /// Gets or sets the enumerable elements which compose this combobox.
        /// </summary>
        public IEnumerable ItemsSource {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public delegate void SelectionchangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised when the SelectedItems property change.
        /// </summary>
        public event SelectionchangedHandler SelectionChanged;

        private static void OnSelectedItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CheckboxDropDown ctrl = o as CheckboxDropDown;
            if (ctrl != null)
            {
                ctrl.OnSelectedItemsChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
                // Raised after the text update, for outside assignments and checkbox clicks alike.
                ctrl.OnSelectionChanged();
            }
        }

        /// <summary>
        /// Raises the SelectionChanged event.
        /// </summary>
        void OnSelectionChanged()
        {
            if (this.SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the CheckboxDropDown selected elements.
        /// </summary>
        public IEnumerable SelectedItems
        {
            get { return (IEnumerable)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the summary of selected elements.
        /// </summary>
        public string SelectionText
        {
            get { return (string)GetValue(SelectionTextProperty); }
            set { SetValue(SelectionTextProperty, value); }
        }

        /// <summary>
        /// A plain field, not a dependency property, so changing it redraws nothing; it only
        /// applies at the next rebuild.
        /// </summary>
        private string _displayMember;

        /// <summary>
        /// The property name to use for the display value when rendering items in the dropdown area.
        /// </summary>
        public string DisplayMember
        {
            get { return _displayMember; }
            set { _displayMember = value; }
        }

        
        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // ToList keeps one fixed set of wrappers; the casts in CheckBox_Click and
            // UpdateSelectionText need this ItemsSource to be a sequence of SelectionModel.
            this.dropdown.ItemsSource = SelectionModel.BuildSelectionModel(newValue, this.SelectedItems, this.DisplayMember).ToList();
        }

        protected virtual void OnSelectedItemsChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (!_loading)
                this.dropdown.ItemsSource = SelectionModel.BuildSelectionModel(this.ItemsSource, this.SelectedItems, this.DisplayMember).ToList();
            // Runs even while loading, reading the IsSelected flags the clicked checkboxes have
            // just changed.
            UpdateSelectionText();
        }

        /// <summary>
        /// Pairs one source item with its checked state and the text shown beside its checkbox.
        /// </summary>
        public class SelectionModel
        {
            MelleRa.Windows.Controls.Gantt.Utils.ValueBinder<string> _dispTextBinder;

            public SelectionModel(object item, string displayMember, bool isSelected)
            {
                this.Item = item;

                if (!String.IsNullOrEmpty(displayMember))
                {
                    // With no display member, no binder is made and DisplayText falls back to the
                    // item's ToString.
                    _dispTextBinder = new ValueBinder<string>(this.Item, new Binding(displayMember));
                }
                this.IsSelected = isSelected;
            }

            object _item;
            private object Item
            {
                get { return _item; }
                set { _item = value; }
            }

            public string DisplayText {
                get { 
                    if (_dispTextBinder != null)
                        return _dispTextBinder.Value;
                    else
                        return Item.ToString(); 
                }
            }

            bool _isSelected;
            public bool IsSelected
            {
                get { return _isSelected; }
                set { _isSelected = value; }
            }

            /// <summary>
            /// A lazy iterator: a null values gives an empty list, and a null selectedItems leaves
            /// every wrapper unchecked.
            /// </summary>
            public static IEnumerable<SelectionModel> BuildSelectionModel(IEnumerable values, IEnumerable selectedItems, string displayMember)
            {
                if (values != null)
                {
                    if (selectedItems != null)
                    {
                        foreach (object val in values)
                            yield return new SelectionModel(val, displayMember, SelectionModel.IsIn(selectedItems, val));
                    }
                    else
                    {
                        foreach (object val in values)
                            yield return new SelectionModel(val, displayMember, false);
                    }
                }
            }

            /// <summary>
            /// Matches by reference, or, when the selected entry is a string, by text; e.g.
            /// selected "5" matches an int item 5 because both ToString to "5".
            /// </summary>
            private static bool IsIn(IEnumerable list, object value)
            {
                foreach (object item in list)
                {
                    if (item == value) return true;
                    if (item.GetType() == typeof(string) && item.ToString() == value.ToString()) return true;
                }
                return false;
            }
            public static string GetSelectionText(IEnumerable<SelectionModel> selection)
            {
                // E.g. wrappers A (checked), B, C (checked) give "A, C"; none checked gives "".
                return String.Join(", ", (from x in selection where x.IsSelected select x.DisplayText).ToArray<string>());
            }

            public static IEnumerable GetSelectedItems(IEnumerable<SelectionModel> items)
            {
                // A new list on each call, so every click stores a new reference and SelectedItems
                // counts as changed.
                IList<object> temp = new List<object>();

                foreach (SelectionModel item in items)
                    if (item.IsSelected)
                        temp.Add(item.Item);
                return temp;
            }
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The flag must be set before the assignment, because the change callback runs inside
            // the setter.
            _loading = true;
            this.SelectedItems = SelectionModel.GetSelectedItems((IEnumerable<SelectionModel>)this.dropdown.ItemsSource);
            _loading = false;
            
        }
        private void UpdateSelectionText()
        {
            this.SelectionText = SelectionModel.GetSelectionText((IEnumerable<SelectionModel>)this.dropdown.ItemsSource);
        }

        private void dropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the list's own row selection so picking a row never leaves it selected; only
            // the checkbox flags count as the selection.
            dropdown.SelectedItem = null;
        }
    }
}

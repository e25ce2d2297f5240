/*
 * Records one edit to a data object: the constructor reads the value at a dot-separated property
 * path by reflection and keeps it as the old value, and GetCurrentValue reads the same path again
 * so the two can be compared. SetNestedPropValue walks a path the same way and assigns the last
 * property, so a caller can write a value back. Tag carries any extra caller data.
 */
using System;
using System.Reflection;

namespace MelleRa.Windows.Controls.Gantt
{
    internal class CellChangeInfo
    {
        object _oldValue;
        string _bindingProp;
        object _dataSource;
        string _changeLabel;
        public CellChangeInfo(string label, object datasource, string bindingProp)
        {
            _changeLabel = label;
            _bindingProp = bindingProp;
            _dataSource = datasource;
            // The snapshot reads the source and path fields, so it must follow their assignment;
            // it is taken once and never refreshed.
            _oldValue = GetPropValue(_dataSource, _bindingProp);
        }

        object _tag;
        public object Tag { get { return _tag; } set { _tag = value; } }

        public string Label { get { return _changeLabel; } }

        public object Source { get { return _dataSource; } }

        public string Property { get { return _bindingProp; } }

        public object GetCurrentValue()
        {
            return GetPropValue(_dataSource, _bindingProp);
        }

        public object GetOldValue()
        {
            return _oldValue;
        }

        /// <summary>
        /// Resolves each segment as a public property of the current object's runtime type, so
        /// "A.B" returns obj.A.B. A null link or an unknown name returns null, so a null result
        /// cannot tell a missing path from a null value.
        /// </summary>
        object GetPropValue(object obj, string name)
        {
            foreach (string part in name.Split('.'))
            {
                if (obj == null) { return null; }
                Type type = obj.GetType();
                PropertyInfo info = type.GetProperty(part);
                if (info == null) { return null; }
                obj = info.GetValue(obj, null);
            }
            return obj;
        }

        /// <summary>
        /// All segments but the last are read with GetValue and only the last is set, so "A.B"
        /// reads source.A and sets its B. A null link or unknown name ends the walk and sets
        /// nothing.
        /// </summary>
        public static void SetNestedPropValue(object source, string name,object value)
        {
            object rv= source;
            string[] partsArray = name.Split('.');
            for (int i = 0; i < partsArray.Length; i++)
            {
                string part = partsArray[i];
                if (rv == null) { return; }
                Type type = rv.GetType();
                PropertyInfo info = type.GetProperty(part);
                if (info == null) { return; }
                if (i < partsArray.Length - 1)
                    rv = info.GetValue(rv, null);
                else
                    info.SetValue(rv, value, null);
            }
        }



    }
}

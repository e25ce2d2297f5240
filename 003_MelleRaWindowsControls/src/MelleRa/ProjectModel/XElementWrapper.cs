/*
 * Serves as the base for objects backed by one XML element in a given namespace, offering typed
 * reads and writes of its direct children and attributes plus PropertyChanged for subclasses.
 * Readers return a fixed default when the child or attribute is missing; otherwise they use LINQ
 * to XML's explicit conversions, which throw FormatException on text that does not parse. Element
 * writers go through SetElementValue, which creates or replaces the child, or removes it when the
 * value is null.
 */
using System;

using System.Xml.Linq;
using System.Windows;
using System.ComponentModel;

namespace MelleRa.ProjectModel
{
    public class XElementWrapper : DependencyObject, INotifyPropertyChanged
    {
        private XElement element;
        private XNamespace ns;
        private XDocument doc;

        /// <summary>
        /// Replacing the element redirects all later reads and writes; the old element stays where
        /// it is in the document.
        /// </summary>
        public XElement XElement
        {
            get { return element; }
            set { element = value; }
        }

        protected XNamespace Namespace
        {
            get { return ns; }
        }

        public XElementWrapper(XElement element, XNamespace ns, XDocument doc)
        {
            this.doc = doc;
            this.XElement = element;
            this.ns = ns;
        }

        #region Public Helper Methods
        /// <summary>
        /// Reads a direct child only. A null name gives null and a missing child gives an empty
        /// string; otherwise the result is the concatenated text of the child and its descendants.
        /// </summary>
        public string GetDescendantValue(string elemName)
        {
            if (elemName == null)
                return null;

            if (XElement.Element(ns + elemName) == null)
                return string.Empty;

            XElement child = XElement.Element(ns + elemName);
            if (child == null)
                return string.Empty;
            else
                return child.Value;
        }

        /// <summary>
        /// The text is parsed as a double and floored, so "2.7" gives 2 and "-1.5" gives -2.
        /// </summary>
        public int GetIntDescendantValue(string elemName, int defaultValue)
        {
            if (elemName == null)
                return defaultValue;

            XElement child = XElement.Element(ns + elemName);
            if (child == null)
                return defaultValue;
            else
                return (int)Math.Floor((double)child);
        }

        public double GetDoubleDescendantValue(string elemName, double defaultValue)
        {
            if (elemName == null)
                return defaultValue;

            XElement child = XElement.Element(ns + elemName);
            if (child == null)
                return defaultValue;
            else
                return (double)child;
        }

        /// <summary>
        /// Defaults to the current time when the child is missing or the name is null or empty.
        /// </summary>
        public DateTime GetDateDescendantValue(string elemName)
        {
            DateTime defReturnVal = new DateTime(DateTime.Now.Ticks, DateTimeKind.Utc);
            return GetDateDescendantValue(elemName, defReturnVal);
        }

        public DateTime GetDateDescendantValue(string elemName, DateTime defReturnVal)
        {
            DateTime dt = defReturnVal;
            if (!string.IsNullOrEmpty(elemName))
            {
                XElement child = XElement.Element(ns + elemName);
                if (child != null)
                    dt = (DateTime)child;                
            }
            return dt;
        }

        /// <summary>
        /// The child text must be an XML duration such as PT8H0M0S, the format the TimeSpan
        /// conversion parses.
        /// </summary>
        public TimeSpan GetTimeSpanDescendantValue(string elemName)
        {
            if (elemName == null)
                return TimeSpan.Zero;

            XElement child = XElement.Element(ns + elemName);
            if (child == null)
                return TimeSpan.Zero;
            else
                return (TimeSpan)child;
        }

        /// <summary>
        /// SetElementValue creates the child when it is missing, replaces its content otherwise,
        /// and removes it when value is null.
        /// </summary>
        public void SetDescendantValue(string elemName, string value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public void SetDateDescendantValue(string elemName, DateTime value)
        {
            // The DateTime is written in XML date-time form by SetElementValue's own conversion.
            XElement.SetElementValue(ns + elemName, value);
        }

        public void SetIntDescendantValue(string elemName, int value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public void SetDescendantValue(string elemName, bool value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public string GetAttributeValue(string attributeName)
        {
            XAttribute attrib = XElement.Attribute(attributeName);
            if (attrib == null)
                return string.Empty;
            else
                return attrib.Value;
        }

        /// <summary>
        /// Floors like GetIntDescendantValue; a missing attribute reads as 0.
        /// </summary>
        public int GetIntAttributeValue(string attributeName)
        {
            XAttribute attrib = XElement.Attribute(attributeName);
            if (attrib == null)
                return 0;
            else
                return (int)Math.Floor((double)attrib);
        }

        /// <summary>
        /// A missing attribute reads as today's date at midnight, unlike the element reader's
        /// current time.
        /// </summary>
        public DateTime GetDateAttributeValue(string attributeName)
        {
            XAttribute attrib = XElement.Attribute(attributeName);
            if (attrib == null)
                return DateTime.Today;
            else
                return (DateTime)attrib;
        }

        public void SetAttributeValue(string attributeName, string value)
        {
            XElement.SetAttributeValue(attributeName, value);
        }

        /// <summary>
        /// Requires the attribute to exist already; unlike SetAttributeValue, this does not create
        /// it and throws when it is absent.
        /// </summary>
        public void SetDateAttributeValue(string attributeName, DateTime value)
        {
            XElement.Attribute(attributeName).SetValue(value);
        }

        /// <summary>
        /// Same precondition as SetDateAttributeValue: the attribute must already exist.
        /// </summary>
        public void SetIntAttributeValue(string attributeName, int value)
        {
            XElement.Attribute(attributeName).SetValue(value);
        }       

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached; with none
        /// attached it does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}

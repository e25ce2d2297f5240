/*
 * Describes a Custom time scale as a number of units of a standard TimeScaleType; the header
 * comparison operators use it to order Custom headers against standard ones. Instances compare by
 * value through == and !=, and Clone makes an independent copy. Both properties are XmlIgnore, so
 * XML serialization skips them.
 */
using System;
using System.Xml.Serialization;

namespace MelleRa.Windows.Controls.Gantt
{
    public class CustomTimeScaleTypeHint
    {
        TimeScaleType _equivalentType;
        [XmlIgnore]
        public TimeScaleType EquivalentType
        {
            get => _equivalentType;
            // The setter throws when given Custom, so the hint always names a non-Custom type. The
            // check runs only when the new value differs from the current one.
            set
            {
                if ( _equivalentType != value )
                {
                    if ( value == TimeScaleType.Custom )
                        throw new Exception( "Cannot specify TimeScaleType.Custom in CustomTimeScaleTypeHint constructor." );
                    _equivalentType = value;
                }
            }
        }

        int _equivalentUnits;
        [XmlIgnore]
        public int EquivalentUnits
        {
            get => _equivalentUnits;
            set => _equivalentUnits = value;
        }

        public CustomTimeScaleTypeHint() { }
        /// <summary>
        /// The type is set first, so a Custom argument throws before any units are stored.
        /// </summary>
        public CustomTimeScaleTypeHint ( int units, TimeScaleType equivalentType )
        {
            EquivalentType = equivalentType;
            EquivalentUnits = units;
        }

        public CustomTimeScaleTypeHint Clone ()
        {
            CustomTimeScaleTypeHint newHint = new CustomTimeScaleTypeHint ();
            newHint.EquivalentType = this.EquivalentType;
            newHint.EquivalentUnits = this.EquivalentUnits;

            return newHint;
        }

        #region operators

        public static bool operator == ( CustomTimeScaleTypeHint left, CustomTimeScaleTypeHint right )
        {
            // Casting to object makes these null checks compare references instead of calling this
            // operator again. Two nulls are equal; exactly one null is not.
            object l = left;
            object r = right;

            if (l == null && r == null )
                return true;
            else if ( l == null || r == null )
                return false;
            if ( left.EquivalentType != right.EquivalentType )
                return false;
            if (left.EquivalentUnits != right.EquivalentUnits )
                return false;

            return true;

        }

        public static bool operator != ( CustomTimeScaleTypeHint left, CustomTimeScaleTypeHint right )
        {
            return ! ( left == right );
        }

       #endregion
    }
}

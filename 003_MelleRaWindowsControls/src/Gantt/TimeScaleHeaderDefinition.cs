/*
 * Describes one time-scale header row as a DependencyObject: its scale type, text format, height,
 * unit template and two optional callbacks. One callback supplies custom header text and the other
 * supplies custom interval boundaries. Internal code raises them through OnProvideCustomHeaderText
 * and OnProvideTimeUnits, and can check IsProvideCustomHeaderTextHandlerSet first. Definitions
 * compare by value with ==, which includes identical handler lists, and are ordered with > and <,
 * where a Custom type is mapped through its CustomTimeScaleTypeHint. Each definition owns a
 * TimeUnitsCache that keeps a small, bounded set of TimeUnits keyed by a start/end range string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Xml.Serialization;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Resources;

namespace MelleRa.Windows.Controls.Gantt
{
    public class TimeScaleHeaderDefinition : DependencyObject
    {
        /// <summary>
        /// Backing delegate for ProvideCustomTimeIntervals. It is kept as a field so
        /// OnProvideTimeUnits, Clone and == can reach its invocation list directly.
        /// </summary>
        private ProvideCustomTimeIntervalsEventHandler _provideCustomTimeIntervals;
        /// <summary>
        /// Per-definition cache of computed TimeUnits. Internal code reaches it through the
        /// TimeUnitsCache property at the end of the class.
        /// </summary>
        internal TimeUnitsCache _timeUnitsCache = new TimeUnitsCache();

        public event ProvideCustomTimeIntervalsEventHandler ProvideCustomTimeIntervals
        {
            add { _provideCustomTimeIntervals += value; }
            remove { _provideCustomTimeIntervals -= value; }
        }

        /// <summary>
        /// Passes args to every attached ProvideCustomTimeIntervals handler in order. When none is
        /// attached, nothing happens and args.TimeIntervals keeps whatever the caller put in it.
        /// </summary>
        internal void OnProvideTimeUnits( ProvideCustomTimeIntervalsEventArgs args )
        {
            if ( _provideCustomTimeIntervals != null )
                _provideCustomTimeIntervals( this, args );
        }

        public TimeScaleHeaderDefinition()
        {
        }

        /// <summary>
        /// Explicit display name. When it is null or empty, the Name getter falls back to a
        /// localized name derived from Type.
        /// </summary>
        private string _name;

        /// <summary>
        /// Type defaults to Days, so a fresh definition describes a day scale until Type is set.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register( "Type", typeof( TimeScaleType ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( TimeScaleType.Days ) );
        /// <summary>
        /// Defaults to 25. Only this class can change it, through the private setter of
        /// BaseTimeUnitWidth.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty = DependencyProperty.Register( "BaseTimeUnitWidth", typeof( double ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( 25d ) );
        public static readonly DependencyProperty BaseTimeScaleTypeProperty = DependencyProperty.Register( "BaseTimeScaleType", typeof( TimeScaleType ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( TimeScaleType.Hours ) );
        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register( "TextFormat", typeof( string ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( string.Empty ) );
        /// <summary>
        /// HeaderHeight defaults to NaN. The == operator treats two NaN heights as equal, and NaN
        /// against any number as unequal.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register( "HeaderHeight", typeof( double ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( Double.NaN ) );
        public static readonly DependencyProperty TimeUnitTemplateProperty = DependencyProperty.Register( "TimeUnitTemplate", typeof( DataTemplate ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( null ) );
        /// <summary>
        /// The default is the UtcNow value captured once, when the property is registered at type
        /// initialization. Every instance that never sets StartTime shares that same moment, and
        /// EndTime below works the same way.
        /// </summary>
        internal static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register( "StartTime", typeof( DateTime ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( DateTime.UtcNow ) );
        internal static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register( "EndTime", typeof( DateTime ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( DateTime.UtcNow ) );
        internal static readonly DependencyProperty WorkTimeScheduleProperty = DependencyProperty.Register( "WorkTimeSchedule", typeof( WorkTimeSchedule ), typeof( TimeScaleHeaderDefinition ), new PropertyMetadata( null ) );
        /// <summary>
        /// Backing delegate for ProvideCustomHeaderText. Clone, == and
        /// IsProvideCustomHeaderTextHandlerSet read it directly.
        /// </summary>
        private ProvideCustomHeaderTextEventHandler _provideCustomHeaderText;

        /// <summary>
        /// Setting an empty string or null does not clear the name to nothing; the getter then
        /// returns the localized name for the current Type, so the result follows later changes to
        /// Type.
        /// </summary>
        public string Name
        {
            get
            {
                if ( string.IsNullOrEmpty( _name ) )
                    return GetLocalizedName();
                else
                    return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Maps Type to a localized resource string. Custom, and any value not listed in the
        /// switch, yields the fixed untranslated text "Custom".
        /// </summary>
        private string GetLocalizedName()
        {
            switch ( Type )
            {
                case TimeScaleType.Days:
                    return LocalizedStrings.GetLocalizedString("DaysString");
                case TimeScaleType.Minutes:
                    return LocalizedStrings.GetLocalizedString("MinutesString");
                case TimeScaleType.Hours:
                    return LocalizedStrings.GetLocalizedString("HoursString");
                case TimeScaleType.Weeks:
                    return LocalizedStrings.GetLocalizedString("WeeksString");
                case TimeScaleType.Months:
                    return LocalizedStrings.GetLocalizedString("MonthsString");
                case TimeScaleType.Years:
                    return LocalizedStrings.GetLocalizedString("YearsString");
                default:
                    return "Custom";
            }
        }

        public event ProvideCustomHeaderTextEventHandler ProvideCustomHeaderText
        {
            add {_provideCustomHeaderText += value;}
            remove { _provideCustomHeaderText -= value; }
        }

        /// <summary>
        /// Runs each attached handler with the same args, so a later handler can overwrite the Text
        /// and TooltipText set by an earlier one. With no handler both stay null.
        /// </summary>
        internal void OnProvideCustomHeaderText( ProvideCustomHeaderTextEventArgs args )
        {
            if ( _provideCustomHeaderText != null )
                _provideCustomHeaderText( this, args );
        }

        /// <summary>
        /// Lets callers skip building ProvideCustomHeaderTextEventArgs when no handler is attached.
        /// </summary>
        internal bool IsProvideCustomHeaderTextHandlerSet
        {
            get
            {
                return _provideCustomHeaderText != null;
            }
        }

        /// <summary>
        /// Must be set whenever Type is Custom, because the &gt; operator throws without it. It
        /// supplies the equivalent type and the unit count used for ordering.
        /// </summary>
        CustomTimeScaleTypeHint _customTimeScaleTypeHint;
        public CustomTimeScaleTypeHint CustomTimeScaleTypeHint
        {
            get => _customTimeScaleTypeHint;
            set => _customTimeScaleTypeHint = value;
        }

        public TimeScaleType Type
        {
            get
            {
                return (TimeScaleType)GetValue( TypeProperty );
            }
            set
            {
                SetValue( TypeProperty, value );
            }
        }

        /// <summary>
        /// XmlIgnore keeps this out of XML serialization, and the private setter means only this
        /// class writes it.
        /// </summary>
        [XmlIgnore]
        public double BaseTimeUnitWidth
        {
            get
            {
                return (double)GetValue( BaseTimeUnitWidthProperty );
            }
            private set
            {
                SetValue( BaseTimeUnitWidthProperty, value );
            }
        }

        /// <summary>
        /// Hidden from editor browsing. Its setter is internal, so only code inside the assembly
        /// assigns it, and ToString reports it.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        [XmlIgnore]
        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue( BaseTimeScaleTypeProperty ); }
            internal set { SetValue( BaseTimeScaleTypeProperty, value ); }
        }

        public string TextFormat
        {
            get { return (string)GetValue( TextFormatProperty ); }
            set { SetValue( TextFormatProperty, value ); }
        }

        public double HeaderHeight
        {
            get { return (double)GetValue( HeaderHeightProperty ); }
            set { SetValue( HeaderHeightProperty, value ); }
        }


        [XmlIgnore]
        public DataTemplate TimeUnitTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue( TimeUnitTemplateProperty ); }
            set { SetValue( TimeUnitTemplateProperty, value ); }
        }

        public override string ToString()
        {
            return string.Format( "Type={0}, BaseTimeScaleType={1}, TextFormat={2}", Type, BaseTimeScaleType, TextFormat );
        }

        #region Clone

        /// <summary>
        /// Copies the hint, header height, text format, type and unit template, then re-subscribes
        /// the handlers. The result compares equal to the source under ==.
        /// </summary>
        public TimeScaleHeaderDefinition Clone()
        {
            TimeScaleHeaderDefinition c = new TimeScaleHeaderDefinition();
            // The hint instance is shared, not copied, so changing its EquivalentType or
            // EquivalentUnits later affects both definitions.
            c.CustomTimeScaleTypeHint = this.CustomTimeScaleTypeHint;
            c.HeaderHeight = this.HeaderHeight;
            c.TextFormat = this.TextFormat;
            c.Type = this.Type;
            c.TimeUnitTemplate = this.TimeUnitTemplate;

            // Re-adds each handler one by one, so the clone's invocation list holds the same
            // delegates in the same order. The == operator depends on that order.
            if ( _provideCustomHeaderText != null )
            {
                Delegate[] delegates = _provideCustomHeaderText.GetInvocationList();
                foreach ( Delegate of in delegates )
                    c.ProvideCustomHeaderText += ( ProvideCustomHeaderTextEventHandler )of;
            }
            if ( _provideCustomTimeIntervals != null )
            {
                Delegate[] delegates = _provideCustomTimeIntervals.GetInvocationList();
                foreach ( Delegate of in delegates )
                    c.ProvideCustomTimeIntervals += ( ProvideCustomTimeIntervalsEventHandler )of;
            }

            return c;
        }

        #endregion

        #region Equals operators

        /// <summary>
        /// Value equality over the hint (by the hint's own == operator), height, text format, type,
        /// template instance and both handler lists. The height test is skipped only when both
        /// heights are NaN. Example: left NaN and right 20 gives unequal, while both NaN passes on
        /// to the next test.
        /// </summary>
        public static bool operator ==( TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right )
        {
            // Casting to object makes the null checks compare references instead of calling this
            // operator again.
            object l = left;
            object r = right;
            if ( l == null && r == null )
                return true;
            else if ( l == null || r == null )
                return false;
            else if ( left.CustomTimeScaleTypeHint != right.CustomTimeScaleTypeHint )
                return false;
            else if ( ( left.HeaderHeight.CompareTo( Double.NaN ) != 0 || right.HeaderHeight.CompareTo( Double.NaN ) != 0 ) && !( left.HeaderHeight.Equals( right.HeaderHeight ) ) )
                return false;
            else if ( left.TextFormat != right.TextFormat )
                return false;
            else if ( left.Type != right.Type )
                return false;
            else if ( left.TimeUnitTemplate != right.TimeUnitTemplate )
                return false;
            else if ( left._provideCustomHeaderText == null && right._provideCustomHeaderText != null || left._provideCustomHeaderText != null && right._provideCustomHeaderText == null )
                return false;
            else if ( left._provideCustomHeaderText != null && right._provideCustomHeaderText != null )
            {
                // Invocation lists are compared pairwise by position, so the same handlers
                // attached in a different order make the definitions unequal. Delegate equality
                // matches on both target and method.
                Delegate[] d1 = left._provideCustomHeaderText.GetInvocationList();
                Delegate[] d2 = right._provideCustomHeaderText.GetInvocationList();
                if ( d1.Length != d2.Length )
                    return false;
                for ( int counter = 0; counter < d1.Length; counter++ )
                {
                    if ( d1[ counter ] != d2[ counter ] )
                        return false;
                }
            }

            // The time-interval handlers get the same treatment: both must be absent, or both must
            // hold equal delegates in the same order.
            if ( left._provideCustomTimeIntervals == null && right._provideCustomTimeIntervals != null || left._provideCustomTimeIntervals != null && right._provideCustomTimeIntervals == null )
                return false;
            else if ( left._provideCustomTimeIntervals != null && right._provideCustomTimeIntervals != null )
            {
                Delegate[] d1 = left._provideCustomTimeIntervals.GetInvocationList();
                Delegate[] d2 = right._provideCustomTimeIntervals.GetInvocationList();
                if ( d1.Length != d2.Length )
                    return false;
                for ( int counter = 0; counter < d1.Length; counter++ )
                {
                    if ( d1[ counter ] != d2[ counter ] )
                        return false;
                }
            }

            return true;
        }

        public static bool operator !=( TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right )
        {
            return !( left == right );
        }

        #endregion

        #region Comparison operators

        /// <summary>
        /// Orders headers by scale type. A Custom header is first replaced by its hint's
        /// EquivalentType, and it throws when a Custom header has no hint. Standard types compare
        /// by their underlying enum values.
        /// </summary>
        public static bool operator >( TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right )
        {
            TimeScaleType leftType = left.Type;
            TimeScaleType rightType = right.Type;

            // Only a Custom type is remapped. The original Type is still read further down to
            // decide whether unit counts matter.
            if ( leftType == TimeScaleType.Custom )
            {
                if ( left.CustomTimeScaleTypeHint == null )
                    throw new Exception( "Encountered a Custom TimeScaleType header with CustomTimeScaleTypeHint not set in TimeScaleHeaderDefinition's > operator." );

                leftType = left.CustomTimeScaleTypeHint.EquivalentType;
            }

            if ( rightType == TimeScaleType.Custom )
            {
                if ( right.CustomTimeScaleTypeHint == null )
                    throw new Exception( "Encountered a Custom TimeScaleType header with CustomTimeScaleTypeHint not set in TimeScaleHeaderDefinition's > operator." );

                rightType = right.CustomTimeScaleTypeHint.EquivalentType;
            }

            // Unit counts break a tie only when at least one side is Custom. Two equal standard
            // types, or two types in the other order, give false.
            if ( leftType > rightType )
                return true;
            else if ( leftType == rightType && ( left.Type == TimeScaleType.Custom || right.Type == TimeScaleType.Custom ) )
            {
                //this means either one of left or right header's TimeScaleType is Custom. We do the following comparison only when the leftType and rightType are the same
                //because we are adjusting the custom header to its EquivalentType using CustomTimeScaleTypeHint so we only need to compare the units in that case

                int unitsOrigLeft = left.Type == TimeScaleType.Custom ? left.CustomTimeScaleTypeHint.EquivalentUnits : 1;
                // A non-Custom side counts as 1 unit. Example: a Custom header with hint (3 units,
                // Hours) against a plain Hours header maps both to Hours, and 3 > 1 gives true.
                // Swapped, 1 > 3 gives false.
                int unitsOrigRight = right.Type == TimeScaleType.Custom ? right.CustomTimeScaleTypeHint.EquivalentUnits : 1;

                if ( unitsOrigLeft > unitsOrigRight )
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Defined as the negation of &gt;, so it throws in exactly the cases where &gt; throws.
        /// </summary>
        public static bool operator <( TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right )
        {
            return !( left > right );
        }

        #endregion

        /// <summary>
        /// Read-only access for internal callers; the cache instance is created with the definition
        /// and never replaced here.
        /// </summary>
        internal TimeUnitsCache TimeUnitsCache
        {
            get { return _timeUnitsCache; }
        }
    }


    /// <summary>
    /// Small cache of TimeUnits per visible range, keyed by a text built from the range's start and
    /// end times.
    /// </summary>
    internal class TimeUnitsCache
    {
        /// <summary>
        /// The key comes from GetRangeString, so lookups succeed only for a range that formats to
        /// the same text.
        /// </summary>
        private Dictionary<string, TimeUnits> _timeUnitsByRange;

        public TimeUnitsCache()
        {
            _timeUnitsByRange = new Dictionary<string, TimeUnits>();
        }

        /// <summary>
        /// Returns the cached TimeUnits, or null on a miss, so callers must check for null.
        /// </summary>
        public TimeUnits GetTimeUnitsCacheForRange( DateTime start, DateTime end )
        {
            string rangeString = GetRangeString( start, end );

            if ( _timeUnitsByRange.ContainsKey( rangeString ) )
                return _timeUnitsByRange[ rangeString ];
            else
                return null;
        }

        public void SetTimeUnitsCacheForRange( DateTime start, DateTime end, TimeUnits timeUnits )
        {
            string rangeString = GetRangeString( start, end );
            // Runs when more than four keys are already stored, i.e. at five. It removes one entry
            // before writing, so the cache stays at five entries at most.
            if ( _timeUnitsByRange.Keys.Count > 4 )
            {
                // Removes whichever key the dictionary enumerates first. This happens even when
                // rangeString is already present and will only be overwritten.
                _timeUnitsByRange.Remove( _timeUnitsByRange.Keys.First() );
            }

            // The indexer adds a new entry or replaces the one stored under the same range.
            _timeUnitsByRange[ rangeString ] = timeUnits;
        }

        /// <summary>
        /// Drops the entry for one range. A range that is not cached is ignored, since
        /// Dictionary.Remove just returns false.
        /// </summary>
        public void ClearTimeUnitsCacheForRange( DateTime start, DateTime end )
        {
            string rangeString = GetRangeString( start, end );
            _timeUnitsByRange.Remove( rangeString );
        }

        /// <summary>
        /// Builds the key by joining the two default ToString forms with '-'. The text depends on
        /// the current culture's date and time format.
        /// </summary>
        private string GetRangeString( DateTime start, DateTime end )
        {
            return start.ToString() + "-" + end.ToString();
        }
    }
}

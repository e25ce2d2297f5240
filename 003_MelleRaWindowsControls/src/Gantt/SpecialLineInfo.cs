/*
 * Bindable description of a marker line at a point in time, with its brush and tooltip text. Each
 * setter raises PropertyChanged only when the value actually differs, so bound views get no
 * redundant notifications.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt
{
    public class SpecialLineInfo : INotifyPropertyChanged
    {
        private string _toolTipText;
        private Brush _lineBrush;
        private DateTime _lineDateTime;

        public string ToolTipText 
        { 
            get 
            {
                return _toolTipText;
            }
            set
            {
                // Strings compare by value, so assigning an equal string raises nothing.
                if ( this._toolTipText != value )
                {
                    _toolTipText = value;
                    OnPropertyChanged( "ToolTipText" );
                }
            }
        }
        public Brush LineBrush 
        {
            get
            {
                return _lineBrush;
            }
            set
            {
                // Brushes compare by reference here, so a different brush instance with the same
                // colour still counts as a change.
                if ( this._lineBrush != value )
                {
                    _lineBrush = value;
                    OnPropertyChanged( "LineBrush" );
                }
            }
        }
        public DateTime LineDateTime 
        {
            get
            {
                return _lineDateTime;
            }
            set
            {
                if ( this._lineDateTime != value )
                {
                    _lineDateTime = value;
                    OnPropertyChanged( "LineDateTime" );
                }
            }
        }

        /// <summary>
        /// Protected so subclasses can raise notifications for their own properties. With no
        /// subscribers it does nothing.
        /// </summary>
        protected void OnPropertyChanged( string name )
        {
            if ( this.PropertyChanged != null )
                this.PropertyChanged( this, new PropertyChangedEventArgs( name ) );
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}

/*
 * Describes one time span to be drawn with a DataTemplate. Outside code can only read the times
 * and template, while Tag is free for caller data.
 */
using System;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    public class CustomRangeInfo
    {
        private DateTime _startTime;
        public DateTime StartTime
        {
            get => _startTime;
            private set => _startTime = value;
        }

        private DateTime _endTime;
        public DateTime EndTime
        {
            get => _endTime;
            private set => _endTime = value;
        }

        private DataTemplate _dataTemplate;
        public DataTemplate DataTemplate
        {
            get => _dataTemplate;
            private set => _dataTemplate = value;
        }

        private object _tag;
        public object Tag { get => _tag;
            set => _tag = value;
        }

        public CustomRangeInfo(DateTime startTime, DateTime endTime, DataTemplate dataTemplate)
        {
            StartTime = startTime;
            EndTime = endTime;
            // The check rejects a reversed range: start 10:00 with end 09:00 throws
            // ArgumentException. Equal start and end times are accepted as an empty range.
            if ( endTime < startTime )
                throw new ArgumentException("endTime cannot be earlier than startTime in a call to CustomRangeInfo constructor.");
            DataTemplate = dataTemplate;
        }
    }
}

// Stand-in for the Specificator host's plug-in SDK (the host can't be had here).
using System;

namespace Elvedex.Specificator.PluginBase.Events
{
    /// <summary>
    /// A table cell that a plug-in has filled with an array element.
    /// </summary>
    public class TableCellComplitedEventArgs : EventArgs
    {
        public TableCellComplitedEventArgs(object cell, int row, int column, int index, string tag)
        {
            Cell = cell;
            Row = row;
            Column = column;
            Index = index;
            Tag = tag;
        }

        public object Cell { get; private set; }

        public int Row { get; private set; }

        public int Column { get; private set; }

        /// <summary>
        /// The element's index in its array.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The array's name.
        /// </summary>
        public string Tag { get; private set; }
    }
}

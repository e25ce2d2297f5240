// Stand-in for the Specificator host's plug-in SDK (the host can't be had here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Elvedex.Common.ReportServices;
using Elvedex.Specificator.PluginBase.Events;

namespace Elvedex.Specificator.PluginBase
{
    /// <summary>
    /// A template plug-in: the host fills DataForOutput and the paths, then calls Run.
    /// </summary>
    public abstract class PluginBase : IReportInfo
    {
        protected PluginBase()
        {
            DataForOutput = new Dictionary<string, object>();
        }

        /// <summary>
        /// Tag names and their values: scalars, arrays, jagged arrays or pictures.
        /// </summary>
        public IDictionary<string, object> DataForOutput { get; set; }

        /// <summary>
        /// The template's path without its extension.
        /// </summary>
        public string TemplateFile { get; set; }

        public string TargetPath { get; set; }

        public string TargetFileName { get; set; }

        /// <summary>
        /// The file the plug-in has made.
        /// </summary>
        public string ResultFileName { get; protected set; }

        public bool IsCancel { get; set; }

        public bool ShowWhenDone { get; set; }

        /// <summary>
        /// The extension of the files the plug-in makes.
        /// </summary>
        public abstract string Extension { get; }

        public IReportInfo ReportInfo
        {
            get { return this; }
        }

        public event EventHandler<TableCellComplitedEventArgs> TableCellComplited;

        /// <summary>
        /// Runs the steps in the host's order.
        /// </summary>
        public void Run()
        {
            InitializeApplication(ShowWhenDone);
            ParseTemplate();
            ReplaceAllTag();
            Save(ResultFileName);
            Show(ShowWhenDone);
        }

        public void ReportProgress(int percent)
        {
            ReportProgress(percent, null);
        }

        public void ReportProgress(int percent, string message)
        {
            Trace.WriteLine(string.Format("{0}% {1}", percent, message));
        }

        protected virtual void OnTableCellComplited(TableCellComplitedEventArgs e)
        {
            var handler = TableCellComplited;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected abstract void InitializeApplication(bool show);

        protected abstract void ParseTemplate();

        protected abstract void ReplaceAllTag();

        protected abstract void ReplaceTag(string tag, string value);

        protected abstract void Save(string fileName);

        protected abstract void Show(bool show);
    }
}

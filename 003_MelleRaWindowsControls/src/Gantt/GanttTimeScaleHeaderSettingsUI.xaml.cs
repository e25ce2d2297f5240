/*
 * Code-behind for the header settings dialog: it sets the localized texts and keeps at least one
 * header check box checked. When the control loads, the check boxes gathered from chkList get an
 * Unchecked handler. When the last checked box is cleared, the handler checks it again, with the
 * ignore flag set during that reset.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    public partial class GanttTimeScaleHeaderSettingsUI : UserControl
    {
        /// <summary>
        /// Check boxes found under chkList; the handler counts the checked ones here.
        /// </summary>
        private List<CheckBox> chkBoxes = new List<CheckBox>();
        /// <summary>
        /// Set while a box is being re-checked, so a nested call makes no count.
        /// </summary>
        private bool ignore = false;

        public GanttTimeScaleHeaderSettingsUI()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(GanttTimeScaleHeaderSettingsUI_Loaded);
            tbTitle.Text = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("DlgTimeScaleHdrSettings");
            cbAutoHidingText.Content = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("DlgAutoHdngTimeSclHdrs");
            tbMaxHeadersCount.Text = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("DlgMaxHdrsCnt");
            tbBotHdrMaxWd.Text = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("DlgBtmHdrsMaxWd");
            tbTopHdrMinWd.Text = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("DlgTopHdrsMinWd");
            dftBotHdrWd.Text = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("DlgDflBtmHdrWd");
            cbSzToFt.Content = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("DlgSzToFit");
            tbSltHdrs.Text = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("DlgSltHdrs");
        }

        void GanttTimeScaleHeaderSettingsUI_Loaded(object sender, RoutedEventArgs e)
        {
            chkList.GetChildren<CheckBox>(ref chkBoxes, false, true);
            foreach (CheckBox chk in chkBoxes)
            {
                chk.Unchecked += new RoutedEventHandler(cb_Unchecked);
            }
        }

        /// <summary>
        /// Counts the boxes still checked after this one was cleared; zero means this was the last,
        /// so it is checked again.
        /// </summary>
        void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb.IsChecked == false && !ignore)
            {
                int cnt = 0;
                foreach (CheckBox chk in chkBoxes)
                {
                    if (chk.IsChecked == true) cnt++;
                }
                if (cnt == 0)
                {
                    ignore = true;
                    cb.IsChecked = true;
                    ignore = false;
                }
            }
        }
    }
}

/*
 * A panel that is placed over a Gantt control's top container and later removed from its parent
 * grid; its purchase button passes a fixed web address to Process.Start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public partial class LicenseWarning : Grid
    {

        public LicenseWarning()
        {
            InitializeComponent();
        }

        public void Invoke(GanttBase gc, bool modal)
        {
            ShowOverGantt(gc, modal);
        }


        private void ShowOverGantt(GanttBase gc, bool modal)
        {
            // A WPF element can have only one parent, so the panel is detached from any earlier
            // host before it is added again.
            if (this.Parent != null)
                this.Hide();

            // In modal mode the continue button is disabled, which leaves no button in this code
            // that hides the panel.
            if (modal)
                this.continueTrial.IsEnabled = false;
               
            Grid.SetColumnSpan(this, 2);
            gc.TopGridContainer.Children.Add(this);
        }

        private void Hide()
        {
            if (this.Parent == null)
                return;
            
            Grid parent =  this.Parent as Grid;
            Panel.SetZIndex(this, 100);
            parent.Children.Remove(this);
        }

        private void continueTrial_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void PurchaseLiceance_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = new Hyperlink();
            hl.NavigateUri = new System.Uri("http://www.vendor.example/order_details.php");
            Process.Start(
                    new ProcessStartInfo(hl.NavigateUri.ToString())
                );
        }

	}
}

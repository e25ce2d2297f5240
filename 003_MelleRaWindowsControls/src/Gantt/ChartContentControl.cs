/*
 * A ContentControl that adds one bindable boolean, ToggleVisibilityForVirtualizationSetting, and
 * no behavior of its own around it.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt
{
	public class ChartContentControl : ContentControl
	{
		/// <summary>
		/// The value is true until something sets or binds it.
		/// </summary>
		public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
			DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", typeof(bool),
			typeof(ChartContentControl), new PropertyMetadata(true));
		public bool ToggleVisibilityForVirtualizationSetting
		{
			get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
			set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
		}
	}
}

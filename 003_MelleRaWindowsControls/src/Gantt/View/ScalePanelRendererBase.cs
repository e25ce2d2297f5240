/*
 * An ItemsControl whose items are header definitions and which pushes its view start, view end and
 * base unit width down to each of them. One callback forwards a change of any of the three
 * properties to OnUpdatedScaleTime, which writes the new value onto every item.
 * PrepareContainerForItemOverride copies all three current values when an item's container is
 * prepared, so items added after a change start out in sync.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.View
{
	public class ScalePanelRendererBase : ItemsControl
	{
		public static readonly DependencyProperty BaseTimeUnitWidthProperty =
			DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(ScalePanelRendererBase),
			new PropertyMetadata(25.0, PropertyChangedCallback));
		public double BaseTimeUnitWidth
		{
			get { return (double)GetValue(BaseTimeUnitWidthProperty); }
			set { SetValue(BaseTimeUnitWidthProperty, value); }
		}

		/// <summary>
		/// The default is the UTC time when the type was initialized, fixed from then on, not the
		/// time of each read.
		/// </summary>
		public static readonly DependencyProperty ViewStartTimeProperty =
			DependencyProperty.Register("ViewStartTime", typeof(DateTime), typeof(ScalePanelRendererBase),
			new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));
		public DateTime ViewStartTime
		{
			get { return (DateTime)GetValue(ViewStartTimeProperty); }
			set { SetValue(ViewStartTimeProperty, value); }
		}

		public static readonly DependencyProperty ViewEndTimeProperty =
			DependencyProperty.Register("ViewEndTime", typeof(DateTime), typeof(ScalePanelRendererBase),
			new PropertyMetadata(DateTime.UtcNow, PropertyChangedCallback));
		public DateTime ViewEndTime
		{
			get { return (DateTime)GetValue(ViewEndTimeProperty); }
			set { SetValue(ViewEndTimeProperty, value); }
		}

		/// <summary>
		/// Registered for all three properties; the new value is passed on unchanged, and d is
		/// assumed to be a ScalePanelRendererBase.
		/// </summary>
		internal static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ScalePanelRendererBase pr = (d as ScalePanelRendererBase);
			pr.OnUpdatedScaleTime(e.Property, e.NewValue);
		}

		/// <summary>
		/// Each item is cast directly to TimeScaleHeaderDefinition, so any other item type throws
		/// InvalidCastException here; changes to other properties do nothing.
		/// </summary>
		public virtual void OnUpdatedScaleTime(DependencyProperty prop, object newValue)
		{
			TimeScaleHeaderDefinition def;

			if (prop == ViewStartTimeProperty)
			{
				foreach (var row in Items)
				{
					def = (TimeScaleHeaderDefinition)row;
					def.SetValue(TimeScaleHeaderDefinition.StartTimeProperty, newValue);
				}			
			}
			else if (prop == ViewEndTimeProperty)
			{
				foreach (var row in Items)
				{
					def = (TimeScaleHeaderDefinition)row;
					def.SetValue(TimeScaleHeaderDefinition.EndTimeProperty, newValue);
				}
			}
			else if (prop == BaseTimeUnitWidthProperty)
			{
				foreach (var row in Items)
				{
					def = (TimeScaleHeaderDefinition)row;
					def.SetValue(TimeScaleHeaderDefinition.BaseTimeUnitWidthProperty, newValue);
				}
			}
		}

		/// <summary>
		/// Runs as each item's container is prepared, so an item picks up the current start, end
		/// and width even if it missed earlier change notifications.
		/// </summary>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			((TimeScaleHeaderDefinition)item).SetValue(TimeScaleHeaderDefinition.StartTimeProperty, ViewStartTime);
			((TimeScaleHeaderDefinition)item).SetValue(TimeScaleHeaderDefinition.EndTimeProperty, ViewEndTime);
			((TimeScaleHeaderDefinition)item).SetValue(TimeScaleHeaderDefinition.BaseTimeUnitWidthProperty, BaseTimeUnitWidth);
		}
	}
}

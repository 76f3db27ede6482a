/*
 * Code-behind for a modal real-time dialog that binds to its presenter's view model and keeps its
 * layout between openings. Before the window is shown, it restores from the shared AppSettings the
 * window size, the weights of two grid rows and the group control's four pane sizes. On Closing it
 * writes the same values back. The Clear button unchecks everything in the group control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garlatix;
using lordaTra.Data;
using lordaTra.Properties;
using lordaTra.Setting;
using lordaTra.UI.Common;
using lordaTra.UI.Option;


namespace lordaTra.UI.RealTime
{
	public partial class RealTimeDialog : Dialog
	{
		private RealTimePresenter _presenter;

		public RealTimeDialog()
		{
			// The presenter and DataContext are set before InitializeComponent, so bindings
			// created while the XAML loads already find the view model.
			_presenter = new RealTimePresenter(this);
			DataContext = _presenter.ViewModel;
			InitializeComponent();
		}

		/// <summary>
		/// This hides Window.ShowDialog rather than overriding it, so the saved layout is applied
		/// only when callers use this overload.
		/// </summary>
		public new bool? ShowDialog(Window owner)
		{
			Owner = owner;
			LoadWindowSize();
			return ShowDialog();
		}

		private void LoadWindowSize()
		{
			AppSettings appSettings = SettingsManager.Instance.AppSettings;
			Size? realTimeWindowSize = appSettings.RealTimeWindowSize;
			if (realTimeWindowSize.HasValue)
			{
				base.Width = realTimeWindowSize.Value.Width;
				base.Height = realTimeWindowSize.Value.Height;
			}
			// Each pair is applied only when both values are stored. The numbers become star
			// weights, so 300 and 100 give the top row three quarters of the height.
			if (appSettings.RT_TopAreaHeight.HasValue && appSettings.RT_BottomAreaHeight.HasValue)
			{
				TopAreaRow.Height = new GridLength(appSettings.RT_TopAreaHeight.Value, GridUnitType.Star);
				BottomAreaRow.Height = new GridLength(appSettings.RT_BottomAreaHeight.Value, GridUnitType.Star);
			}
			if (appSettings.RT_ChildTopAreaHeight.HasValue && appSettings.RT_ChildBottomAreaHeight.HasValue)
			{
				GroupControl.TopAreaHeight = appSettings.RT_ChildTopAreaHeight.Value;
				GroupControl.BottomAreaHeight = appSettings.RT_ChildBottomAreaHeight.Value;
			}
			if (appSettings.RT_ChildLeftAreaWidth.HasValue && appSettings.RT_ChildRightAreaWidth.HasValue)
			{
				GroupControl.LeftAreaWidth = appSettings.RT_ChildLeftAreaWidth.Value;
				GroupControl.RightAreaWidth = appSettings.RT_ChildRightAreaWidth.Value;
			}
		}

		private void SaveWindowSize()
		{
			AppSettings appSettings = SettingsManager.Instance.AppSettings;
			appSettings.RealTimeWindowSize = new Size(base.Width, base.Height);
			// Only the number is kept, and LoadWindowSize reads it back as a star weight.
			appSettings.RT_TopAreaHeight = TopAreaRow.Height.Value;
			appSettings.RT_BottomAreaHeight = BottomAreaRow.Height.Value;
			appSettings.RT_ChildTopAreaHeight = GroupControl.TopAreaHeight;
			appSettings.RT_ChildBottomAreaHeight = GroupControl.BottomAreaHeight;
			appSettings.RT_ChildLeftAreaWidth = GroupControl.LeftAreaWidth;
			appSettings.RT_ChildRightAreaWidth = GroupControl.RightAreaWidth;
		}

		private void Button_Clear_Click(object sender, RoutedEventArgs e)
		{
			GroupControl.RemoveAllCheck();
		}

		private void Dialog_Closing(object sender, CancelEventArgs e)
		{
			SaveWindowSize();
		}
	}
}

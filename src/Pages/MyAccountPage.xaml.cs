using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Interfaces;
using PanaceaLib.Services;

namespace Panacea.Pages
{
	/// <summary>
	/// Interaction logic for MyAccountPage.xaml
	/// </summary>
	[Animatable]
	public partial class MyAccountPage : PanaceaPage, IDoesNotAcceptKeyboard
	{
		/// <summary>
		///     Visibility of the services section
		/// </summary>
		public System.Windows.Visibility ServicesVisible
		{
			get { return (System.Windows.Visibility)GetValue(ServicesVisibleProperty); }
			set { SetValue(ServicesVisibleProperty, value); }
		}

		/// <summary>
		///     The dependency property for the visibility of the services section.
		/// </summary>
		public static readonly DependencyProperty ServicesVisibleProperty =
			DependencyProperty.Register("ServicesVisible", typeof(System.Windows.Visibility), typeof(MyAccountPage),
				new PropertyMetadata(System.Windows.Visibility.Collapsed));

		public MyAccountPage()
		{
			InitializeComponent();
			DataContext = Host.User;
		}

		private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
		{
			Host.ShowPage(new UpdateAccountPage(), true);
		}

		private void Hyperlink2_OnClick(object sender, RoutedEventArgs e)
		{
			Host.ShowPage(new UpdateUserCredentials(), true);
		}

		private void Hyperlink3_OnClick(object sender, RoutedEventArgs e)
		{
			IPopup p = null;
			Controls.Popups.PasswordRequestPopup pp = new Controls.Popups.PasswordRequestPopup();
			EventHandler handler = null;
			handler = (o, a) =>
			{
				Host.ThemeManager.HidePopup(p);
				pp.Done -= handler;
			};
			pp.Done += handler;
			p = Host.ThemeManager.ShowPopup(pp, null, PopupType.WithBlockingBackground, true, true);
		}

		private async void gotocapture_Click(object sender, RoutedEventArgs e)
		{
			await Host.LogoutUser(false);
		}

		[SuppressMessage("ReSharper", "UnusedParameter.Local")]
		private async void MyAccountPage_OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				var res = await ((ServerCommunicator)Host.HospitalServer).GetObject<List<Service>>("billing/get_user_services/");
				if (res.Success) Host.User.Services = res.Result;
			}
			catch
			{
			}

			if (Host.User.ActiveServices != null)
				ServicesVisible = (Host.User.ActiveServices.Count > 0)
					? System.Windows.Visibility.Collapsed
					: System.Windows.Visibility.Visible;
			else
				ServicesVisible = System.Windows.Visibility.Visible;

			try
			{
				var res = await ((ServerCommunicator)Host.HospitalServer).GetObject<List<Ledger>>("billing/get_payment_history/");
				if (res.Success)
				{
					var result = res.Result;

					foreach (var ledger in result)
					{
						if (ledger.PackageItem == null)
							ledger.PackageItem = new Package
							{
								Name = string.Join(", ", ledger.Services.Select(s => s.Name).ToList())
							};
					}

					PurchaseHistory.ItemsSource = result.OrderByDescending(a => a.Timestamp);
				}
			}
			catch
			{
			}
		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			Host.ShowPage(new ServiceWizard(), false);
		}

		private void RefundButton_OnClick(object sender, RoutedEventArgs e)
		{
			Host.ShowPage(new RefundRequestPage(), false);
		}
	}
}

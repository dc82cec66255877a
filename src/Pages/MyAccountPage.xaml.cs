/*
 * Shows the current user's account, opens the pages for editing the account, credentials, services
 * and refunds, and shows a password popup. When the page loads it asks the hospital server for the
 * user's services and then for their payment history. It sets the services section's visibility
 * and lists the payments newest first. If either request throws, the error is swallowed so the
 * page still shows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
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
		public Visibility ServicesVisible
		{
			get { return (Visibility)GetValue(ServicesVisibleProperty); }
			set { SetValue(ServicesVisibleProperty, value); }
		}

		/// <summary>
		///     The dependency property for the visibility of the services section.
		/// </summary>
		public static readonly DependencyProperty ServicesVisibleProperty =
			DependencyProperty.Register("ServicesVisible", typeof(Visibility), typeof(MyAccountPage),
				new PropertyMetadata(Visibility.Collapsed));

		public MyAccountPage()
		{
			InitializeComponent();
			// XAML bindings on this page read their values from the current user object.
			DataContext = Host.User;
		}

		private void UpdateAccount_OnClick(object sender, RoutedEventArgs e)
		{
			Host.ShowPage(new UpdateAccountPage(), true);
		}

		private void UpdateCredentials_OnClick(object sender, RoutedEventArgs e)
		{
			Host.ShowPage(new UpdateUserCredentials(), true);
		}

		private void ChangePassword_OnClick(object sender, RoutedEventArgs e)
		{
			// The popup is declared before the handler so the lambda can hide it; it is assigned
			// only once ShowPopup returns.
			IPopup popup = null;
			var passwordRequest = new Controls.Popups.PasswordRequestPopup();
			EventHandler handler = null;
			// The handler unsubscribes itself, so each popup is hidden once and the page keeps no
			// handler on a finished popup.
			handler = (o, a) =>
			{
				Host.ThemeManager.HidePopup(popup);
				passwordRequest.Done -= handler;
			};
			passwordRequest.Done += handler;
			popup = Host.ThemeManager.ShowPopup(passwordRequest, null, PopupType.WithBlockingBackground, true, true);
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
				var res = await Host.HospitalServer.GetObject<List<Service>>("billing/get_user_services/");
				if (res.Success) Host.User.Services = res.Result;
			}
			catch
			{
			}

			// The services section is shown when the active list is null or empty, and collapsed
			// when it has any entries.
			if (Host.User.ActiveServices != null)
				ServicesVisible = (Host.User.ActiveServices.Count > 0)
					? Visibility.Collapsed
					: Visibility.Visible;
			else
				ServicesVisible = Visibility.Visible;

			try
			{
				var res = await Host.HospitalServer.GetObject<List<Ledger>>("billing/get_payment_history/");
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

					// Sorting by Timestamp descending puts the newest payment first.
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

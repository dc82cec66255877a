/*
 * Runs a purchase wizard for services and packages over four tabs: 0 is the selection, 1 is login
 * or registration, 2 is an embedded browser showing the payment form, and 3 is the result.
 * Checkout sends a user with no ID to the login tab. Otherwise it checks for services the user
 * already owns and then posts the purchase form into the browser. A "services_changed" web socket
 * message refreshes the user's services and moves to the result tab. While the page is loaded, the
 * host's Back event steps back through the tabs. Unloading detaches every handler and disposes the
 * browser and its host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Panacea.Pages.Popups;
using PanaceaLib;
using PanaceaLib.ConfiguratorConnection.Apps;
using PanaceaLib.Controls;
using PanaceaLib.Controls.Popups;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Multilinguality;
using PanaceaLib.Services;
using PanaceaLib.WebBrowser.Windows;

namespace Panacea.Pages
{
	public partial class ServiceWizard : PanaceaPage
	{
		/// <summary>
		/// Optional callback that Button_Click runs in place of going home.
		/// </summary>
		private readonly Action _action;
		private readonly PanaceaLib.WebBrowser.Windows.Forms.WebBrowserEx _webbrowser = new PanaceaLib.WebBrowser.Windows.Forms.WebBrowserEx();
		private readonly Action<BuyServiceMessage> _onWebSocketMessage;
		/// <summary>
		/// Set only when login or registration happens on this page. A user who was already logged
		/// in is asked to confirm who they are before checkout.
		/// </summary>
		private bool _gotUserHere;

		public ServiceWizard()
		{
			InitializeComponent();
			// Kept in a field so the same delegate instance can be removed in
			// UserControl_Unloaded. Errors while refreshing services are swallowed, so the result
			// tab still appears. A message with null Data shows the cancelled panel.
			_onWebSocketMessage = message => Dispatcher.Invoke(async () =>
			{
				Host.Back -= Host_Back;
				try
				{
					var serv = await Host.HospitalServer.GetObject<List<Service>>("billing/get_user_services/");
					if (serv.Success)
					{
						Host.User.Services = serv.Result;
					}
				}
				catch
				{
				}
				tabs.SelectedIndex = 3;
				if (message.Data == null)
				{
					success.Visibility = Visibility.Hidden;
					cancelled.Visibility = Visibility.Visible;
				}
				else
				{
					success.Visibility = Visibility.Visible;
					cancelled.Visibility = Visibility.Hidden;
				}
			});
		}

		public ServiceWizard(Action action) : this()
		{
			_action = action;
		}

		private void CheckUserService(Action continuation)
		{
			// Without a logged-in user nothing happens, and the continuation is not run.
			if (Host.User.ID == null) return;
			try
			{
				var p = services.GetSelectedPackage();
				var selectedServices = services.GetSelectedServices();
				// A user service counts as owned when it has the same Plugin, is unexpired or has
				// RestDuration -1, and has Quantity above 0 or equal to -1. For example, a service
				// with RestDuration -1 but Quantity 0 does not count.
				Func<Service, Func<Service, bool>> filter = serv => s =>
																	(s.Plugin == serv.Plugin) &&
																	((s.ExpirationDate > DateTime.Now) || (s.RestDuration == -1)) &&
																	((s.Quantity > 0) || (s.Quantity == -1));
				// The selected package's services take priority over individually selected
				// services.
				var gotServices = (p?.Services.Select(s => s.Service).ToList() ?? selectedServices);
				var alreadyOwned = new List<Service>();
				foreach (var s in gotServices)
				{
					var isOwned = filter(s);
					if (Host.User.Services.Any(isOwned))
					{
						// The same owned service can be added more than once when several
						// selections share a plugin. The popup removes duplicates by Name.
						alreadyOwned.AddRange(Host.User.Services.Where(isOwned));
					}
				}
				if (alreadyOwned.Count > 0)
				{
					ShowAlreadyOwnedPopup(alreadyOwned, continuation);
				}
				else
				{
					continuation();
				}
			}
			catch
			{
				// Any exception skips the ownership check, and checkout continues.
				continuation?.Invoke();
			}
		}

		private void ShowAlreadyOwnedPopup(IEnumerable<Service> owned, Action continuation)
		{
			var pop = new AlreadyOwnedServicePopup
			{
				Services = owned.DistinctBy(s => s.Name).ToList()
			};
			// Only Continue proceeds to payment. Cancel, or closing the popup, returns to the
			// selection tab.
			pop.Continue += (oo, ee) =>
			{
				Host.ThemeManager.HidePopup(pop);
				continuation?.Invoke();
			};
			pop.Cancel += (oo, ee) =>
			{
				Host.ThemeManager.HidePopup(pop);
				tabs.SelectedIndex = 0;
			};
			Host.ThemeManager.ShowPopup(pop, "", PopupType.AcceptOnly, true)
				.Closed += (oo, ee) =>
				{
					Host.ThemeManager.HidePopup(pop);
					tabs.SelectedIndex = 0;
				};
		}

		private void GotUser()
		{
			_gotUserHere = true;
			if (services.HasSelectedAnything)
			{
				CheckUserService(() =>
				{
					tabs.SelectedIndex = 2;
					OpenWebBrowser();
				});
			}
			else
			{
				tabs.SelectedIndex = 0;
			}
		}

		
		private void registerControl_LoginRequested(object sender, EventArgs e)
		{
			loginControl.Visibility = Visibility.Visible;
			forgotPasswordControl.Visibility = Visibility.Collapsed;
			registerControl.Visibility = Visibility.Collapsed;
			loginControl.FocusFirstElement();
		}

		private void loginControl_RegistrationRequested(object sender, EventArgs e)
		{
			forgotPasswordControl.Visibility = Visibility.Collapsed;
			loginControl.Visibility = Visibility.Collapsed;
			registerControl.Visibility = Visibility.Visible;
		}

		private void loginControl_LoggedIn(object sender, EventArgs e)
		{
			GotUser();
		}

		/// <summary>
		/// Builds a form-urlencoded POST body and navigates the browser to buy_package or
		/// buy_services. It then listens for the purchase outcome over the web socket.
		/// </summary>
		private void OpenWebBrowser()
		{
			wfh.Child = _webbrowser;
			_webbrowser.Navigating += _webbrowser_Navigating;
			_webbrowser.InputElementGotFocus += _webbrowser_InputElementGotFocus;
			_webbrowser.InputElementLostFocus += _webbrowser_InputElementLostFocus;
			_webbrowser.Navigated += _webbrowser_Navigated;
			_webbrowser.NewWindow += _webbrowser_NewWindow;
			var p = services.GetSelectedPackage();
			var serv = services.GetSelectedServices();
			byte[] buffer;
			string url;
			string post = null;
			// The en-US culture makes the amount use a dot as the decimal separator. For example,
			// a price of 12.5 per day over 3 days gives "37.50".
			var usCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
			if (p != null)
			{
				if (p.IsPricePerDay)
				{
					var duration = services.GetDuration();
					post = $"user={Host.User.ID}&packageID={p.Id}&amountWithTaxes={(p.TotalPrice * duration).ToString("#0.00", usCulture)}&transactionType=purchase&method=cash";
					post += "&duration=" + duration;
					url = Host.HospitalServer.RelativeToAbsoluteFromServer($"api/{Utils.GetMacAddress()}/test/{Host.User.ID}/billing/buy_package/");
				}
				else
				{
					post = $"user={Host.User.ID}&packageID={p.Id}&amountWithTaxes={p.TotalPrice.ToString("#0.00", usCulture)}&transactionType=purchase&method=cash";
					url = Host.HospitalServer.RelativeToAbsoluteFromServer($"api/{Utils.GetMacAddress()}/test/{Host.User.ID}/billing/buy_package/");
				}
			}
			else
			{
				// Without a package, the first selected service alone decides per-day pricing for
				// all of them, so the list must not be empty. For example, services at 2.00 and
				// 3.50 per day over 4 days give
				// amountWithTaxes=22.00&serviceIDs[0]=…&serviceIDs[1]=…&duration=4.
				if (serv[0].IsPricePerDay)
				{
					var duration = services.GetDuration();
					post = $"user={Host.User.ID}&amountWithTaxes={serv.Sum(s => s.TotalPrice * duration).ToString("#0.00", usCulture)}&transactionType=purchase&method=cash";
					for (var i = 0; i < serv.Count; i++)
					{
						post += "&serviceIDs[" + i + "]=" + serv[i].Id;
					}
					post += "&duration=" + services.GetDuration();
					url = Host.HospitalServer.RelativeToAbsoluteFromServer($"api/{Utils.GetMacAddress()}/test/{Host.User.ID}/billing/buy_services/");
				}
				else
				{
					post = $"user={Host.User.ID}&amountWithTaxes={serv.Sum(s => s.TotalPrice).ToString("#0.00", usCulture)}&transactionType=purchase&method=cash";
					for (var i = 0; i < serv.Count; i++)
					{
						post += "&serviceIDs[" + i + "]=" + serv[i].Id;
					}
					url = Host.HospitalServer.RelativeToAbsoluteFromServer($"api/{Utils.GetMacAddress()}/test/{Host.User.ID}/billing/buy_services/");
				}
			}
			buffer = System.Text.Encoding.UTF8.GetBytes(post);
			_webbrowser.Navigate(url, null, buffer, "Content-Type: application/x-www-form-urlencoded");

			// Removed again in UserControl_Unloaded.
			Host.WebSocketCommunicator.On("services_changed", _onWebSocketMessage);
		}

		private void _webbrowser_NewWindow(object sender, PanaceaLib.WebBrowser.Windows.WebBrowser.WebBrowserNewWindowEventArgs e)
		{
			// Pop-up windows are cancelled and loaded in the same embedded browser instead.
			e.Cancel = true;
			_webbrowser.Navigate(e.Url);
		}

		private void _webbrowser_Navigated(object sender, PanaceaLib.WebBrowser.Windows.WebBrowser.WebBrowserNavigatedEventArgs e)
		{
			wfh.Visibility = Visibility.Visible;
		}

		private void _webbrowser_InputElementLostFocus(object sender, EventArgs e)
		{
			Host.ThemeManager.HideKeyboard();
		}

		private void _webbrowser_InputElementGotFocus(object sender, string e)
		{
			// Inputs of type "text" get the standard keyboard, and every other type gets the
			// numeric one.
			Host.ThemeManager.ShowKeyboard(e == "text" ? KeyboardTypes.Standard : KeyboardTypes.Numeric);
		}

		private void _webbrowser_Navigating(object sender, PanaceaLib.WebBrowser.Windows.WebBrowser.WebBrowserNavigatingEventArgs e)
		{
			try
			{
				// Navigations to about: and javascript: leave the browser visible. Any other
				// navigation hides the host until _webbrowser_Navigated shows it again. Exceptions
				// here are ignored.
				if (e.Url.ToString().StartsWith("about:") || e.Url.ToString().StartsWith("javascript:")) return;
				wfh.Visibility = Visibility.Collapsed;
			}
			catch
			{
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (_action == null)
				Host.GoHome();
			else
			{
				_action();
			}
		}

		private void BackToSelection_Click(object sender, RoutedEventArgs e)
		{
			tabs.SelectedIndex = 0;
		}

		private void LoginControl_OnRecoverPasswordRequested(object sender, EventArgs e)
		{
			registerControl.Visibility = Visibility.Collapsed;
			loginControl.Visibility = Visibility.Collapsed;
			forgotPasswordControl.Visibility = Visibility.Visible;
			forgotPasswordControl.FocusFirstElement();
		}

		private void ServiceWizard_OnLoaded(object sender, RoutedEventArgs e)
		{
			services.LoadPackages();
			Host.Back += Host_Back;
		}

		/// <summary>
		/// On any tab after 0, cancels the host navigation and steps back one tab. From tab 2 with
		/// a logged-in user it skips the login tab. For example, 3 goes to 2, 2 with a user goes to
		/// 0, and 1 goes to 0.
		/// </summary>
		private void Host_Back(object sender, BeforeNavigateEventArgs e)
		{
			if (tabs.SelectedIndex > 0)
			{
				e.Cancel = true;
				if (Host.User.ID != null && tabs.SelectedIndex == 2)
				{
					tabs.SelectedIndex -= 2;
				}
				else
				{
					tabs.SelectedIndex--;
				}
			}
		}

		private void services_Checkout(object sender, EventArgs e)
		{
			if (services.HasSelectedAnything)
			{
				if (Host.User.ID == null)
				{
					tabs.SelectedIndex = 1;
				}
				else
				{
					// A user who logged in on this page skips the confirmation popup.
					if (_gotUserHere) CheckUserService(() =>
					{
						tabs.SelectedIndex = 2;
						OpenWebBrowser();
					});
					else
					{
						var pop = new UserConfirmationPopup();
						pop.Confirm += async (oo, ee) =>
						{
							Host.ThemeManager.HidePopup(pop);
							// If the user confirms, checkout proceeds. Otherwise the user is
							// logged out and checkout runs again, which sends them to the login
							// tab when User.ID is null.
							if (ee)
								CheckUserService(() =>
								{
									tabs.SelectedIndex = 2;
									OpenWebBrowser();
								});
							else
							{
								await Host.LogoutUser();
								services_Checkout(sender, e);
							}
						};
						Host.ThemeManager.ShowPopup(pop);
					}
				}
			}
			else
			{
				var tb = new TextBlock
				{
					Text = new Translator("core").Translate("You must select at least 1 Package or Service in order to continue."),
					Margin = new Thickness(30)
				};
				// If the font size resource is missing or not a double, the default size is kept.
				try
				{
					// ReSharper disable once PossibleInvalidCastException
					tb.FontSize = (double)Application.Current.Resources["FontSize-Large"];
				}
				catch
				{
				}
				Host.ThemeManager.ShowPopup(tb);
			}
		}

		/// <summary>
		/// The browser and its host are disposed here, so the page cannot show the payment form
		/// again after unloading.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			Host.Back -= Host_Back;
			_webbrowser.Navigating -= _webbrowser_Navigating;
			_webbrowser.InputElementGotFocus -= _webbrowser_InputElementGotFocus;
			_webbrowser.InputElementLostFocus -= _webbrowser_InputElementLostFocus;
			_webbrowser.Navigated -= _webbrowser_Navigated;
			_webbrowser.NewWindow -= _webbrowser_NewWindow;
			wfh.Child = null;
			_webbrowser.Dispose();
			wfh.Dispose();
			Host.WebSocketCommunicator.Remove("services_changed", _onWebSocketMessage);
		}

		private void RegisterControl_OnRegistered(object sender, EventArgs e)
		{
			GotUser();
		}

		private void Services_OnNoServices(object sender, EventArgs e)
		{
			// Runs on the UI thread, shows the notice and then navigates back away from the
			// wizard.
			Dispatcher.Invoke(
				() =>
				{
					Host.ThemeManager.ShowPopup(new SimpleContentForPopup { Text = "All services are free!." }, null, PopupType.None);
					Host.GoBack();
				});
		}
	}
}

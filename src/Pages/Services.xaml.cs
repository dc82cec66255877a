/*
 * Drives a WPF page where the user picks one billing package or stand-alone services and sees a
 * running total. LoadPackages fetches packages and services from the hospital server and removes
 * duplicate Ids. It wires change handlers that keep package choices exclusive, hands the lists to
 * child controls and raises NoServices when there is nothing to show. packagesLimited_Click edits
 * the SelectedItems cart, then recomputes HasSelectedPerDay, Sum and the total panel; moving the
 * days slider recomputes Sum too. Checkout lets the owner read the result through
 * GetSelectedPackage, GetSelectedServices and GetDuration, which rely on LoadPackages having
 * filled the lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Panacea.Controls.Services;
using Panacea.ServerResponseModels;
using PanaceaLib;
using PanaceaLib.Services;

namespace Panacea.Pages
{
    /// <summary>
    /// Interaction logic for Services.xaml
    /// </summary>
    public partial class Services : PanaceaLib.Controls.PanaceaPage
    {
        /// <summary>
        /// Both lists stay null until LoadPackages gets a successful response, so readers must run
        /// after it.
        /// </summary>
        public List<Package> packages;
        public List<Service> services;

        public static readonly DependencyProperty HasPackagesProperty =
            DependencyProperty.Register("HasPackages", typeof(bool), typeof(Services), new PropertyMetadata(default(bool)));

        public bool HasPackages
        {
            get { return (bool)GetValue(HasPackagesProperty); }
            set { SetValue(HasPackagesProperty, value); }
        } 
        public static readonly DependencyProperty HasServicesProperty =
            DependencyProperty.Register("HasServices", typeof(bool), typeof(Services), new PropertyMetadata(default(bool)));

        public bool HasServices
        {
            get { return (bool)GetValue(HasServicesProperty); }
            set { SetValue(HasServicesProperty, value); }
        } 
        /// <summary>
        /// True when every cart item is priced per day, which includes an empty cart since All is
        /// true on no items.
        /// </summary>
        public static readonly DependencyProperty HasSelectedPerDayProperty =
            DependencyProperty.Register("HasSelectedPerDay", typeof(bool), typeof(Services), new PropertyMetadata(default(bool)));

        public bool HasSelectedPerDay
        {
            get { return (bool)GetValue(HasSelectedPerDayProperty); }
            set { SetValue(HasSelectedPerDayProperty, value); }
        }
        /// <summary>
        /// Cart total kept by UpdateSum; a per-day cart is multiplied by the slider's day count.
        /// </summary>
        public static readonly DependencyProperty SumProperty =
            DependencyProperty.Register("Sum", typeof(double), typeof(Services), new PropertyMetadata(default(double)));

        public double Sum
        {
            get { return (double)GetValue(SumProperty); }
            set { SetValue(SumProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(AsyncObservableCollection<Service>), typeof(Services), new PropertyMetadata(default(AsyncObservableCollection<Service>)));

        public AsyncObservableCollection<Service> SelectedItems
        {
            get { return (AsyncObservableCollection<Service>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }
        public Services()
        {
            InitializeComponent();
            // The registered default is null, so each page gets its own cart collection here
            // before any click handler uses it.
            SelectedItems = new AsyncObservableCollection<Service>();
        }

        public Package GetSelectedPackage()
        {
            // The handlers wired in LoadPackages keep at most one package checked, so the first
            // checked one is the selection; the result is null when none is checked.
            return packages.FirstOrDefault(p => p.IsChecked);
        }
        public List<Service> GetSelectedServices()
        {
            // Returns null rather than an empty list when no service is checked.
            if (services.Any(p => p.IsChecked))
            {
                return services.Where(p => p.IsChecked).ToList();
            }
            return null;
        }

        public double GetDuration()
        {
            // The same slider value is the day multiplier used by UpdateSum.
            return DaysSlider.Value;
        }
        public event EventHandler NoServices;
        /// <summary>
        /// Being async void, it cannot be awaited; failures are reported only through NoServices.
        /// </summary>
        public async void LoadPackages()
        {
            // Skipped in the designer so design view makes no server request.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                try
                {
                    var data = await Host.HospitalServer.GetObject<GetServicesAndPackagesResponse>("billing/get_services_and_packages/",
                        null, null, true);
                    if (data.Success)
                    {
                        var spData = data.Result;
                        // DistinctBy keeps the first package for each Id and drops later repeats.
                        packages = spData.Packages.Billing.BillingPackages.DistinctBy(s => s.Id).ToList();
                        // Services come only from stand-alone packages, flattened and deduplicated
                        // by Id; with no stand-alone package the list is empty.
                        services =
                            (spData.Packages.Billing.BillingPackages.Any(p => p.StandAlone)
                                ? spData.Packages.Billing.BillingPackages.Where(p => p.StandAlone).SelectMany(p => p.Services).Select(p => p.Service).DistinctBy(s => s.Id)
                                : new List<Service>()).
                            ToList();
                        
                        HasPackages = packages.Count > 0;
                        HasServices = services.Count > 0;

                        // With nothing to offer, NoServices fires and no handlers or child
                        // controls are set up.
                        if (packages.Count == 0 && services.Count == 0)
                        {
                            NoServices?.Invoke(null, null);
                            return;
                        }
                        // Without packages the page opens on tab 1, the tab SwitchTab pairs with
                        // ServicesText.
                        if (packages.Count == 0)
                            limitedTabs.SelectedIndex = 1;
                        foreach (var package in packages)
                        {
                            package.PropertyChanged += (s, args) =>
                            {
                                // Checking one package unchecks every other, keeping at most one
                                // checked; the IsChecked test stops the resulting change events
                                // from cascading.
                                if (args.PropertyName == "IsChecked" && (s as Package).IsChecked)
                                {
                                    foreach (var p in packages)
                                    {
                                        if (p != s)
                                            p.IsChecked = false;
                                    }
                                }
                            };
                            package.VisiblePrice = package.TotalPrice;
                            package.IsMore = false;
                        }
                        foreach (var service in services)
                        {
                            service.PropertyChanged += (s, args) =>
                            {
                                // Checking a service unchecks all packages, so a package and
                                // services are not left checked together.
                                if (args.PropertyName == "IsChecked" && (s as Service).IsChecked)
                                {
                                    foreach (var p in packages)
                                    {
                                        p.IsChecked = false;
                                    }
                                }
                            };
                            service.VisiblePrice = service.TotalPrice;
                        }
                        servicesControl.Services = services;
                        packagesControl.Packages = packages;
                    }
                    else
                    {
                        // An unsuccessful response and any thrown exception both end in NoServices
                        // with a null sender.
                        NoServices?.Invoke(null, null);

                    }
                }
                catch (Exception ex)
                {
                    NoServices?.Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// Handles a click whose sender is the clicked item, a Package or a Service; any other
        /// sender is ignored.
        /// </summary>
        private void packagesLimited_Click(object sender, EventArgs e)
        {
            var item = sender as Service;
            if (item == null)
                return;
            // The services cancel button is the default; a Package click swaps it for the package
            // one.
            CancelButton.Visibility = Visibility.Hidden;
            CancelButtonServices.Visibility = Visibility.Visible;
            // A package replaces the whole cart: after clearing, the Contains test below fails and
            // the package is added as the only item.
            if (item is Package)
            {
                CancelButton.Visibility = Visibility.Visible;
                CancelButtonServices.Visibility = Visibility.Hidden;
                SelectedItems.Clear();
                packages.ForEach(lp => lp.IsChecked = false);
                services.ForEach(lp => lp.IsChecked = false);
                item.IsChecked = true;
            }
            else if (SelectedItems.Any(i => i is Package))
            {
                // Clicking a service while the cart holds a package also starts a fresh cart with
                // just that service.
                SelectedItems.Clear();
                packages.ForEach(lp => lp.IsChecked = false);
                services.ForEach(lp => lp.IsChecked = false);
                item.IsChecked = true;
            }
            // Clicking an item already in the cart removes it, so repeated clicks toggle it.
            if (SelectedItems.Contains(item))
            {
                SelectedItems.Remove(item);
                item.IsChecked = false;
                CartBox.IsOpen = SelectedItems.Count > 0;
                HasSelectedPerDay = SelectedItems.All(i=>i.IsPricePerDay);
                UpdateSum();
                // The total panel shows when any item is per day or more than one item is
                // selected.
                TotalPanel.Visibility = SelectedItems.Any(i => i.IsPricePerDay) || SelectedItems.Count > 1
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            else
            {
                // Mixing per-day and flat-priced items needs confirmation; for example, a cart
                // with one per-day service plus a click on a flat one shows the warning. Because
                // && binds before ||, mixing in either direction matches.
                if (item.IsPricePerDay && SelectedItems.Any(s => !s.IsPricePerDay) || !item.IsPricePerDay && SelectedItems.Any(s => s.IsPricePerDay))
                {
                    var warning = new Popups.ChangeServiceTypeWarning();
                    // Continue discards the old cart and keeps only the clicked item, then
                    // refreshes the same derived values as a normal add.
                    warning.Continue += (oo, ee) =>
                    {
                        Host.ThemeManager.HidePopup(warning);
                        SelectedItems.Clear();
                        packages.ForEach(lp => lp.IsChecked = false);
                        services.ForEach(lp => lp.IsChecked = false);
                        item.IsChecked = true;

                        SelectedItems.Add(item);
                        CartBox.IsOpen = SelectedItems.Count > 0;
                        HasSelectedPerDay = SelectedItems.All(i => i.IsPricePerDay);
                        UpdateSum();
                        TotalPanel.Visibility = SelectedItems.Any(i => i.IsPricePerDay) || SelectedItems.Count > 1
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                    };
                    // Cancel leaves the cart as it was and reopens it if it still has items.
                    warning.Cancel += (oo, ee) =>
                    {
                        Host.ThemeManager.HidePopup(warning);
                        item.IsChecked = false;
                        CartBox.IsOpen = SelectedItems.Count > 0;
                    };
                    CartBox.IsOpen = false;
                    Host.ThemeManager.ShowPopup(warning, type: PanaceaLib.Controls.Popups.PopupType.AlertNoCloseButton, disableParent: true).Closed +=
                        (oo, ee) =>
                        {
                            item.IsChecked = false;
                        };
                    // Nothing is added here; the popup handlers decide the outcome.
                    return;
                }
                // Normal add when the item matches the pricing type already in the cart.
                SelectedItems.Add(item);
                CartBox.IsOpen = SelectedItems.Count > 0;
                HasSelectedPerDay = SelectedItems.All(i => i.IsPricePerDay);
                UpdateSum();
                TotalPanel.Visibility = SelectedItems.Any(i => i.IsPricePerDay) || SelectedItems.Count > 1
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        public bool HasSelectedAnything
        {
            get
            {
                // Null checks let this run before LoadPackages has filled the lists, returning
                // false then.
                if (packages != null && packages.Any(p => p.IsChecked))
                {
                    return true;
                }
                if (services != null && services.Any(s => s.IsChecked))
                    return true;
                return false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty cart never opens; otherwise the button toggles it.
            if (SelectedItems.Count == 0)
                return;
            CartBox.IsOpen = !CartBox.IsOpen;
        }

        public event EventHandler Checkout;
        private void CheckoutButton_Click(object sender, RoutedEventArgs e)
        {
            CartBox.IsOpen = false;
            // The owner reads the selection through the public getters when this fires.
            Checkout?.Invoke(this, null);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CartBox.IsOpen = false;
        }

        /// <summary>
        /// PackagesText goes with tab 0 and ServicesText with tab 1; each click flips to the other
        /// tab.
        /// </summary>
        private void SwitchTab_Click(object sender, RoutedEventArgs e)
        {
            if (limitedTabs.SelectedIndex == 1)
            {
                ServicesText.Visibility = Visibility.Hidden;
                PackagesText.Visibility = Visibility.Visible;
                limitedTabs.SelectedIndex = 0;
            }
            else
            {
                ServicesText.Visibility = Visibility.Visible;
                PackagesText.Visibility = Visibility.Hidden;
                limitedTabs.SelectedIndex = 1;

            }
        }

        /// <summary>
        /// For example, two per-day items priced 10 and 5 with the slider at 3 give 45; if any item
        /// is flat, prices are summed without days. An empty cart gives 0.
        /// </summary>
        private void UpdateSum()
        {
            if (SelectedItems == null)
                return;
            Sum = SelectedItems.All(i => i.IsPricePerDay)
                ? SelectedItems.Sum(i => i.TotalPrice * DaysSlider.Value)
                : SelectedItems.Sum(s => s.TotalPrice);
        }
        private void DaysSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateSum();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The remove button's Tag holds the cart item it belongs to.
            var item = (sender as Button).Tag as Service;
            SelectedItems.Remove(item);
            item.IsChecked = false;
            CartBox.IsOpen = SelectedItems.Count > 0;
        }

        private void ReqAssistanceButton_OnClick(object sender, RoutedEventArgs e)
        {
            CartBox.IsOpen = false;

            Host.ThemeManager.ShowPopup(new RequestAssistance(),
                type: PanaceaLib.Controls.Popups.PopupType.AlertNoCloseButton, disableParent: true);
        }
    }
}

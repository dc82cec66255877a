/*
 * Fetches the refund reasons, refund methods and payment history from the hospital server whenever
 * the page loads, and lists every entry that is not itself a refund, newest first. Reasons and
 * methods reach each row's combo boxes through the Fields dependency property. Each row's Refund
 * button carries its LedgerModel in Tag, and a click posts that row's edited values, along with
 * the administrator, to the refund endpoint. A popup then shows the result, and the whole page
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Multilinguality;
using PanaceaLib.Services;
using PanaceaLib.Controls.Popups;

namespace Panacea.Pages
{
    [Animatable]
    public partial class RefundPage
    {
        /// <summary>
        /// Administrator value handed over by the login page's Authenticated event; it is sent as
        /// "administrator" with every refund.
        /// </summary>
        private string _admin;

        /// <summary>
        /// Fields is a dependency property so that the row bindings through ElementName=MainControl
        /// update when the fields arrive after load; a plain property would not notify them.
        /// </summary>
        public static readonly DependencyProperty FieldsProperty = DependencyProperty.Register(
                "Fields", typeof(GetFieldsResult), typeof(RefundPage), new PropertyMetadata(default(GetFieldsResult)));

        public GetFieldsResult Fields
        {
            get { return (GetFieldsResult) GetValue(FieldsProperty); }
            set { SetValue(FieldsProperty, value); }
        }
        
        public RefundPage(string admin)
        {
            InitializeComponent();
            _admin = admin;
        }

        private async void RefundPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            await Host.Window.DoWhileBusy(async () =>
            {
                try
                {
                    // If this call fails, Fields stays null and the combo boxes stay empty, but
                    // the history below still loads.
                    var response = await Host.HospitalServer.GetObject<GetFieldsResult>(@"billing/get_refund_fields/");

                    if (response.Success)
                    {
                        Fields = response.Result;
                    }

                    var history = await Host.HospitalServer.GetObject<List<LedgerModel>>(@"billing/get_payment_history/");

                    if (history.Success)
                    {
                        var list = history.Result;
                        // Entries without a package get one named after their services, so the
                        // name column has text; services "TV" and "Phone" give "TV, Phone".
                        foreach (var ledgerModel in list.Where(a => a.PackageItem == null))
                        {
                            ledgerModel.PackageItem = new Package
                            {
                                Name = string.Join(", ", ledgerModel.Services
                                    .Select(s => s.Name).ToList())
                            };
                        }
                        // Refund entries are left out, so only purchases can be refunded; when
                        // nothing else remains, the list is cleared by setting ItemsSource to
                        // null.
                        if (list.Any(r => r.TransactionType != "refund"))
                            PurchaseHistory.ItemsSource = list.Where(r => r.TransactionType != "refund").OrderByDescending(a => a.Timestamp);
                        else
                            PurchaseHistory.ItemsSource = null;
                    }
                }
                catch
                {
                }
            });
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Opens the on-screen keyboard for each amount or notes box as the row template
            // creates it.
            Utils.ActivateKeyboard(sender as TextBox);
        }

        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            await Host.Window.DoWhileBusy(async () =>
            {
                try
                {
                    // Tag is bound to the whole row item, so this recovers the ledger entry with
                    // the values typed into that row's controls.
                    var ledger = (LedgerModel) ((Button) sender).Tag;

                    // The amount is formatted with invariant culture, so 5 becomes "5.00" and 0.5
                    // becomes "0.50" with a period on any terminal; the flag is sent as "true" or
                    // "false".
                    var response =
                        await Host.HospitalServer.GetObject<object>(
                            @"billing/refund_ledger/" + ledger.Id + "/", new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("administrator", _admin),
                                new KeyValuePair<string, string>("refundAmount", ledger.Amount.ToString("#0.00", CultureInfo.InvariantCulture)),
                                new KeyValuePair<string, string>("method", ledger.Method),
                                new KeyValuePair<string, string>("notes", ledger.Notes),
                                new KeyValuePair<string, string>("refundReason", ledger.Reason),
                                new KeyValuePair<string, string>("refundUserItemsRemoved", ledger.RefundUserItemsRemoved.ToString().ToLower()),
                            });

                    if(response.Success)
                    {
                        Host.ThemeManager.ShowPopup(new SimpleContentForPopup
                        {
                            Text = new Translator("core").Translate("Transaction completed.")
                        }, "", PopupType.Success);
                    }
                    else
                    {
                        // The server's error text is used as the translation key.
                        Host.ThemeManager.ShowPopup(new SimpleContentForPopup
                        {
                            Text = new Translator("core").Translate(response.Error)
                        }, "", PopupType.Error);
                    }

                    // Reloads the fields and history so the list reflects the refund, whether it
                    // succeeded or not.
                    RefundPage_OnLoaded(null, null);
                }
                catch
                {
                    // Any exception from the cast or the request shows this generic failure popup
                    // instead.
                    Host.ThemeManager.ShowPopup(new SimpleContentForPopup
                    {
                        Text = new Translator("core").Translate("Request failed. Try again later.")
                    }, "", PopupType.Error);
                }
            }); 
        }
    }

    /// <summary>
    /// A ledger entry extended with the refund inputs; DataMember names map to the server's JSON
    /// keys, and the row controls write back into these properties through their default two-way
    /// bindings.
    /// </summary>
    [DataContract]
    public class LedgerModel : Ledger
    {
        [DataMember(Name = "refundReason")]
        public string Reason { get; set; }
        [DataMember(Name = "amount")]
        public double Amount { get; set; }
        [DataMember(Name = "method")]
        public string Method { get; set; }
        [DataMember(Name = "notes")]
        public string Notes { get; set; }
        [DataMember(Name = "refundUserItemsRemoved")]
        public bool RefundUserItemsRemoved { get; set; }
    }

    /// <summary>
    /// Each dictionary maps a key to a display label; the combo boxes show Value and store Key into
    /// Reason or Method.
    /// </summary>
    [DataContract]
    public class GetFieldsResult
    {
        [DataMember(Name = "refundReasons")]
        public Dictionary<string, string> RefundReasons { get; set; }
        [DataMember(Name = "refundMethods")]
        public Dictionary<string, string> RefundMethods { get; set; }
    }
}

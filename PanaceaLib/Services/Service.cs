using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PanaceaLib.Services
{
    [DataContract]
    public class Service : PropertyChangedBase
    {
        private bool _isChecked;
        private double _visiblePrice;
        private bool _isMore;

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "plugin")]
        public string Plugin { get; set; }

        [DataMember(Name = "totalPrice")]
        public double TotalPrice { get; set; }

        [DataMember(Name = "isPricePerDay")]
        public bool IsPricePerDay { get; set; }

        [DataMember(Name = "expirationDate")]
        public DateTime ExpirationDate { get; set; }

        [DataMember(Name = "restDuration")]
        public int RestDuration { get; set; }

        [DataMember(Name = "quantity")]
        public int Quantity { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public double VisiblePrice
        {
            get { return _visiblePrice; }
            set
            {
                _visiblePrice = value;
                OnPropertyChanged("VisiblePrice");
            }
        }

        public bool IsMore
        {
            get { return _isMore; }
            set
            {
                _isMore = value;
                OnPropertyChanged("IsMore");
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    [DataContract]
    public class Package : Service
    {
        [DataMember(Name = "standAlone")]
        public bool StandAlone { get; set; }

        [DataMember(Name = "services")]
        public List<PackageService> Services { get; set; } = new List<PackageService>();
    }

    [DataContract]
    public class PackageService
    {
        [DataMember(Name = "service")]
        public Service Service { get; set; }
    }

    [DataContract]
    public class Ledger
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "packageItem")]
        public Package PackageItem { get; set; }

        [DataMember(Name = "services")]
        public List<Service> Services { get; set; } = new List<Service>();

        [DataMember(Name = "timestamp")]
        public DateTime Timestamp { get; set; }

        [DataMember(Name = "transactionType")]
        public string TransactionType { get; set; }
    }
}

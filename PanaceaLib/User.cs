using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PanaceaLib.Services;

namespace PanaceaLib
{
    [DataContract]
    public class User : PropertyChangedBase
    {
        private string _email;
        private DateTime _dateOfBirth;
        private string _firstName;
        private string _lastName;
        private string _telephone;

        [DataMember(Name = "id")]
        public string ID { get; set; }

        [DataMember(Name = "isAnonymous")]
        public bool IsAnonymous { get; set; }

        [DataMember(Name = "email")]
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        [DataMember(Name = "dateOfBirth")]
        public DateTime DateOfBirth
        {
            get { return _dateOfBirth; }
            set
            {
                _dateOfBirth = value;
                OnPropertyChanged("DateOfBirth");
            }
        }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "firstName")]
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        [DataMember(Name = "lastName")]
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        [DataMember(Name = "telephone")]
        public string Telephone
        {
            get { return _telephone; }
            set
            {
                _telephone = value;
                OnPropertyChanged("Telephone");
            }
        }

        [DataMember(Name = "services")]
        public List<Service> Services { get; set; }

        /// <summary>
        ///     The services not yet expired or used up.
        /// </summary>
        public List<Service> ActiveServices
        {
            get
            {
                return Services?.Where(s => (s.ExpirationDate > DateTime.Now || s.RestDuration == -1)
                                            && (s.Quantity > 0 || s.Quantity == -1)).ToList();
            }
        }
    }
}

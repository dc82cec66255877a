using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PanaceaLib.Services;

namespace PanaceaLib
{
    [DataContract]
    public class User
    {
        [DataMember(Name = "id")]
        public string ID { get; set; }

        [DataMember(Name = "isAnonymous")]
        public bool IsAnonymous { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "dateOfBirth")]
        public DateTime DateOfBirth { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        [DataMember(Name = "telephone")]
        public string Telephone { get; set; }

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

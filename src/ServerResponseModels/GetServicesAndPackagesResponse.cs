/*
 * Data contracts that read the nested packages.billing.billingPackages member of the answer into a
 * list of Package.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PanaceaLib.Services;

namespace Panacea.ServerResponseModels
{
    /// <summary>
    ///     The answer of billing/get_services_and_packages/.
    /// </summary>
    [DataContract]
    public class GetServicesAndPackagesResponse
    {
        [DataMember(Name = "packages")]
        public PackagesResponse Packages { get; set; }
    }

    [DataContract]
    public class PackagesResponse
    {
        [DataMember(Name = "billing")]
        public BillingResponse Billing { get; set; }
    }

    [DataContract]
    public class BillingResponse
    {
        /// <summary>
        /// The initializer leaves an empty list when the object is built through its constructor
        /// and the member is missing.
        /// </summary>
        [DataMember(Name = "billingPackages")]
        public List<Package> BillingPackages { get; set; } = new List<Package>();
    }
}

using System.Runtime.Serialization;
using PanaceaLib.Multilinguality;

namespace Panacea.Controls
{
    /// <summary>
    ///     Availbale security questions for changing a password without having the password
    /// </summary>
    [DataContract]
    public class SecurityQuestion : Translatable
    {
        /// <summary>
        ///     The text of the security question
        /// </summary>
        [DataMember(Name = "question")]
        [IsTranslatable]
        public string Question { get; set; }
    }
}

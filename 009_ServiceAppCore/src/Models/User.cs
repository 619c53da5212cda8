/*
 * Holds a user's profile as mapped from JSON, along with a derived full name, shallow copying and
 * a basic validity check.
 */
using ServiceApp.Core.Models.Enums;
using Newtonsoft.Json;
using System.ComponentModel;

namespace ServiceApp.Core.Models
{
    public class User
    {
        [JsonProperty("userId")]
        public string Username { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Position { get; set; }
        [JsonProperty("userRoles", NullValueHandling = NullValueHandling.Ignore)]
        public UserRole[] UserRoles { get; set; }

        /// <summary>
        /// When email is absent from the JSON, Mail is populated with the empty string given by
        /// DefaultValue.
        /// </summary>
        [JsonProperty("email", DefaultValueHandling = DefaultValueHandling.Populate, NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue("")]
        public string Mail { get; set; }
        public string Phone { get; set; }
        public string Company { get; set; }
        public string Street { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Status { get; set; }
        [JsonProperty("customerNo")]
        public string CustomerNumber { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Null parts become empty strings, so a missing surname still leaves a trailing space.
        /// </summary>
        [JsonIgnore]
        public string FullName => FirstName + " " + Surname;

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone shares the same UserRoles array.
        /// </summary>
        public User Clone() => MemberwiseClone() as User;

        /// <summary>
        /// Requires only first name, surname and phone; ServiceCall.GetEmptyRequiredFields also
        /// requires salutation and mail.
        /// </summary>
        public bool IsValid() => !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(Surname) && !string.IsNullOrWhiteSpace(Phone);

    }
}

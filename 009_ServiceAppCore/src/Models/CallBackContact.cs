/*
 * JSON model of the person to call back. Instances come from JSON, from separate values or from a
 * User, whose Surname and Mail fill LastName and Email.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace ServiceApp.Core.Models
{
    public class CallBackContact
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("salutation")]
        public string Salutation { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// When the JSON has no email key, deserialization fills in the empty string; a null Email
        /// is left out when serializing.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty("email", DefaultValueHandling = DefaultValueHandling.Populate, NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }
        [JsonIgnore]
        public string FullName => FirstName + " " + LastName;

        public CallBackContact()
        {
        }

        public CallBackContact(string firstName, string lastName, string salutation, string phone, string email)
        {
            FirstName = firstName;
            LastName = lastName;
            Salutation = salutation;
            Phone = phone;
            Email = email;
        }

        /// <summary>
        /// Reads the user's fields in the constructor call, so a null user throws before any field
        /// is set.
        /// </summary>
        public CallBackContact(User user) : this(user.FirstName, user.Surname, user.Salutation, user.Phone, user.Mail)
        {
        }
    }
}

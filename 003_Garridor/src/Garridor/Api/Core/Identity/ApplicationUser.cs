/*
 * Holds a user's profile, type, language and flags, and builds a display name from the last and
 * first names.
 */
using System;

using Newtonsoft.Json;
using System.ComponentModel;

namespace Garridor.Api.Core.Identity
{
    public class ApplicationUser
    {
        public ApplicationUser()
        {
            IsSuperUser = false;
            Tour = 0;
        }

        public ApplicationUserType UserType { get; set; }

        public String FirstName { get; set; }

        public String LastName { get; set; }

        public Guid? ImageId { get; set; }

        public DateTime JoinDate { get; set; }

        public String Specialization { get; set; }

        public String Title { get; set; }

        public String Street { get; set; }

        public String PostalCode { get; set; }

        public String City { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// User password to unlock the app and send within the measurement file
        /// only licensed customers have this property
        /// </summary>
        public String LockCode { get; set; }

        public String Language { get; set; }

        /// <summary>
        /// JsonIgnore keeps Newtonsoft.Json from reading or writing IsSuperUser, so after
        /// deserialization it stays at the constructor's false unless code sets it.
        /// </summary>
        [JsonIgnore]
        [DefaultValue(false)]
        public Boolean IsSuperUser { get; set; }

        [DefaultValue(0)]
        public int Tour { get; set; }

        public string GetFullName()
        {
            // The last name comes first; a null part joins as an empty string and Trim drops the
            // spare space, so LastName "A" with FirstName null gives "A".
            return (LastName + " " + FirstName).Trim();
        }
    }
}

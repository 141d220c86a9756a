using System;
using System.Collections.Generic;
using System.Linq;
using MITEVEX.Constants;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace MITEVEX.Models
{
    /// <summary>
    /// A user as the server describes it, stored locally with its password hash and tokens so that
    /// it can log in offline. Only the JSON-named members come from the server.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class User
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }

        [JsonProperty(PropertyName = "login")]
        public string Login { get; set; }

        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "profile")]
        public string Profile { get; set; }

        [JsonProperty(PropertyName = "emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }

        [JsonProperty(PropertyName = "workPhone")]
        public string WorkPhone { get; set; }

        [JsonProperty(PropertyName = "mobilePhone")]
        public string MobilePhone { get; set; }

        [JsonProperty(PropertyName = "organizationalUnitUser")]
        public string OrganizationalUnitUser { get; set; }

        [JsonProperty(PropertyName = "geographicalUnitUser")]
        public string GeographicalUnitUser { get; set; }

        [JsonProperty(PropertyName = "financialUnitUser")]
        public string FinancialUnitUser { get; set; }

        /// <summary>
        /// Login is refused once this date is past.
        /// </summary>
        [JsonProperty(PropertyName = "desactivationDate")]
        public DateTime DesactivationDate { get; set; }

        [OneToMany]
        [JsonProperty(PropertyName = "roles")]
        public List<Role> Roles { get; set; }

        public string PwdHash { get; set; }

        public string AccessToken { get; set; }

        public DateTime AccessTokenExp { get; set; }

        public DateTime RefreshTokenExp { get; set; }

        /// <summary>
        /// The highest level (BusinessConstants.InstrumentAccess) that a role reaching this
        /// instrument gives; NO_ACCESS when no role reaches it.
        /// </summary>
        public int getInstrumentAccess(Instrument instrument)
        {
            return Roles.Where(r => r.Reaches(instrument))
                        .Select(r => r.AccessLevel)
                        .DefaultIfEmpty(BusinessConstants.InstrumentAccess.NO_ACCESS)
                        .Max();
        }

        /// <summary>
        /// True when one of the roles gives at least the C level somewhere.
        /// </summary>
        public bool HasCRight()
        {
            return Roles.Any(r => r.AccessLevel >= BusinessConstants.InstrumentAccess.C_LEVEL);
        }
    }
}

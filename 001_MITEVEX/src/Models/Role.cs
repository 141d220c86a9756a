using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using static MITEVEX.Constants.BusinessConstants;

namespace MITEVEX.Models
{
    /// <summary>
    /// One role of a user (Value, one of BusinessConstants.UserRoleValue) over a perimeter given by
    /// its units.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Role
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }

        [ForeignKey(typeof(User))]
        public int UserId { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "organizationalUnit")]
        public string OrganizationalUnit { get; set; }

        [JsonProperty(PropertyName = "geographicalUnit")]
        public string GeographicalUnit { get; set; }

        [JsonProperty(PropertyName = "financialUnit")]
        public string FinancialUnit { get; set; }

        /// <summary>
        /// Administrators and technicians get T, correspondents and validators C, users and base
        /// rights U; an unknown value gives no access.
        /// </summary>
        public int AccessLevel
        {
            get
            {
                switch (Value)
                {
                    case UserRoleValue.GLOBAL_ADMINISTRATOR:
                    case UserRoleValue.ENTITY_ADMINISTRATOR:
                    case UserRoleValue.TECHNICIAN:
                        return InstrumentAccess.T_LEVEL;
                    case UserRoleValue.SITE_CORRESPONDENT:
                    case UserRoleValue.METROLOGY_CORRESPONDENT:
                    case UserRoleValue.VALIDATOR:
                        return InstrumentAccess.C_LEVEL;
                    case UserRoleValue.MULTI_SECTION_USER:
                    case UserRoleValue.MONO_SECTION_USER:
                    case UserRoleValue.BASE_RIGHTS:
                        return InstrumentAccess.U_LEVEL;
                    default:
                        return InstrumentAccess.NO_ACCESS;
                }
            }
        }

        /// <summary>
        /// The geographical unit is a wildcard (TOUTE_ENTITE, TOUT_SITE, TOUTE_SECTION: no limit on
        /// place) or names the instrument's entity, site or section, whatever the case.
        /// </summary>
        public bool Reaches(Instrument instrument)
        {
            switch (GeographicalUnit)
            {
                case GeographicalAccessLevel.ALL_ENTITIES:
                case GeographicalAccessLevel.ALL_SITES:
                case GeographicalAccessLevel.ALL_SECTIONS:
                    return true;
                default:
                    return new[] { instrument.Entite, instrument.Site, instrument.Section }
                        .Any(place => place != null && string.Equals(place, GeographicalUnit, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}

/*
 * Groups the app's fixed business strings and codes into nested static classes: site and store
 * addresses, geographic access scopes, user role labels, instrument states, display colours, owner
 * labels and integer access levels. Nothing here holds state or runs code. Every member is a
 * const, so the compiler copies each value into the code that reads it, and a changed value only
 * takes effect in assemblies rebuilt against it. Most values are French display or data strings,
 * so any string comparison against them must match spelling, accents and case exactly.
 */
namespace MITEVEX.Constants
{
    public static class BusinessConstants
    {
        /// <summary>
        /// BASE_URL holds the same string as EnvironmentConstants.ProdConstants.SERVER_URL, but
        /// unlike EnvironmentConstants.SERVER_URL it does not change with the build environment or
        /// the override variable.
        /// </summary>
        public static class AppUrl
        {
            public const string BASE_URL = "https://instruments.example";
            public const string DOWNLOAD_PAGE_URL = "https://instruments.example/download";
            public const string ANDROID_PLAYSTORE = "market://details?id=com.example.mitevex";
        }

        public static class GeographicalAccessLevel
        {
            public const string ALL_ENTITIES = "TOUTE_ENTITE";
            public const string ALL_SITES = "TOUT_SITE";
            public const string ALL_SECTIONS = "TOUTE_SECTION";

        }
  
        public static class UserRoleValue
        {
            public const string GLOBAL_ADMINISTRATOR = "Administrateur NORVEVO";
            public const string ENTITY_ADMINISTRATOR = "Administrateur entité Norvevo";
            public const string SITE_CORRESPONDENT = "Correspondant Site";
            public const string MULTI_SECTION_USER = "Utilisateur multi-section";
            public const string METROLOGY_CORRESPONDENT = "Correspondant métrologie";
            public const string TECHNICIAN = "Technicien";
            public const string MONO_SECTION_USER = "Utilisateur mono-section";
            public const string BASE_RIGHTS = "Droits de base sur parc BELNEZA";
            public const string VALIDATOR = "Valideur";

        }

        public static class InstrumentState
        {
            public const string UTILISABLE = "Utilisable";
            public const string STOCK_APPELE = "Stock appelé";
            public const string INTROUVABLE = "Introuvable";
            public const string DORMANT = "Dormant";
            public const string REFORME = "Réformé";
            public const string VERIF_EN_COURS = "Vérification en cours";
            public const string EN_ATTENTE_DECISION_CLIENT = "En attente de décision client";
            public const string EN_ATTENTE_CONFIRMATION_METROLOGIQUE = "En attente de confirmation métrologique";
            public const string SOUMIS_A_VERIFICATION = "OUI";
            public const string CEDE_HORS_PARC = "Cédé hors du parc";
            public const string PRETE_HORS_PARC = "Prété hors du parc";
            public const string REBUTE = "Rebuté";
			public const string IN_PROGRESS = "En cours";
			public const string AWAITING_DISPATCH = "En attente de prise en charge";
			public const string AWAITING_DELIVERY = "En attente de livraison";
        }

        /// <summary>
        /// Each colour is written as '#' followed by six hex digits for red, green and blue. Each
        /// name matches a member of InstrumentColorEnum, which adds DEFAULT with no colour string
        /// here.
        /// </summary>
        public static class InstrumentColor
        {
            public const string HORS_DATE_VERIF = "#B71C1C";
            public const string DORMANT = "#1976D2";
            public const string INTROUVABLE = "#FFB300";
            public const string FIN_LOCATION_PREVISIONNELLE = "#673ab7";
        }

        public static class InstrumentOwner
        {
            public const string HORS_DIVISION_BELNEZA = "Hors Division NORVEVO GLOBAL SERVICES";
            public const string EXTERNE_LOUEUR = "Externe Loueur";
        }

        /// <summary>
        /// These are plain int codes from 0 to 3 rather than an enum, so the compiler will not stop
        /// an out-of-range int from being passed where one of these is expected.
        /// </summary>
        public static class InstrumentAccess
        {
            public const int NO_ACCESS = 0;
            public const int U_LEVEL = 1;
            public const int C_LEVEL = 2;
            public const int T_LEVEL = 3;
        }
    }
}

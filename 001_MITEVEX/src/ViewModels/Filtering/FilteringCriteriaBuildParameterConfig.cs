/*
 * Builds one shared FilteringCriteriaBuildParameter per filterable instrument column, once, in the
 * static constructor. Two methods hand them out: the three default filters and the full set. Each
 * list is new per call but holds the same parameter instances, so changing a parameter's Args or
 * Title reaches every list and every criterion built from it. ComponentType decides which card
 * FilteringCriteriaComponentBuilder creates, and AffectedProperty is the column name used in
 * queries.
 */
using System;
using System.Collections.Generic;

namespace MITEVEX.ViewModels.Filtering
{
    public static class FilteringCriteriaBuildParameterConfig
    {
        /// <summary>
        /// Public, writable static fields; assigning one changes what later calls to both list
        /// methods return.
        /// </summary>
        public static FilteringCriteriaBuildParameter MarquageBuildParameters;
        public static FilteringCriteriaBuildParameter MarqueBuildParameters;
        public static FilteringCriteriaBuildParameter ModelBuildParameters;
        public static FilteringCriteriaBuildParameter SiteBuildParameters;
        public static FilteringCriteriaBuildParameter StatusBuildParameters;
        public static FilteringCriteriaBuildParameter PlanningBuildParameters;
        public static FilteringCriteriaBuildParameter ParcBuildParameters;
        public static FilteringCriteriaBuildParameter PeriodiciteBuildParameters;
        public static FilteringCriteriaBuildParameter LocationBuildParameters;
        public static FilteringCriteriaBuildParameter AffectationBuildParameters;
        public static FilteringCriteriaBuildParameter SectionBuildParameters;
        public static FilteringCriteriaBuildParameter SousSectionBuildParameters;
        public static FilteringCriteriaBuildParameter DestinataireBuildParameters;
        public static FilteringCriteriaBuildParameter UserBuildParameters;
        public static FilteringCriteriaBuildParameter NextEventTypeBuildParameters;
        public static FilteringCriteriaBuildParameter SousFamilleBuildParameters;
        public static FilteringCriteriaBuildParameter NumeroSerieBuildParameters;

        /// <summary>
        /// Runs once before the class is first used, so every field is set before any list is
        /// built.
        /// </summary>
        static FilteringCriteriaBuildParameterConfig()
        {
            // MultipleFromText makes the builder create a TextFilterCard for typed-in values.
            MarquageBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Marquage",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromText,
                Title = "Marquage"
            };

            // Title and column differ: shown as "Marque", queried on "Constructeur".
            MarqueBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Constructeur",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Marque"
            };

            // List filter on "ReferenceConstructeur", titled "Modèle".
            ModelBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "ReferenceConstructeur",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Modèle"
            };

            // MultipleFromList makes the builder create a ListFilterCard with a
            // MultipleListCriteriaViewModel for this column.
            SiteBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Site",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Lieu d'utilisation"
            };

            // List filter on the "Etat" column.
            StatusBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Etat",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Statut"
            };

            // Choice filters must carry a map under ChoicesKey, because the builder reads
            // Args[ChoicesKey] and throws if the entry is missing. Keys are the labels the user
            // picks and values are what the query compares, so picking "Soumis" filters on
            // Planning = "OUI".
            PlanningBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Planning",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.Choice,
                Args = new Dictionary<string, object>()
                {
                    {ChoiceCriteriaViewModel.ChoicesKey, new Dictionary<string, string>
                        {
                            {"Non soumis", "NON"},
                            {"Soumis", "OUI"},
                        }
                    }
                },
                Title = "Soumis à planning"
            };

            // Labels and stored values are the same strings here, so the query string shows
            // exactly what was picked.
            ParcBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Parc",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.Choice,
                Args = new Dictionary<string, object>()
                {
                    {ChoiceCriteriaViewModel.ChoicesKey, new Dictionary<string, string>
                        {
                            {"611", "611"},
                            {"617", "617"}
                        }
                    }
                },
                Title = "Propriétaire"
            };

            // The Date type pairs this column with a DateFilterCard and a DateCriteriaViewModel.
            PeriodiciteBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "PeriodiciteProchaineOperationDateTime",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.Date,
                Title = "Date prochaine opération"
            };

            LocationBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Localisation",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Localisation complémentaire"
            };

            AffectationBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Affectation",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Affectation financière"
            };

            SectionBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Section",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Section"

            };

            // Queried on "SousSectionLibelle" while titled "Sous-section".
            SousSectionBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "SousSectionLibelle",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Sous-section"
            };

            DestinataireBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Destinataire",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Destinataire"
            };

            // Typed-in values, like Marquage and NumeroSerie.
            UserBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "Utilisateur",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromText,
                Title = "Utilisateur final"
            };

            // Column "ProchainEvenement", titled "Type prochaine intervention".
            NextEventTypeBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "ProchainEvenement",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Type prochaine intervention"
            };

            SousFamilleBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "SousFamille",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList,
                Title = "Sous-famille"
            };

            // Free-text filter on "NumeroSerie", the last of the 17 fields set here.
            NumeroSerieBuildParameters = new FilteringCriteriaBuildParameter
            {
                AffectedProperty = "NumeroSerie",
                ComponentType = FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromText,
                Title = "Numéro de série"
            };
        }

        /// <summary>
        /// Returns three of the shared parameters. Callers may add or remove entries without
        /// affecting later results, though the parameter objects inside are shared.
        /// </summary>
        public static List<FilteringCriteriaBuildParameter> GetDefaultFilters()
        {
            return new List<FilteringCriteriaBuildParameter>
            {
                MarquageBuildParameters,
                SousFamilleBuildParameters,
                MarqueBuildParameters
            };
        }

        /// <summary>
        /// Lists all 17 fields above, each once; a new parameter has to be added both as a field
        /// with its initializer and here to appear in this list.
        /// </summary>
        public static List<FilteringCriteriaBuildParameter> GetAllBuildParameters()
        {
            return new List<FilteringCriteriaBuildParameter>
            {
                MarquageBuildParameters,
                MarqueBuildParameters,
                ModelBuildParameters,
                SiteBuildParameters,
                StatusBuildParameters,
                PlanningBuildParameters,
                ParcBuildParameters,
                PeriodiciteBuildParameters,
                LocationBuildParameters,
                AffectationBuildParameters,
                SectionBuildParameters,
                SousSectionBuildParameters,
                DestinataireBuildParameters,
                UserBuildParameters,
                NextEventTypeBuildParameters,
                SousFamilleBuildParameters,
                NumeroSerieBuildParameters
            };
        }
    }
}

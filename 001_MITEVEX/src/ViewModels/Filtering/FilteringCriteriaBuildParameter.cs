/*
 * Describes one filter: which card type to build, which column it targets, its display title and
 * optional extra arguments such as a choice map.
 */
using System.Collections.Generic;

namespace MITEVEX.ViewModels.Filtering
{
    public class FilteringCriteriaBuildParameter
    {
        /// <summary>
        /// Selects the card the component builder creates; Switch has no case there and falls to
        /// its default ListFilterCard.
        /// </summary>
        public enum FilteringCriteriaComponentTypes
        {
            Choice,
            Date,
            MultipleFromList,
            MultipleFromText,
            Switch
        }

        private FilteringCriteriaComponentTypes _componentType;
        private string _affectedProperty;
        private Dictionary<string, object> _args;
        /// <summary>
        /// A public field rather than a property, and it takes no part in equality.
        /// </summary>
        public string Title;

        public FilteringCriteriaComponentTypes ComponentType
        {
            get { return _componentType; }
            set { _componentType = value; }
        }

        public string AffectedProperty
        {
            get { return _affectedProperty; }
            set { _affectedProperty = value; }
        }

        public Dictionary<string, object> Args
        {
            get { return _args; }
            set { _args = value; }
        }

        public override bool Equals(object obj)
        {
            // Identity is the component type plus the column; Title and Args are ignored, so two
            // parameters differing only there compare equal.
            var parameter = obj as FilteringCriteriaBuildParameter;
            return parameter != null &&
                   ComponentType == parameter.ComponentType &&
                   AffectedProperty == parameter.AffectedProperty;
        }

        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal parameters get equal
            // hashes.
            var hashCode = -232261860;
            hashCode = hashCode * -1521134295 + ComponentType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AffectedProperty);
            return hashCode;
        }
    }
}

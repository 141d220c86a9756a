/*
 * Filters one column by a single pick from a fixed label-to-value map. The labels become Choices,
 * and the selected label is mapped to its stored value for both the SQL condition and the query
 * string. Every change of SelectedItem, including the one made in the constructor, broadcasts
 * "ChangedCriterias", and an empty selection means no condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MITEVEX.Helpers;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public class ChoiceCriteriaViewModel : FilteringCriteriaBaseViewModel
    {
        /// <summary>
        /// Key under which a Choice build parameter's Args holds the label-to-value map; it also
        /// equals the constructor's choicesData parameter name, which the component builder
        /// resolves by name.
        /// </summary>
        public const string ChoicesKey = "choicesData";

        private List<string> _choices;
        private string _selectedItem;

        public List<string> Choices
        {
            get { return _choices; }
            set { _choices = value; }
        }

        public Dictionary<string, string> ChoicesData { get; set; }

        public string SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetValue(ref _selectedItem, value);
                MessagingCenter.Send<FilteringCriteriaBaseViewModel>(this, "ChangedCriterias");
            }
        }
        
        public ChoiceCriteriaViewModel(FilteringCriteriaBuildParameter buildParameter, Dictionary<string, string> choicesData) : base(buildParameter)
        {
            ChoicesData = choicesData;

            // An empty map leaves SelectedItem empty, so the filter starts inactive.
            Choices = new List<string>(choicesData.Keys);
            SelectedItem = Choices.Count > 0 ? Choices[0] : string.Empty;
        }

        public override void ApplyToQuery(SqlQueryBuilder query)
        {
            // SelectedItem must be empty or a key of ChoicesData because _getValue indexes the map
            // with it; e.g. Planning with "Soumis" selected adds i.Planning = "OUI".
            if (SelectedItem != string.Empty)
            {
                var value = _getValue();
                query.AddWhere(SqlExpressionCompiler.Equal(GetSqlAffectedColumn), value);
            }
        }

        public override string GetQueryString()
        {
            if (SelectedItem == string.Empty) return string.Empty;

            // Uses the bare column without the alias, e.g. "Planning=OUI".
            return AffectedColumn + "=" + _getValue();
        }

        public override void ResetCriteria()
        {
            SelectedItem = string.Empty;
        }

        private string _getValue()
        {
            return ChoicesData[SelectedItem];
        }

        public override bool Equals(object obj)
        {
            var model = obj as ChoiceCriteriaViewModel;
            return model != null &&
                   base.Equals(obj) &&
                   _choices.SequenceEqual(model._choices) &&
                   _selectedItem == model._selectedItem;
        }

        internal static ChoiceCriteriaViewModel Clone(ChoiceCriteriaViewModel viewModel)
        {
            // The map is copied but the build parameter object is shared; the initializer writes
            // the field directly, so restoring the selection sends no extra ChangedCriterias
            // message.
            return new ChoiceCriteriaViewModel(viewModel.BuildParameter, new Dictionary<string, string>(viewModel.ChoicesData))
            {
                _selectedItem = viewModel.SelectedItem
            };
        }
    }
}

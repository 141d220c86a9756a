/*
 * Two-state filter criterion: the switch picks which of two configured values the column must
 * equal, and the same value goes into the query string. Unlike the other criteria it always adds a
 * clause, so the off position filters on DisableValue rather than turning the filter off.
 * Toggling, including through ResetCriteria, announces "ChangedCriterias" through MessagingCenter.
 * The values and labels are plain fields whose setters send no message.
 */
using MITEVEX.Helpers;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public class SwitchCriteriaViewModel : FilteringCriteriaBaseViewModel
    {
        private bool _isToggle;
        public bool IsToggle
        {
            get { return _isToggle; }
            set
            {
                SetValue(ref _isToggle, value);

                MessagingCenter.Send((FilteringCriteriaBaseViewModel)this, "ChangedCriterias");
            }
        }

        public const string EnableValueKey = "enableValue";
        private string _enableValue;
        public string EnableValue
        {
            get { return _enableValue; }
            set
            {
                _enableValue = value;
            }
        }

        public const string DisableValueKey = "disableValue";
        private string _disableValue;
        public string DisableValue
        {
            get { return _disableValue; }
            set
            {
                _disableValue = value;
            }
        }

        public const string SwitchLabelLeftTextKey = "switchLabelLeftText";
        private string _switchLabelLeftText;
        public string SwitchLabelLeftText
        {
            get { return _switchLabelLeftText; }
            set
            {
                _switchLabelLeftText = value;
            }
        }

        public const string SwitchLabelRightTextKey = "switchLabelRightText";
        private string _switchLabelRightText;
        public string SwitchLabelRightText
        {
            get { return _switchLabelRightText; }
            set
            {
                _switchLabelRightText = value;
            }
        }

        /// <summary>
        /// Values and labels are assigned through setters that send no message, so building the
        /// criterion does not notify listeners.
        /// </summary>
        public SwitchCriteriaViewModel(FilteringCriteriaBuildParameter buildParameter, string enableValue, string disableValue, string switchLabelLeftText, string switchLabelRightText) : base(buildParameter)
        {
            DisableValue = disableValue;
            EnableValue = enableValue;
            SwitchLabelLeftText = switchLabelLeftText;
            SwitchLabelRightText = switchLabelRightText;
        }

        public override void ApplyToQuery(SqlQueryBuilder query)
        {
            // The clause is added even when the switch is off: with IsToggle false, the column
            // must equal DisableValue.
            query.AddWhere(SqlExpressionCompiler.Equal(GetSqlAffectedColumn), _getSearchedValue());
        }

        private string _getSearchedValue()
        {
            return IsToggle ? EnableValue : DisableValue;
        }

        public override string GetQueryString()
        {
            // Repeats the choice made in _getSearchedValue. For AffectedColumn "status", switched
            // on with EnableValue "1", this yields "status=1".
            return AffectedColumn + "=" + (IsToggle ? EnableValue : DisableValue);
        }

        public override void ResetCriteria()
        {
            // Goes through the setter, so a reset also sends the change message.
            IsToggle = false;
        }

        public override bool Equals(object obj)
        {
            var criteria = obj as SwitchCriteriaViewModel;
            // Labels take part, so two criteria that differ only in label text are not equal.
            return criteria != null &&
                   base.Equals(obj) &&
                   _isToggle == criteria._isToggle &&
                   _enableValue == criteria._enableValue &&
                   _disableValue == criteria._disableValue &&
                   _switchLabelLeftText == criteria._switchLabelLeftText &&
                   _switchLabelRightText == criteria._switchLabelRightText;
        }

        public override int GetHashCode()
        {
            var hashCode = 541370286;
            hashCode = hashCode * -1521134295 + _isToggle.GetHashCode();
            // EqualityComparer hashes a null string to 0, so unset values or labels do not throw.
            // The five fields combined here are the same five compared in Equals.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_enableValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_disableValue);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_switchLabelLeftText);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_switchLabelRightText);
            return hashCode;
        }
    }
}

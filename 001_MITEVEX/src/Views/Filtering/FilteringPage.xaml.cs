/*
 * Hosts a filter-editing page that shows one card per criterion in FiltersListForm and keeps a
 * snapshot of the last validated criteria so the search icon appears only when the current set
 * differs from it. The constructor keeps the caller's criteria list by reference and copies the
 * validated list. OnAppearing either seeds a favorite entry plus default filters or rebuilds cards
 * from the existing criteria, then compares the two lists. The action button's popup adds and
 * removes criteria, swipe removal deletes single cards, and search raises OnValidate with a cloned
 * list before popping the page. While the page is visible, "ChangedCriterias" messages trigger the
 * comparison again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Iconize;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MITEVEX.Exceptions;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Views.Components;
using MITEVEX.Views.Components.Cards;

namespace MITEVEX.Views.Filtering
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilteringPage : ActionButtonPage
    {
        #region fields

        /// <summary>
        /// Working list of criteria; it is the caller's list object itself, so every Add and Remove
        /// here also changes the caller's list.
        /// </summary>
        List<IFilteringCriteria> _filterCriterias;
        /// <summary>
        /// Stays true until the constructor finds real criteria or OnAppearing has built the
        /// default set, so the defaults are built at most once per page instance.
        /// </summary>
        private bool _firstRun = true;
        /// <summary>
        /// Snapshot of the last validated criteria, compared against the working list to decide
        /// whether the search icon shows.
        /// </summary>
        List<IFilteringCriteria> _validatedFilterCriterias;
        /// <summary>
        /// The criterion behind the notification toggle; it has no card of its own.
        /// </summary>
        FavoriteFilteringCriterias favoriteFilteringCriteria;

        #endregion

        #region event handler

        /// <summary>
        /// Receives a cloned criteria list when the user taps search.
        /// </summary>
        public delegate void OnValidateHandler(List<IFilteringCriteria> filterCriterias);

        public event OnValidateHandler OnValidate;

        #endregion

        #region constructors

        /// <summary>
        /// The working list is kept by reference, while the validated list is copied into a new
        /// list so that RemoveAll or replacement here never alters the caller's list; the elements
        /// themselves stay shared.
        /// </summary>
        public FilteringPage(List<IFilteringCriteria> previousFilterCriterias, List<IFilteringCriteria> validatedFilterCriterias)
        {
            InitializeComponent();

            AppSetup.SetTheme((Color)Application.Current.Resources["blueThemeColor"],
                             (Color)Application.Current.Resources["blueDarkColor"]);

            ButtonColor = (Color)Application.Current.Resources["blueThemeColor"];

            ButtonIcon = "md-add";

            _filterCriterias = previousFilterCriterias;
            _validatedFilterCriterias = new List<IFilteringCriteria>();
            foreach (IFilteringCriteria criteria in validatedFilterCriterias)
            {
                _validatedFilterCriterias.Add(criteria);
            }


            // An empty list, or a list whose single item is the mandatory criterion, leaves
            // _firstRun true so OnAppearing builds defaults; one other item or any two or more
            // items mark the page as already configured. For example, {Mandatory} stays a first
            // run, while {Mandatory, Favorite} does not.
            if (previousFilterCriterias.Any())
            {
                if (previousFilterCriterias.Count == 1 && !previousFilterCriterias.Where(f => f is InterventionRequestMandatoryFilterCriterias).Any())
                {
                    _firstRun = false;
                }
                else if (previousFilterCriterias.Count > 1)
                {
                    _firstRun = false;
                }
                // Null when the previous list holds no favorite entry.
                favoriteFilteringCriteria = (FavoriteFilteringCriterias)_filterCriterias.FirstOrDefault(f => f is FavoriteFilteringCriterias);
            }
            
        }

        #endregion

        #region overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (IsBusy)
                return;

            try
            {
                // On the first run, the favorite entry and the default filters are added, and the
                // snapshot is then cloned from the result with ChoiceCriteriaViewModel entries
                // removed, so those choice criteria start outside the validated set.
                if (_firstRun)
                {
                    _firstRun = false;
                    favoriteFilteringCriteria = new FavoriteFilteringCriterias();
                    _filterCriterias.Add(favoriteFilteringCriteria);

                    foreach (FilteringCriteriaBuildParameter BuildParameter in FilteringCriteriaBuildParameterConfig.GetDefaultFilters())
                    {
                        // Passing null as the second argument lets the builder create the
                        // component's view model, which is then added to the working list.
                        FilteringCriteriaViewComponent criteriaViewComponent = FilteringCriteriaComponentBuilder.GenerateComponent(BuildParameter, null);                        
                        _filterCriterias.Add(criteriaViewComponent.ViewModel);
                        FiltersListForm.Children.Add(criteriaViewComponent);

                        criteriaViewComponent.OnRemoveCard += Component_OnRemoveCard;
                    }
                    _validatedFilterCriterias = _getCopyFilteringCriterias();
                    _validatedFilterCriterias.RemoveAll(f=>f is ChoiceCriteriaViewModel);
                }
                else
                {
                    // Cards are rebuilt only when the form is empty, so reappearing, for example
                    // after a popup closes, does not add duplicate cards.
                    if (FiltersListForm.Children.Count == 0)
                    {

                        foreach (IFilteringCriteria criteria in _filterCriterias)
                        {
                            // The favorite entry gets no card; it only sets which bell icon is
                            // visible.
                            FavoriteFilteringCriterias favoriteCriteria = criteria as FavoriteFilteringCriterias;
                            if (favoriteCriteria != null)
                            {
                                NotificationIconItem.IsVisible = favoriteCriteria.FavoriteChecked;
                                NotificationNoneIconItem.IsVisible = !NotificationIconItem.IsVisible;
                                continue;
                            }

                            // Criteria without a build parameter, such as the mandatory one, have
                            // no card to show.
                            if (criteria.BuildParameter == null)
                            {
                                continue;
                            }
                            // The existing criterion is handed to the builder so the card wraps
                            // it, and Restore then loads its stored values into the card.
                            FilteringCriteriaViewComponent component = FilteringCriteriaComponentBuilder.GenerateComponent(criteria.BuildParameter, criteria);                            
                            FiltersListForm.Children.Add(component);
                            component.Restore();

                            component.OnRemoveCard += Component_OnRemoveCard;
                        }
                    }
                }
                // Hidden here; the comparison queued next may show it again.
                NoActiveFilterMessage.IsVisible = false;

                _compareValidateListWithCurrentList();

                // Subscribed on every appearance and removed in OnDisappearing, so the page only
                // reacts to criterion changes while it is visible.
                MessagingCenter.Subscribe<FilteringCriteriaBaseViewModel>(this, "ChangedCriterias", (FilteringCriteriaBaseViewModel obj) =>
                {
                    _compareValidateListWithCurrentList();
                });
            }
            catch (Exception ex)
            {

                ExceptionHandler.HandleException(ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<FilteringCriteriaBaseViewModel>(this, "ChangedCriterias");
        }

        protected override async void HandleActionButton()
        {
            // The popup receives the build parameters of the current criteria that have cards.
            FilteringCriteriasPopup popup = new FilteringCriteriasPopup(_filterCriterias.Where(c=>c.BuildParameter!=null).Select(c => c.BuildParameter));

            popup.OnValidate += async criteriaBuildParameters =>
            {

                try
                {
                    // This query is deferred, but both lists below are materialized before the
                    // loops change _filterCriterias. For example, current {A, B} and a popup
                    // result {B, C} give addition {C} and suppression {A}.
                    IEnumerable<FilteringCriteriaBuildParameter> currentBuildParamaters = _filterCriterias.Where(f => f.BuildParameter != null).Select(f => f.BuildParameter);
                    List<FilteringCriteriaBuildParameter> addition = criteriaBuildParameters.Where(sn => !currentBuildParamaters.Contains(sn)).ToList();
                    List<FilteringCriteriaBuildParameter> suppression = currentBuildParamaters.Where(dn => !criteriaBuildParameters.Contains(dn)).ToList();

                    if (addition.Any())
                    {
                        bool needToComparelists = false;
                        foreach (FilteringCriteriaBuildParameter BuildParameter in addition)
                        {
                            FilteringCriteriaViewComponent criteriaViewComponent = FilteringCriteriaComponentBuilder.GenerateComponent(BuildParameter, null);
                            _filterCriterias.Add(criteriaViewComponent.ViewModel);
                            FiltersListForm.Children.Add(criteriaViewComponent);
                            criteriaViewComponent.OnRemoveCard += Component_OnRemoveCard;

                            // Cards of the two "multiple" types do not trigger a comparison when
                            // added; any other added type does.
                            if (BuildParameter.ComponentType != FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList
                             && BuildParameter.ComponentType != FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromText)
                            {
                                needToComparelists = true;
                            }
                        }
                        if(needToComparelists)
                        {
                            _compareValidateListWithCurrentList();
                        }
                    }
                    if (suppression.Any())
                    {
                        foreach (FilteringCriteriaBuildParameter toDelete in suppression)
                        {
                            // First throws when no card matches, and the cast expects every child
                            // to be a FilteringCriteriaViewComponent; either failure lands in the
                            // catch below.
                            View component = FiltersListForm.Children.First(c => ((FilteringCriteriaViewComponent)c).ViewModel.BuildParameter.Equals(toDelete));
                            // Cards are removed one after another, each waiting for its animation.
                            await _deleteCard((DeletableCard)component);
                        }
                    }
                }
                catch (Exception ex)
                {

                    ExceptionHandler.HandleException(ex);
                }
            };

            await Navigation.PushPopupAsync(popup);

        }

        /// <summary>
        /// Raised by a card's own remove action, so the sender is the card to delete.
        /// </summary>
        private async void Component_OnRemoveCard(object sender, EventArgs e)
        {
            try
            {
                await _deleteCard((DeletableCard)sender);
            }
            catch (Exception ex)
            {

                ExceptionHandler.HandleException(ex);
            }
        }

        private async System.Threading.Tasks.Task _deleteCard(DeletableCard card)
        {
            // The card slides left by its own width while fading out over 250 ms; it is removed
            // from the list and the form only after both animations finish.
            await System.Threading.Tasks.Task.WhenAll(card.TranslateTo(-1 * card.Width, 0, 250, Easing.Linear),
                            card.FadeTo(0, 250, Easing.SpringOut));
            _filterCriterias.Remove(((FilteringCriteriaViewComponent)card).ViewModel);
            FiltersListForm.Children.Remove(card);
            MultipleListCriteriaViewModel vm = ((FilteringCriteriaViewComponent)card).ViewModel as MultipleListCriteriaViewModel;
            // A removed multiple-list criterion with no entries skips the comparison; removing any
            // other kind of criterion reruns it.
            if (vm == null || vm.Criterias.Any())
            {
                _compareValidateListWithCurrentList();
            }
        }
        public void OnClickedDelete(object sender, EventArgs e)
        {
            // After confirmation, each card is reset in place rather than removed, so the set of
            // criteria stays the same.
            var popup = new MITEVEX.Views.Components.ConfirmationPopup(AppResources.LABEL_EMPTY_FIELDS, AppResources.WARNING_DELETE_FILTERS, "", "");

            popup.OnValidate += () =>
            {
                try
                {
                    foreach (View component in FiltersListForm.Children)
                    {
                        ((FilteringCriteriaViewComponent)component).HandleReset();
                    }
                }
                catch (Exception ex)
                {

                    ExceptionHandler.HandleException(ex);
                }
            };

            Navigation.PushPopupAsync(popup);
        }

        /// <summary>
        /// Both icons flip together, and the favorite flag follows the visible "on" icon.
        /// </summary>
        public void OnClickedNotification(object sender, EventArgs e)
        {
            NotificationIconItem.IsVisible = !NotificationIconItem.IsVisible;
            NotificationNoneIconItem.IsVisible = !NotificationNoneIconItem.IsVisible;
            favoriteFilteringCriteria.FavoriteChecked = NotificationIconItem.IsVisible;
        }

        public async void OnClickedSearch(object sender, EventArgs e)
        {
            // Subscribers get clones, so later edits on this page do not reach the list they
            // received.
            OnValidate?.Invoke(_getCopyFilteringCriterias());
            await Navigation.PopAsync();
        }

        List<IFilteringCriteria> _getCopyFilteringCriterias()
        {
            List<IFilteringCriteria> result = new List<IFilteringCriteria>();
            foreach (IFilteringCriteria criteria in _filterCriterias)
            {
                // Dispatch is by exact runtime type name: a type not listed here is left out of
                // the copy, and the mandatory criterion is recreated rather than cloned.
                switch (criteria.GetType().Name)
                {
                    case "ChoiceCriteriaViewModel": result.Add(ChoiceCriteriaViewModel.Clone((ChoiceCriteriaViewModel)criteria)); break;
                    case "DateCriteriaViewModel": result.Add(DateCriteriaViewModel.Clone((DateCriteriaViewModel)criteria)); break;
                    case "FavoriteFilteringCriterias": result.Add(FavoriteFilteringCriterias.Clone((FavoriteFilteringCriterias)criteria)); break;
                    case "MultipleListCriteriaViewModel": result.Add(MultipleListCriteriaViewModel.Clone((MultipleListCriteriaViewModel)criteria)); break;
                    case "MultipleTextCriteriaViewModel": result.Add(MultipleTextCriteriaViewModel.Clone((MultipleTextCriteriaViewModel)criteria)); break;
                    case "InterventionRequestMandatoryFilterCriterias": result.Add(new InterventionRequestMandatoryFilterCriterias()); break;
                }
            }
            return result;
        }

        void _compareValidateListWithCurrentList()
        {
            // Holds the snapshot entries that Equals matches to some current entry; the HashSet
            // also relies on GetHashCode, and duplicates collapse into one entry.
            HashSet<IFilteringCriteria> common = new HashSet<IFilteringCriteria>();
            foreach (IFilteringCriteria vc in _validatedFilterCriterias)
            {
                foreach (IFilteringCriteria fc in _filterCriterias)
                {
                    if (vc.Equals(fc))
                    {
                        common.Add(vc);
                    }
                }
            }
            var validateListExcept = new List<IFilteringCriteria>(_validatedFilterCriterias);
            var filterListExcept = new List<IFilteringCriteria>(_filterCriterias);
            
            // Removes every matched entry from both copies, leaving the unmatched ones. For
            // example, a snapshot {A, B} and a current list {A, C} give common {A},
            // validateListExcept {B} and filterListExcept {C}, so the search icon shows.
            foreach (var item in common)
            {
                foreach (var vcItem in _validatedFilterCriterias)
                {
                    if (vcItem.Equals(item))
                    {
                        validateListExcept.Remove(vcItem);
                    }
                }
                
                foreach (var fcItem in _filterCriterias)
                {
                    if (fcItem.Equals(item))
                    {
                        filterListExcept.Remove(fcItem);
                    }
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The validate button shows whenever the current set differs from the validated one;
                // the "no active filter" banner shows while no criterion gives a query condition,
                // overriding the hide at the end of the appearing step.
                SearchIcon.IsVisible = validateListExcept.Any() || filterListExcept.Any();
                NoActiveFilterMessage.IsVisible = _filterCriterias.All(c => string.IsNullOrEmpty(c.GetQueryString()));
            });

        }
        #endregion
    }
}

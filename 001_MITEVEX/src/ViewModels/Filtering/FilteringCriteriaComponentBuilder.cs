/*
 * Turns a build parameter into a filter card, with the component type picking the card class. The
 * card's view model is the one passed in when its type matches. Otherwise a new one is resolved
 * from the Autofac container, with the build parameter supplied by constructor parameter name.
 */
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Views.Components.Cards;
using MITEVEX.Views.Filtering;
using Autofac;

namespace MITEVEX.ViewModels.Filtering
{
    public static class FilteringCriteriaComponentBuilder
    {
        public static FilteringCriteriaViewComponent GenerateComponent(FilteringCriteriaBuildParameter buildParameter, IFilteringCriteria viewModel = null)
        {
            FilteringCriteriaViewComponent component;

            switch (buildParameter.ComponentType)
            {
                case FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromList:
                    // A view model of another type, or null, falls through the ?? to a fresh
                    // resolution, so a saved criterion keeps its state only when its type matches
                    // the card.
                    component = new ListFilterCard { ViewModel = viewModel as MultipleListCriteriaViewModel ?? AppContainer.Container.Resolve<MultipleListCriteriaViewModel>(new NamedParameter("buildParameter", buildParameter)) };
                    break;
                case FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.MultipleFromText:
                    component = new TextFilterCard { ViewModel = viewModel as MultipleTextCriteriaViewModel ?? AppContainer.Container.Resolve<MultipleTextCriteriaViewModel>(new NamedParameter("buildParameter", buildParameter)) };
                    break;
                case FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.Choice:
                    component = new ChoiceFilterCard { ViewModel = viewModel as ChoiceCriteriaViewModel ?? AppContainer.Container.Resolve<ChoiceCriteriaViewModel>(
                        new NamedParameter("buildParameter", buildParameter),
                        new NamedParameter(ChoiceCriteriaViewModel.ChoicesKey, buildParameter.Args[ChoiceCriteriaViewModel.ChoicesKey]))
                    };
                    break;
                case FilteringCriteriaBuildParameter.FilteringCriteriaComponentTypes.Date:
                    component = new DateFilterCard { ViewModel = viewModel as DateCriteriaViewModel ?? AppContainer.Container.Resolve<DateCriteriaViewModel>(new NamedParameter("buildParameter", buildParameter)) };
                    break;
                default:
                    // Switch and any other value land here: a ListFilterCard with no view model
                    // assigned.
                    component = new ListFilterCard();
                    break;
            }
            return component;
        }
    }
}

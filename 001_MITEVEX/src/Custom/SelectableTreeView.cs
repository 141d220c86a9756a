/*
 * Draws one indented row per node, with an arrow and a check box, and keeps every node in one flat
 * list for lookups. CreateView binds the items path, and each new Items value rebuilds the whole
 * tree. Taps on a check box or a title go through Select, which keeps the single or multiple
 * choice and writes it to the BindingContext. SetSelectedItem makes the same choice from code, so
 * it only finds nodes once Items has been set.
 */
using System.Collections.Generic;
using System.Linq;
using MITEVEX.Renderers;
using Plugin.Iconize;
using Xamarin.Forms;

namespace MITEVEX.Custom
{
    /// <summary>
    /// Tree of ISelectedTreeView_Model nodes, read from the BindingContext property named by the
    /// items path, each with a check box. The choice is written back to the BindingContext: one
    /// node in ElementSelected (ISelectableTreeViewViewModel_Single) or the checked nodes in
    /// ElementsSelected (ISelectableTreeViewViewModel_Multiple).
    /// </summary>
    public class SelectableTreeView : ContentView
    {
        /// <summary>
        /// Set only through the binding made in CreateView. The callback runs when a new value
        /// arrives and rebuilds from scratch, so items added later to the same collection do not
        /// show.
        /// </summary>
        private static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            propertyName: "Items",
            returnType: typeof(IEnumerable<ISelectedTreeView_Model>),
            declaringType: typeof(SelectableTreeView),
            defaultValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                (bindable as SelectableTreeView).BuildTree((IEnumerable<ISelectedTreeView_Model>)newValue);
            });

        private readonly bool _single;
        private readonly StackLayout _rootLayout;
        /// <summary>
        /// Every node of the tree, parents before their children. Select and SetSelectedItem search
        /// it, so it is emptied with the layout on each rebuild.
        /// </summary>
        private readonly List<TreeNode> _nodes = new List<TreeNode>();

        /// <summary>
        /// Private so that a view always comes from CreateView with its items binding in place.
        /// </summary>
        private SelectableTreeView(bool single)
        {
            _single = single;
            _rootLayout = new StackLayout { Spacing = 0 };
            Content = new ScrollView { Content = _rootLayout };
        }

        /// <summary>
        /// itemsPath is the binding path of the nodes on the BindingContext; single allows one
        /// checked node at a time.
        /// </summary>
        public static SelectableTreeView CreateView(string itemsPath, bool single)
        {
            var view = new SelectableTreeView(single);
            view.SetBinding(ItemsProperty, itemsPath);
            return view;
        }

        /// <summary>
        /// Checks the node with the same Id as item, opens its parents and writes the choice to
        /// the BindingContext as a tap would.
        /// </summary>
        public void SetSelectedItem(ISelectedTreeView_Model item)
        {
            // The match is by Id, not by reference, so a model from another load of the data still
            // finds its node; an unknown Id changes nothing.
            var node = _nodes.FirstOrDefault(n => n.Model.Id == item.Id);
            if (node == null)
            {
                return;
            }

            // Opening every ancestor makes the checked node visible; a node at level 2 opens its
            // parent and its grandparent.
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                parent.SetExpanded(true);
            }
            Select(node, true);
        }

        private void BuildTree(IEnumerable<ISelectedTreeView_Model> items)
        {
            // Both the lookup list and the drawn rows are emptied, so a null Items leaves an empty
            // tree.
            _nodes.Clear();
            _rootLayout.Children.Clear();
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                AddNode(item, null, _rootLayout, 0);
            }
        }

        /// <summary>
        /// Adds the node's view to its parent's children layout, or to the root layout at level 0,
        /// then recurses into the children with level + 1, which sets their indent.
        /// </summary>
        private void AddNode(ISelectedTreeView_Model model, TreeNode parent, StackLayout layout, int level)
        {
            var node = new TreeNode(this, model, parent, level);
            _nodes.Add(node);
            layout.Children.Add(node.View);

            // InternalProvider leaves Children null when the server sent none.
            if (model.Children != null && model.HasChildren())
            {
                foreach (var child in model.Children)
                {
                    AddNode(child, node, node.ChildrenLayout, level + 1);
                }
            }
        }

        private void Select(TreeNode node, bool selected)
        {
            if (_single)
            {
                // Every other node is unticked before the tapped one is set, so at most one box
                // stays ticked. A second tap on the ticked box leaves none ticked and sets
                // ElementSelected to null.
                foreach (var other in _nodes.Where(n => n != node))
                {
                    other.CheckBox.IsToggled = false;
                }
                node.CheckBox.IsToggled = selected;
                if (BindingContext is ISelectableTreeViewViewModel_Single singleViewModel)
                {
                    singleViewModel.ElementSelected = selected ? node.Model : null;
                }
            }
            else
            {
                node.CheckBox.IsToggled = selected;
                if (BindingContext is ISelectableTreeViewViewModel_Multiple multipleViewModel)
                {
                    // The list is created on the first choice and then changed in place, so its
                    // setter runs only that once.
                    if (multipleViewModel.ElementsSelected == null)
                    {
                        multipleViewModel.ElementsSelected = new List<ISelectedTreeView_Model>();
                    }
                    // Removing by Id before adding keeps one entry per node, so ticking the same
                    // node twice still leaves a single entry.
                    multipleViewModel.ElementsSelected.RemoveAll(m => m.Id == node.Model.Id);
                    if (selected)
                    {
                        multipleViewModel.ElementsSelected.Add(node.Model);
                    }
                }
            }
        }

        /// <summary>
        /// One row (arrow, check box, title) and the hidden layout of its children.
        /// </summary>
        private class TreeNode
        {
            public ISelectedTreeView_Model Model { get; }
            public TreeNode Parent { get; }
            public ImageSwitch CheckBox { get; }
            public StackLayout ChildrenLayout { get; }
            public View View { get; }

            private readonly IconLabel _arrow;

            public TreeNode(SelectableTreeView tree, ISelectedTreeView_Model model, TreeNode parent, int level)
            {
                Model = model;
                Parent = parent;

                // A node without children keeps a transparent arrow, so its check box lines up
                // with those of its siblings.
                _arrow = new IconLabel
                {
                    Text = "md-keyboard-arrow-right",
                    FontSize = 22,
                    WidthRequest = 25,
                    VerticalOptions = LayoutOptions.Center,
                    Opacity = (model.Children != null && model.HasChildren()) ? 1 : 0
                };
                var arrowTap = new TapGestureRecognizer();
                arrowTap.Tapped += (s, e) => SetExpanded(!ChildrenLayout.IsVisible);
                _arrow.GestureRecognizers.Add(arrowTap);

                CheckBox = new ImageSwitch
                {
                    SourceOn = "ic_checkbox_on.png",
                    SourceOff = "ic_checkbox_off.png",
                    WidthRequest = 25,
                    HeightRequest = 25,
                    VerticalOptions = LayoutOptions.Center
                };
                // The switch reports its new state, which is passed on as is; the title tap below
                // inverts the box's current state, so both taps give the same result.
                CheckBox.OnTapGesture += (isActive, sender) => tree.Select(this, isActive);

                var title = new Label
                {
                    Text = model.Title,
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                var titleTap = new TapGestureRecognizer();
                titleTap.Tapped += (s, e) => tree.Select(this, !CheckBox.IsToggled);
                title.GestureRecognizers.Add(titleTap);

                // The indent grows by 20 per level from 10; a level 2 row starts 50 from the left.
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10 + level * 20, 8, 10, 8),
                    Children = { _arrow, CheckBox, title }
                };
                // Hidden at first, so every tree opens showing only its root nodes.
                ChildrenLayout = new StackLayout { Spacing = 0, IsVisible = false };
                View = new StackLayout { Spacing = 0, Children = { row, ChildrenLayout } };
            }

            /// <summary>
            /// Used by the arrow tap and by SetSelectedItem. It changes only this node, so child
            /// nodes keep their own open state.
            /// </summary>
            public void SetExpanded(bool expanded)
            {
                ChildrenLayout.IsVisible = expanded;
                _arrow.Text = expanded ? "md-keyboard-arrow-down" : "md-keyboard-arrow-right";
            }
        }
    }
}

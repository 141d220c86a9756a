// Stand-in for the phone's screen: the visible page read as text, each element the user can read or
// touch numbered, and what a touch on it does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    class Screen
    {
        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        /// <summary>The field that has the keyboard focus.</summary>
        static VisualElement _focused;

        readonly Host _host;
        readonly List<Item> _elements = new List<Item>();
        readonly StringBuilder _text = new StringBuilder();
        /// <summary>The AutomationId of the element being read: "tap" finds an element by it too.</summary>
        string _automationId;
        /// <summary>Whether the element being read or a view holding it is disabled: on Android it takes no touch, nor do the views inside it.</summary>
        bool _disabled;
        /// <summary>The list rows shown: each appears on the phone's screen (ListView.ItemAppearing) once it is read.</summary>
        readonly List<Action> _appearing = new List<Action>();

        public Screen(Host host)
        {
            _host = host;
            Read();
            // Every list row read fires ItemAppearing here, all at once after the whole page is
            // read. On a phone, only the rows that scroll into view fire it.
            _appearing.ForEach(appear => appear());
        }

        public string Text
        {
            get { return _text.ToString(); }
        }

        public Item Find(string target)
        {
            if (int.TryParse(target, out int number))
            {
                if (number < 1 || number > _elements.Count)
                {
                    throw new ArgumentException("pas d'élément " + number);
                }
                return _elements[number - 1];
            }
            return _elements.FirstOrDefault(e => string.Equals(e.Text, target, StringComparison.CurrentCultureIgnoreCase) || e.AutomationId == target)
                ?? _elements.FirstOrDefault(e => e.Text.IndexOf(target, StringComparison.CurrentCultureIgnoreCase) >= 0)
                ?? throw new ArgumentException("pas d'élément « " + target + " »");
        }

        void Read()
        {
            Page page = VisiblePage(out Page root);
            _text.AppendLine("== " + (page.Title ?? page.GetType().Name) + " ==");
            ReadBars(root, page);
            if (page.IsBusy)
            {
                _text.AppendLine("(occupé)");
            }
            ReadView(page, 0);
            var dialogs = UserDialogs.Instance as UserDialogsImpl;
            if (dialogs != null && dialogs.IsLoading)
            {
                _text.AppendLine("(chargement : " + dialogs.LoadingTitle + ")");
            }
            ReadQuestion();
            string messages = _host.TakeMessages();
            if (messages.Length > 0)
            {
                _text.AppendLine(messages);
            }
        }

        /// <summary>The page on top: the last popup, else the last modal page, else the main page's current page.</summary>
        Page VisiblePage(out Page root)
        {
            root = PopupNavigation.PopupStack.LastOrDefault()
                ?? _host.Activity?.ModalStack.LastOrDefault()
                ?? Application.Current.MainPage;
            Page page = root;
            while (true)
            {
                if (page is MasterDetailPage masterDetail)
                {
                    page = masterDetail.IsPresented ? masterDetail.Master : masterDetail.Detail;
                }
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>The menu button, the tabs and the toolbar of the pages that hold the visible one.</summary>
        void ReadBars(Page root, Page page)
        {
            var holders = new List<Page>();
            for (Element e = page; e != null && e != root.Parent; e = e.Parent)
            {
                if (e is Page p)
                {
                    holders.Insert(0, p);
                }
            }
            foreach (Page holder in holders)
            {
                if (holder is MasterDetailPage masterDetail)
                {
                    Add("☰ " + (masterDetail.IsPresented ? "Fermer le menu" : "Menu"), "Barre", () => masterDetail.IsPresented = !masterDetail.IsPresented);
                }
                if (holder is TabbedPage tabbed)
                {
                    foreach (Page tab in tabbed.Children)
                    {
                        Add((tab == tabbed.CurrentPage ? "● " : "○ ") + tab.Title, "Onglet", () => tabbed.CurrentPage = tab);
                    }
                }
            }
            foreach (Page holder in holders)
            {
                foreach (ToolbarItem item in holder.ToolbarItems)
                {
                    bool visible = (item.GetType().GetProperty("IsVisible")?.GetValue(item) as bool?) ?? true;
                    if (visible)
                    {
                        string icon = (item.IconImageSource as FileImageSource)?.File;
                        Add(FirstText(item.Text, icon, item.AutomationId), "Barre", () => ((IMenuItemController)item).Activate(), enabled: item.IsEnabled, automationId: item.AutomationId);
                    }
                }
            }
        }

        void ReadView(Element element, int depth)
        {
            // An element without an AutomationId answers to its holder's (a button inside a control).
            string holderId = _automationId;
            bool holderDisabled = _disabled;
            _automationId = element.AutomationId ?? holderId;
            _disabled = holderDisabled || (element is VisualElement view && !view.IsEnabled);
            try
            {
                ReadElement(element, depth);
            }
            finally
            {
                _automationId = holderId;
                _disabled = holderDisabled;
            }
        }

        void ReadElement(Element element, int depth)
        {
            if (element is DatePicker shownOrNot)
            {
                // On Android a DatePicker asked for the focus opens its date dialog, shown or not.
                shownOrNot.FocusChangeRequested -= _host.OnDateFocusRequested;
                shownOrNot.FocusChangeRequested += _host.OnDateFocusRequested;
            }
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            bool tappable = Tappable(element);
            switch (element)
            {
                case Label label:
                    string text = LabelText(label);
                    if (!string.IsNullOrEmpty(text) || tappable)
                    {
                        // Italics tell the user something (e.g. a change not yet sent): shown as a word.
                        text = label.FontAttributes.HasFlag(FontAttributes.Italic) ? text + " (italique)" : text;
                        Add(text ?? label.AutomationId, tappable ? "Lien" : null, tappable ? Tapper(label) : null, depth);
                    }
                    return;
                case Button button:
                    Add(FirstText(button.Text, (button.ImageSource as FileImageSource)?.File, button.AutomationId), "Bouton", () => button.SendClicked(), depth, button.IsEnabled);
                    return;
                case Entry entry:
                    AddField(entry, entry.Placeholder, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('•', entry.Text.Length) : entry.Text, depth);
                    return;
                case Editor editor:
                    AddField(editor, editor.Placeholder, editor.Text, depth);
                    return;
                case SearchBar search:
                    AddField(search, search.Placeholder, search.Text, depth);
                    return;
                case RadioButton radio:
                    Add((radio.IsChecked ? "(•) " : "( ) ") + radio.Content, "Radio", () => radio.IsChecked = true, depth, radio.IsEnabled);
                    return;
                case Switch toggle:
                    Add((toggle.IsToggled ? "[x]" : "[ ]") + " " + toggle.AutomationId, "Interrupteur", () => toggle.IsToggled = !toggle.IsToggled, depth, toggle.IsEnabled);
                    return;
                case Picker picker:
                    Add(picker.Title + " : " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "—")
                        + " {" + string.Join(" | ", picker.Items) + "}", "Liste", null, depth, picker.IsEnabled, picked: item => Choose(picker, item));
                    return;
                case DatePicker date:
                    Add(date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format, CultureInfo.CurrentCulture), "Date", null, depth, date.IsEnabled,
                        picked: item => date.Date = DateTime.Parse(item, CultureInfo.CurrentCulture));
                    return;
                case ListView list:
                    ReadList(list, depth);
                    return;
                case Image image:
                    if (tappable)
                    {
                        // An image is listed only when it takes a tap. The phone's screen also
                        // shows images that can't be touched, but this text page leaves them out.
                        Add(FirstText(image.AutomationId, (image.Source as FileImageSource)?.File), "Image", Tapper(image), depth);
                    }
                    return;
            }
            if (tappable)
            {
                // A card or row touched as one: its texts are shown on its line, its own buttons below.
                Add(FirstText(element.AutomationId, Texts(element)), "Zone", Tapper((View)element), depth);
                foreach (Element child in ((IElementController)element).LogicalChildren)
                {
                    ReadInteractive(child, depth + 1);
                }
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                ReadView(child, depth);
            }
        }

        void ReadList(ListView list, int depth)
        {
            if (list.HeaderElement != null)
            {
                ReadView(list.HeaderElement, depth);
            }
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    _text.AppendLine(new string(' ', depth * 2) + "-- " + Texts(group.HeaderContent));
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        // A row tap goes straight to NotifyRowTapped with the group and row index.
                        // Scrolling, touch feedback and the renderer's own handling of the touch
                        // are skipped.
                        ReadCell(list, group[i], () => list.NotifyRowTapped(groupIndex, index, group[index]), depth);
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    int index = i;
                    ReadCell(list, items[i], () => list.NotifyRowTapped(index, items[index]), depth);
                }
            }
            if (list.FooterElement != null)
            {
                ReadView(list.FooterElement, depth);
            }
        }

        void ReadCell(ListView list, Cell cell, Action tap, int depth)
        {
            _appearing.Add(() => list.SendCellAppearing(cell));
            Add(Texts(cell), "Ligne", tap, depth, cell.IsEnabled);
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                ReadInteractive(viewCell.View, depth + 1);
            }
        }

        /// <summary>The parts of a row or card that take a touch of their own.</summary>
        void ReadInteractive(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is Button || element is Entry || element is Editor || element is Switch || element is Picker
                || Tappable(element))
            {
                ReadView(element, depth);
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                ReadInteractive(child, depth);
            }
        }

        void ReadQuestion()
        {
            if (_host.Alert != null)
            {
                AlertArguments alert = _host.Alert;
                _text.AppendLine("-- " + alert.Title + " --");
                _text.AppendLine(alert.Message);
                _text.AppendLine("[yes] " + alert.Accept + (alert.Cancel != null ? "   [no] " + alert.Cancel : string.Empty));
            }
            if (_host.ActionSheet != null)
            {
                ActionSheetArguments sheet = _host.ActionSheet;
                _text.AppendLine("-- " + sheet.Title + " --");
                foreach (string button in sheet.Buttons.Where(b => b != null))
                {
                    string choice = button;
                    Add(choice, "Choix", () => _host.Choose(choice));
                }
                if (sheet.Cancel != null)
                {
                    _text.AppendLine("[no] " + sheet.Cancel);
                }
            }
            if (_host.DateDialog != null)
            {
                DatePicker date = _host.DateDialog;
                _text.AppendLine("-- Calendrier --");
                Add(date.Date.ToString("dd/MM/yyyy", CultureInfo.CurrentCulture), "Date", null, enabled: true,
                    picked: item =>
                    {
                        _host.CloseDateDialog();
                        date.Date = DateTime.Parse(item, CultureInfo.CurrentCulture);
                    });
            }
        }

        void AddField(InputView field, string placeholder, string value, int depth)
        {
            Add((placeholder ?? field.AutomationId) + " : " + (value ?? string.Empty), "Champ", () => Focus(field), depth, field.IsEnabled,
                typed: text =>
                {
                    Focus(field);
                    field.Text = text;
                });
        }

        static void Focus(VisualElement field)
        {
            if (_focused == field)
            {
                return;
            }
            if (_focused != null)
            {
                ((IVisualElementController)_focused).SetValueFromRenderer(IsFocusedKey, false);
            }
            _focused = field;
            // As on Android, a view the app unfocuses (Unfocus()) loses the focus: a tap focuses it again.
            field.FocusChangeRequested -= OnUnfocusRequested;
            field.FocusChangeRequested += OnUnfocusRequested;
            ((IVisualElementController)field).SetValueFromRenderer(IsFocusedKey, true);
        }

        static void OnUnfocusRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (!e.Focus && _focused == sender)
            {
                _focused = null;
                ((IVisualElementController)sender).SetValueFromRenderer(IsFocusedKey, false);
                e.Result = true;
            }
        }

        static void Choose(Picker picker, string item)
        {
            int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, item, StringComparison.CurrentCultureIgnoreCase)));
            if (index < 0)
            {
                throw new ArgumentException("pas de choix « " + item + " »");
            }
            picker.SelectedIndex = index;
        }

        static Action Tapper(View view)
        {
            return () =>
            {
                foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    tap.SendTapped(view);
                }
            };
        }

        static bool Tappable(Element element)
        {
            return element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        static string LabelText(Label label)
        {
            return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
        }

        /// <summary>Every text shown inside an element, joined.</summary>
        static string Texts(object element)
        {
            var texts = new List<string>();
            Collect(element as Element, texts);
            return string.Join(" | ", texts);
        }

        static void Collect(Element element, List<string> texts)
        {
            switch (element)
            {
                case null:
                    return;
                case VisualElement visual when !visual.IsVisible:
                    return;
                case TextCell textCell:
                    texts.Add(textCell.Text);
                    if (!string.IsNullOrEmpty(textCell.Detail))
                    {
                        texts.Add(textCell.Detail);
                    }
                    return;
                case ViewCell viewCell:
                    Collect(viewCell.View, texts);
                    return;
                case Label label:
                    string text = LabelText(label);
                    if (!string.IsNullOrEmpty(text))
                    {
                        texts.Add(text);
                    }
                    return;
                case Button button when !string.IsNullOrEmpty(button.Text):
                    texts.Add(button.Text);
                    return;
                case Entry entry:
                    texts.Add(entry.Text ?? entry.Placeholder);
                    return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, texts);
            }
        }

        static string FirstText(params string[] texts)
        {
            return texts.FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "?";
        }

        void Add(string text, string kind, Action tap, int depth = 0, bool enabled = true, Action<string> typed = null, Action<string> picked = null, string automationId = null)
        {
            enabled = enabled && !_disabled;
            var element = new Item(_elements.Count + 1, text ?? string.Empty, tap, enabled, typed, picked) { AutomationId = automationId ?? _automationId };
            _elements.Add(element);
            _text.AppendLine(new string(' ', depth * 2) + "[" + element.Number + "] " + (kind != null ? kind + " " : string.Empty) + element.Text + (enabled ? string.Empty : " (inactif)"));
        }

        public class Item
        {
            readonly Action _tap;
            readonly Action<string> _typed;
            readonly Action<string> _picked;

            public Item(int number, string text, Action tap, bool enabled, Action<string> typed, Action<string> picked)
            {
                Number = number;
                Text = text;
                Enabled = enabled;
                _tap = tap;
                _typed = typed;
                _picked = picked;
            }

            public int Number { get; }
            public string Text { get; }
            public string AutomationId { get; set; }
            public bool Enabled { get; }

            public void Tap()
            {
                // A Picker or a DatePicker has no tap action, only a pick action. On Android a
                // touch opens its choice dialog, but here the value must be given with pick, and a
                // tap on it throws. An element with neither action is accepted and does nothing.
                Check(_tap != null || _picked == null, "se choisit avec pick");
                _tap?.Invoke();
            }

            public void Type(string text)
            {
                Check(_typed != null, "n'est pas un champ");
                _typed(text);
            }

            public void Pick(string item)
            {
                Check(_picked != null, "n'est pas une liste");
                _picked(item);
            }

            void Check(bool possible, string what)
            {
                if (!possible)
                {
                    throw new ArgumentException("[" + Number + "] " + what);
                }
                if (!Enabled)
                {
                    throw new ArgumentException("[" + Number + "] est inactif");
                }
            }
        }
    }
}

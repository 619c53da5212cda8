// Stand-in for the Android Forms renderer/platform (Xamarin.Forms.Platform.Android): the renderers'
// part - what is on the screen, written as text, one element a line: the shown page with its title,
// tabs and toolbar, the popups over it and an open dialog; and what input can reach there (the
// targets of the typed commands), which is only the top layer, as on a touch screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace ConsoleForms
{
    /// <summary>Something a command can reach: its kind (tap, item, field, enter, picker, switch, check, tab, scanner),
    /// the texts it is found by, and what the command does (an optional reply).</summary>
    internal sealed class Target
    {
        public string Kind;
        public string[] Keys;
        public Func<string, string> Do;
    }

    internal sealed class ScreenText
    {
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        private readonly StringBuilder text = new StringBuilder();
        private readonly List<string> texts = new List<string>();
        private List<string> line;
        private bool active;
        private string lastLabel;

        public readonly List<Target> Targets = new List<Target>();

        public override string ToString() => text.ToString();

        /// <summary>The pages shown from the root (the top modal page) on: a flyout page's flyout and detail, a navigation, tabbed or
        /// carousel page's current page; in front only: the flyout while it is presented, else the detail.</summary>
        public static List<Page> ShownPages(Application app, bool front)
        {
            var pages = new List<Page>();
            Page root = app?.MainPage;
            if (root != null && root.Navigation.ModalStack.Count > 0)
            {
                root = root.Navigation.ModalStack[root.Navigation.ModalStack.Count - 1];
            }
            AddShown(root, pages, front);
            return pages;
        }

        private static void AddShown(Page page, List<Page> pages, bool front)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    if (!front || flyout.IsPresented) { AddShown(flyout.Flyout, pages, front); }
                    if (!front || !flyout.IsPresented) { AddShown(flyout.Detail, pages, front); }
                    break;
                case NavigationPage navigation: AddShown(navigation.CurrentPage, pages, front); break;
                case TabbedPage tabbed: AddShown(tabbed.CurrentPage, pages, front); break;
                case CarouselPage carousel: AddShown(carousel.CurrentPage, pages, front); break;
            }
        }

        public static ScreenText Build(Application app, object dialog)
        {
            var screen = new ScreenText();
            IReadOnlyList<PopupPage> popups = PopupNavigation.Instance.PopupStack;
            screen.active = popups.Count == 0 && dialog == null;
            List<Page> path = ShownPages(app, true);
            if (path.Count > 0)
            {
                screen.Page(path);
            }
            for (int i = 0; i < popups.Count; i++)
            {
                screen.active = i == popups.Count - 1 && dialog == null;
                screen.text.AppendLine("-- popup" + (string.IsNullOrEmpty(popups[i].Title) ? "" : ": " + popups[i].Title) + " --");
                screen.Children(popups[i], 0);
            }
            screen.active = true;
            screen.Dialog(dialog);
            return screen;
        }

        private void Page(List<Page> path)
        {
            Page page = path[path.Count - 1];
            text.AppendLine("== " + page.Title + " ==");
            View titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
            {
                Node(titleView, 0);
            }
            foreach (TabbedPage tabbed in path.OfType<TabbedPage>())
            {
                text.AppendLine("tabs: " + string.Join(" | ", tabbed.Children.Select(t => t == tabbed.CurrentPage ? "*" + t.Title + "*" : t.Title)));
                foreach (Page tab in tabbed.Children)
                {
                    Add("tab", null, _ => { tabbed.CurrentPage = tab; return null; }, tab.Title);
                }
            }
            // Every toolbar item of every page on the path is listed inline in one row, regardless
            // of its Order or Priority; on Android, Secondary items go into the overflow menu
            // instead.
            var items = path.SelectMany(p => p.ToolbarItems).ToList();
            if (items.Count > 0)
            {
                // An item without text is shown and found by its icon's name.
                text.AppendLine("toolbar: " + string.Join(" ", items.Select(t => "[" + First(t.Text, ImageName(t.IconImageSource)) + "]" + (t.IsEnabled ? "" : " (disabled)"))));
                foreach (ToolbarItem item in items)
                {
                    Add("tap", null, _ => item.IsEnabled ? Do(() => ((IMenuItemController)item).Activate()) : "(disabled)", First(item.Text, ImageName(item.IconImageSource)), item.StyleId, item.AutomationId);
                }
            }
            Children(page, 0);
        }

        private void Dialog(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    DialogText("alert", alert.Title, alert.Message);
                    DialogButtons(new[] { alert.Accept, alert.Cancel }, b => alert.SetResult(b == alert.Accept));
                    break;
                case ActionSheetArguments sheet:
                    DialogText("choose", sheet.Title, null);
                    DialogButtons(sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }), b => sheet.SetResult(b));
                    break;
                case Prompt prompt:
                    DialogText("prompt", prompt.Args.Title, prompt.Args.Message);
                    Emit(0, First(prompt.Args.Placeholder, "text") + ": \"" + prompt.Text + "\"", null);
                    Add("field", null, v => { prompt.Text = v; return null; }, prompt.Args.Placeholder, "text");
                    Add("enter", null, _ => Answer(() => prompt.Args.SetResult(prompt.Text)), prompt.Args.Placeholder, "text");
                    DialogButtons(new[] { prompt.Args.Accept, prompt.Args.Cancel }, b => prompt.Args.SetResult(b == prompt.Args.Accept ? prompt.Text : null));
                    break;
            }
        }

        private void DialogText(string kind, string title, string message)
        {
            text.AppendLine("-- " + kind + (string.IsNullOrEmpty(title) ? "" : ": " + title) + " --");
            if (!string.IsNullOrEmpty(message))
            {
                Emit(0, OneLine(message), null);
            }
        }

        private void DialogButtons(IEnumerable<string> buttons, Action<string> answer)
        {
            var shown = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
            text.AppendLine(string.Join(" ", shown.Select(b => "[" + b + "]")));
            foreach (string button in shown)
            {
                Add("tap", null, _ => Answer(() => answer(button)), button);
            }
        }

        private static string Answer(Action answer)
        {
            ConsolePlatform.CloseDialog();
            answer();
            return null;
        }

        private void Node(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            int first = texts.Count;
            switch (element)
            {
                case Label label:
                    // Spans are joined into one text, and none of their gesture recognizers
                    // becomes a target; on Android, a tap on a span that has a
                    // TapGestureRecognizer fires that recognizer.
                    string labelText = OneLine(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                    if (!string.IsNullOrEmpty(labelText))
                    {
                        Emit(depth, labelText, labelText);
                        lastLabel = labelText;
                    }
                    break;
                case Button button:
                    Emit(depth, "[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)"), button.Text);
                    // A command only calls SendClicked, so the button's Pressed and Released
                    // events are never raised, whereas a touch on Android raises both around
                    // Clicked.
                    Add("tap", button, _ => Do(button.SendClicked), button.Text, button.StyleId, button.AutomationId);
                    break;
                case ImageButton imageButton:
                    string imageButtonName = First(ImageName(imageButton.Source), imageButton.StyleId, "image");
                    Emit(depth, "[" + imageButtonName + "]", imageButtonName);
                    Add("tap", imageButton, _ => Do(imageButton.SendClicked), imageButtonName, imageButton.StyleId, imageButton.AutomationId);
                    break;
                case Entry entry: Field(depth, entry, entry.Placeholder, entry.IsPassword, entry.SendCompleted); break;
                case Editor editor: Field(depth, editor, editor.Placeholder, false, editor.SendCompleted); break;
                case SearchBar search: Field(depth, search, search.Placeholder ?? "search", false, search.OnSearchButtonPressed); break;
                case Switch toggle:
                    string switchName = NearLabel(toggle);
                    Emit(depth, "switch " + switchName + ": " + (toggle.IsToggled ? "on" : "off"), null);
                    Add("switch", toggle, _ => { toggle.IsToggled = !toggle.IsToggled; return null; }, switchName, toggle.StyleId, toggle.AutomationId);
                    break;
                case CheckBox check:
                    string checkName = NearLabel(check);
                    Emit(depth, (check.IsChecked ? "[x] " : "[ ] ") + checkName, null);
                    Add("check", check, _ => { check.IsChecked = !check.IsChecked; return null; }, checkName, check.StyleId, check.AutomationId);
                    break;
                case Picker picker:
                    Emit(depth, "pick " + First(picker.Title, lastLabel) + ": " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + " (" + string.Join(" | ", picker.Items) + ")", null);
                    // The picked index is set at once from the typed value; Android instead opens
                    // a dialog that lists the items and changes nothing until one is chosen there.
                    Add("picker", picker, v => Choose(picker.Items, v, i => picker.SelectedIndex = i), picker.Title, picker.StyleId, picker.AutomationId, lastLabel);
                    break;
                case DatePicker date:
                    Emit(depth, "date " + lastLabel + ": " + date.Date.ToString(date.Format), null);
                    // The typed text goes through DateTime.Parse and is set directly, in place of
                    // the calendar dialog that Android opens; text that does not parse throws a
                    // FormatException out of the command.
                    Add("picker", date, v => { date.Date = DateTime.Parse(v); return null; }, date.StyleId, date.AutomationId, lastLabel, "date");
                    break;
                case Image image:
                    string imageName = ImageName(image.Source);
                    if (imageName != null)
                    {
                        Emit(depth, "<" + imageName + ">", imageName);
                    }
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        Emit(depth, "(busy)", null);
                    }
                    break;
                case ProgressBar progress: Emit(depth, "progress " + Math.Round(progress.Progress * 100) + "%", null); break;
                case WebView web:
                    // No page is loaded, only its source printed, cut to 60 characters, so
                    // Navigating and Navigated are never raised, unlike Android's web view.
                    string source = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? html.Html : null;
                    Emit(depth, "web: " + Short(OneLine(source)), null);
                    break;
                case ZXingScannerView scanner:
                    Emit(depth, "[scanner" + (scanner.IsScanning ? "" : " off") + "]", "scanner");
                    Add("scanner", scanner, v => Barcodes.Scan(scanner, v), "scanner", scanner.StyleId);
                    break;
                case ListView list: List(list, depth); break;
                case ItemsView items: Items(items, depth); break;
                case Cell cell: CellText(cell); break;
                default: Children(element, depth + 1); break;
            }
            // Only the first TapGestureRecognizer is used, and its NumberOfTapsRequired is
            // ignored, so a single command fires it; on Android, each tap recognizer on the view
            // is heard, and one that needs two taps fires only on a double tap.
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            {
                Add("tap", view, _ => Do(() => tap.SendTapped(view)), texts.Skip(first).Concat(new[] { view.StyleId, view.AutomationId }).ToArray());
            }
        }

        private void Children(Element element, int depth)
        {
            foreach (Element child in Ordered(element))
            {
                Node(child, depth);
            }
        }

        /// <summary>The element's children in the order they are seen: a grid's by row, then column.</summary>
        private static List<Element> Ordered(Element element)
        {
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            return (element is Grid ? children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn) : children).ToList();
        }

        private void Field(int depth, InputView input, string placeholder, bool password, Action enter)
        {
            string name = First(placeholder, input.StyleId, lastLabel, "text");
            // A non-empty password shows as three asterisks whatever its length, where Android
            // shows one dot per character.
            Emit(depth, name + ": \"" + (password && !string.IsNullOrEmpty(input.Text) ? "***" : input.Text) + "\"", null);
            string[] keys = { placeholder, input.StyleId, input.AutomationId, lastLabel };
            Add("field", input, v => { input.Text = v; return null; }, keys);
            Add("enter", input, _ => Do(enter), keys);
        }

        private void List(ListView list, int depth)
        {
            Header(list.HeaderElement, depth);
            // Every cell is written out, with no scrolling, so rows far down the list are listed
            // and reachable; Android's list view builds and shows only the rows on screen.
            var cells = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    ITemplatedItemsList<Cell> group = cells.GetGroup(g);
                    Row(depth + 1, "# ", () => CellText(group.HeaderContent), null);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        Cell cell = group[i];
                        Row(depth + 1, "- ", () => CellText(cell), () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    int index = i;
                    Cell cell = cells[i];
                    Row(depth + 1, "- ", () => CellText(cell), () => list.NotifyRowTapped(index, cell));
                }
            }
            Header(list.FooterElement, depth);
        }

        private void Header(Element header, int depth)
        {
            if (header is View view)
            {
                Node(view, depth);
            }
            else if (header != null)
            {
                Emit(depth, header.ToString(), null);
            }
        }

        private void CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    Emit(0, textCell.Text, textCell.Text);
                    Emit(0, textCell.Detail, textCell.Detail);
                    break;
                case SwitchCell switchCell:
                    Emit(0, switchCell.Text + ": " + (switchCell.On ? "on" : "off"), switchCell.Text);
                    Add("switch", null, _ => { switchCell.On = !switchCell.On; return null; }, switchCell.Text);
                    break;
                case EntryCell entryCell:
                    Emit(0, entryCell.Label + ": \"" + entryCell.Text + "\"", entryCell.Label);
                    Add("field", null, v => { entryCell.Text = v; return null; }, entryCell.Label, entryCell.Placeholder);
                    Add("enter", null, _ => Do(((IEntryCellController)entryCell).SendCompleted), entryCell.Label, entryCell.Placeholder);
                    break;
                case ViewCell viewCell: Node(viewCell.View, 0); break;
            }
        }

        private void Items(ItemsView items, int depth)
        {
            // The whole ItemsSource is enumerated, and each item gets a view and a row with no
            // scrolling or recycling; Android's RecyclerView creates views only for the rows in
            // sight.
            var list = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (list.Count == 0)
            {
                Header(items.EmptyView as View ?? (items.EmptyView == null ? null : new Label { Text = items.EmptyView.ToString() }), depth);
                return;
            }
            var groupable = items as GroupableItemsView;
            foreach (object item in list)
            {
                if (groupable != null && groupable.IsGrouped)
                {
                    Row(depth + 1, "# ", () => ItemView(items, groupable.GroupHeaderTemplate, item), null);
                    foreach (object child in (IEnumerable)item)
                    {
                        ItemRow(items, child, depth);
                    }
                }
                else
                {
                    ItemRow(items, item, depth);
                }
            }
        }

        private void ItemRow(ItemsView items, object item, int depth)
        {
            Action select = null;
            if (items is SelectableItemsView selectable && selectable.SelectionMode == SelectionMode.Single)
            {
                select = () => selectable.SelectedItem = item;
            }
            else if (items is SelectableItemsView multiple && multiple.SelectionMode == SelectionMode.Multiple)
            {
                select = () => { if (!multiple.SelectedItems.Remove(item)) { multiple.SelectedItems.Add(item); } };
            }
            Row(depth + 1, "- ", () => ItemView(items, items.ItemTemplate, item), select);
        }

        /// <summary>The item's view from the template, made once per item with the item as its BindingContext, as the native list's view holder does.</summary>
        private void ItemView(ItemsView items, DataTemplate template, object item)
        {
            if (template == null)
            {
                Emit(0, item?.ToString(), item?.ToString());
                return;
            }
            Dictionary<object, View> views = itemViews.GetOrCreateValue(items);
            if (item == null || !views.TryGetValue(item, out View view))
            {
                DataTemplate chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : template;
                view = (View)chosen.CreateContent();
                view.BindingContext = item;
                items.AddLogicalChild(view);
                if (item != null)
                {
                    views[item] = view;
                }
            }
            Node(view, 0);
        }

        /// <summary>One list row: the texts of its cell or view on one line; the row is an "item" target found by them.</summary>
        private void Row(int depth, string mark, Action content, Action tap)
        {
            int first = texts.Count;
            var outer = line;
            line = new List<string>();
            content();
            var parts = line;
            line = outer;
            if (parts.Count > 0)
            {
                Emit(depth, mark + string.Join(" | ", parts), null);
            }
            if (tap != null)
            {
                Add("item", null, _ => Do(tap), texts.Skip(first).ToArray());
            }
        }

        private void Emit(int depth, string shown, string key)
        {
            if (key != null)
            {
                texts.Add(key);
            }
            if (string.IsNullOrEmpty(shown))
            {
                return;
            }
            if (line != null)
            {
                line.Add(shown);
            }
            else
            {
                text.Append(' ', depth * 2).AppendLine(shown);
            }
        }

        private void Add(string kind, VisualElement element, Func<string, string> action, params string[] keys)
        {
            if (active)
            {
                Targets.Add(new Target { Kind = kind, Keys = keys, Do = v => element == null || element.IsEnabled ? action(v) : "(disabled)" });
            }
        }

        /// <summary>A switch or check box is named by the label beside it in its layout, else by the label before it.</summary>
        private string NearLabel(View view)
        {
            var siblings = view.Parent is Layout layout ? Ordered(layout) : new List<Element>();
            int at = siblings.IndexOf(view);
            var labels = siblings.Take(Math.Max(at, 0)).Reverse().Concat(siblings.Skip(at + 1)).OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text));
            return labels.FirstOrDefault()?.Text ?? view.StyleId ?? lastLabel;
        }

        private static string Choose(IList<string> items, string value, Action<int> select)
        {
            int index = ConsolePlatform.Match(items.Select(i => new[] { i }).ToList(), value ?? "");
            if (index < 0)
            {
                return "no such item: " + value;
            }
            select(index);
            return null;
        }

        private static string Do(Action action)
        {
            action();
            return null;
        }

        private static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return Path.GetFileName(file.File);
                case UriImageSource uri: return uri.Uri == null ? null : Path.GetFileName(uri.Uri.AbsolutePath);
                case null: return null;
                default: return "image";
            }
        }

        private static string First(params string[] names) => names.FirstOrDefault(n => !string.IsNullOrEmpty(n));

        private static string OneLine(string value) => value?.Replace("\r\n", " / ").Replace("\n", " / ").Trim();

        private static string Short(string value) => value == null || value.Length <= 60 ? value : value.Substring(0, 57) + "...";
    }
}

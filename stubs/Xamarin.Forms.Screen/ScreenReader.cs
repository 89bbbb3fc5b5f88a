// Stand-in for the phone's screen: reads what the current Xamarin.Forms page shows as plain text, numbering what can be touched.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Plugin.Iconize;

namespace Xamarin.Forms.Screen
{
    /// <summary>
    /// Something on the screen a user can touch or type into, numbered as shown.
    /// </summary>
    internal sealed class Target
    {
        public int Number { get; set; }

        /// <summary>button, toolbar, label, entry, editor or switch.</summary>
        public string Kind { get; set; }

        public string Text { get; set; }

        /// <summary>The placeholder of a field, or the icon of a toolbar item.</summary>
        public string Hint { get; set; }

        public string AutomationId { get; set; }

        /// <summary>The list row it is in, 0 when outside lists.</summary>
        public int Row { get; set; }

        public object Control { get; set; }
    }

    /// <summary>
    /// One reading of the screen, made on the UI thread: the text and the targets in it.
    /// </summary>
    internal sealed class ScreenReader
    {
        private readonly StringBuilder _text = new StringBuilder();
        private int _rows;
        private int _row;

        public List<Target> Targets { get; } = new List<Target>();

        public string Text => _text.ToString();

        /// <summary>
        /// The page on top: the last modal page, else the main page.
        /// </summary>
        public static Page Top(Application app) =>
            app?.MainPage == null ? null : app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

        public static ScreenReader Read(Application app)
        {
            var reader = new ScreenReader();
            var top = Top(app);
            if (top == null)
            {
                reader.Line(0, "(no page)");
                return reader;
            }
            reader.Bar(top, app.MainPage.Navigation.ModalStack.Count > 0);
            reader.Page(top, 0);
            return reader;
        }

        /// <summary>
        /// The action bar: the shown page's title and the visible toolbar items of the pages on the way to it.
        /// </summary>
        private void Bar(Page top, bool modal)
        {
            var chain = new List<Page>();
            for (var page = top; page != null; page = (page as NavigationPage)?.CurrentPage ?? (page as MultiPage<Page>)?.CurrentPage)
            {
                chain.Add(page);
            }
            var navigation = chain.OfType<NavigationPage>().LastOrDefault();
            var shown = navigation?.CurrentPage ?? top;
            if (navigation != null && !NavigationPage.GetHasNavigationBar(shown))
            {
                return;
            }
            var back = navigation != null && navigation.Navigation.NavigationStack.Count > 1 ? "< " : string.Empty;
            Line(0, $"== {back}{shown.Title}{(modal ? " (modal)" : string.Empty)} ==");
            var items = chain.SelectMany(p => p.ToolbarItems).Where(i => !(i is IconToolbarItem icon) || icon.IsVisible).ToList();
            if (items.Count > 0)
            {
                Line(0, "toolbar: " + string.Join("  ", items.Select(i =>
                {
                    var icon = (i as IconToolbarItem)?.Icon;
                    var number = Add("toolbar", i.Text, i, icon, i.AutomationId);
                    return $"[{number}] {i.Text}{(icon != null ? $" ({icon})" : string.Empty)}{(i.IsEnabled ? string.Empty : " (disabled)")}";
                })));
            }
        }

        private void Page(Page page, int depth)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    Page(navigation.CurrentPage, depth);
                    break;
                case MultiPage<Page> tabs:
                    Line(depth, "tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"[{c.Title}]" : c.Title)));
                    if (tabs.CurrentPage != null)
                    {
                        Page(tabs.CurrentPage, depth + 1);
                    }
                    break;
                default:
                    Children(page, depth);
                    break;
            }
        }

        private void Children(Element element, int depth)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                if (child is View view)
                {
                    View(view, depth);
                }
            }
        }

        private void View(View view, int depth)
        {
            if (!view.IsVisible)
            {
                return;
            }
            var state = view.IsEnabled ? string.Empty : " (disabled)";
            switch (view)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (label.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    {
                        Line(depth, $"[{Add("label", text, label, null, label.AutomationId)}] {text}{state}");
                    }
                    else if (!string.IsNullOrEmpty(text))
                    {
                        Line(depth, text);
                    }
                    break;
                case Button button:
                    Line(depth, $"[{Add("button", button.Text, button, null, button.AutomationId)}] {button.Text}{state}");
                    break;
                case InputView input when input is Entry || input is Editor:
                    var kind = input is Entry ? "entry" : "editor";
                    var hint = (input as Entry)?.Placeholder ?? ((Editor)input).Placeholder;
                    var secret = (input as Entry)?.IsPassword == true ? " (password)" : string.Empty;
                    var placeholder = string.IsNullOrEmpty(hint) ? string.Empty : $" placeholder \"{hint}\"";
                    Line(depth, $"[{Add(kind, input.Text, input, hint, input.AutomationId)}] {kind} \"{input.Text}\"{placeholder}{secret}{state}");
                    break;
                case Switch toggle:
                    Line(depth, $"[{Add("switch", null, toggle, null, toggle.AutomationId)}] switch {(toggle.IsToggled ? "on" : "off")}{state}");
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        Line(depth, "(busy)");
                    }
                    break;
                case ListView list:
                    List(list, depth);
                    break;
                default:
                    Children(view, depth);
                    break;
            }
        }

        /// <summary>
        /// The list's header, its rows (cells made from the ItemTemplate as the platform makes them), and its footer.
        /// </summary>
        private void List(ListView list, int depth)
        {
            if (list.Header is View header)
            {
                View(header, depth);
            }
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < items.Count; i++)
            {
                if (list.IsGroupingEnabled)
                {
                    var group = items.GetGroup(i);
                    Cell(group.HeaderContent, depth);
                    for (var j = 0; j < group.Count; j++)
                    {
                        Row(group[j], depth + 1);
                    }
                }
                else
                {
                    Row(items[i], depth);
                }
            }
            if (list.Footer is View footer)
            {
                View(footer, depth);
            }
        }

        private void Row(Cell cell, int depth)
        {
            _row = ++_rows;
            Line(depth, $"row {_row}:");
            Cell(cell, depth + 1);
            _row = 0;
        }

        private void Cell(Cell cell, int depth)
        {
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    View(viewCell.View, depth);
                    break;
                case TextCell textCell:
                    Line(depth, string.Join(" - ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))));
                    break;
            }
        }

        private int Add(string kind, string text, object control, string hint, string automationId)
        {
            var target = new Target { Number = Targets.Count + 1, Kind = kind, Text = text, Hint = hint, AutomationId = automationId, Row = _row, Control = control };
            Targets.Add(target);
            return target.Number;
        }

        private void Line(int depth, string text) => _text.Append(' ', depth * 2).Append(text).Append('\n');
    }
}

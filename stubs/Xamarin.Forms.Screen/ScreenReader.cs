// Stand-in for the phone's screen: reads what the current Xamarin.Forms page shows as plain text, numbering what can be touched.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Plugin.Iconize;

namespace Xamarin.Forms.Screen
{
    /// <summary>Something to touch or type into, numbered as shown; Hint: placeholder or icon; Row: its list row, 0 outside lists.</summary>
    internal sealed record Target(int Number, string Kind, string Text, string Hint, string AutomationId, int Row, object Control);

    /// <summary>One reading of the screen, made on the UI thread: the text and the targets in it.</summary>
    internal sealed class ScreenReader
    {
        private readonly StringBuilder _text = new StringBuilder();
        private int _rows;
        private int _row;

        public List<Target> Targets { get; } = new List<Target>();

        public string Text => _text.ToString();

        /// <summary>The page on top: the last modal page, else the main page.</summary>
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

        /// <summary>The action bar: the shown page's title ("&lt;" when back pops a page) and the visible toolbar items of the pages on the way to it.</summary>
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
            var back = navigation?.Navigation.NavigationStack.Count > 1 ? "< " : string.Empty;
            Line(0, $"== {back}{shown.Title}{(modal ? " (modal)" : string.Empty)} ==");
            var items = chain.SelectMany(p => p.ToolbarItems).Where(i => (i as IconToolbarItem)?.IsVisible != false).Select(i =>
            {
                var icon = i is IconToolbarItem iconItem ? $"{iconItem.Icon}{ColorName(iconItem.IconColor)}" : null;
                return $"[{Add("toolbar", i.Text, icon, i.AutomationId, i)}] {i.Text}{(icon != null ? $" ({icon})" : string.Empty)}{(i.IsEnabled ? string.Empty : " (disabled)")}";
            }).ToList();
            if (items.Count > 0)
            {
                Line(0, "toolbar: " + string.Join("  ", items));
            }
        }

        /// <summary>
        /// A background colour shown by its key in the app's resources, e.g. (SuccessColor).
        /// </summary>
        private static string ResourceName(Color color) =>
            Application.Current.Resources.Where(x => x.Value is Color c && c == color && color != Color.Default).Select(x => $" ({x.Key})").FirstOrDefault() ?? string.Empty;

        /// <summary>
        /// The icon colours the app uses, by name.
        /// </summary>
        private static string ColorName(Color color) =>
            color == Color.Red ? " red" : color == Color.Green ? " green" : string.Empty;

        private void Page(Page page, int depth)
        {
            var tabs = page as MultiPage<Page>;
            if (tabs != null)
            {
                Line(depth, "tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"[{c.Title}]" : c.Title)));
            }
            var shown = (page as NavigationPage)?.CurrentPage ?? tabs?.CurrentPage;
            if (shown != null)
            {
                Page(shown, tabs != null ? depth + 1 : depth);
            }
            else if (tabs == null)
            {
                Children(page, depth);
            }
        }

        private void Children(Element element, int depth) =>
            ((IElementController)element).LogicalChildren.OfType<View>().ToList().ForEach(view => View(view, depth));

        private void View(View view, int depth)
        {
            if (!view.IsVisible)
            {
                return;
            }
            var state = view.IsEnabled ? string.Empty : " (disabled)";
            switch (view)
            {
                case Label label when label.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    Line(depth, $"[{Add("label", LabelText(label), null, label.AutomationId, label)}] {LabelText(label)}{state}");
                    break;
                case Label label when !string.IsNullOrEmpty(LabelText(label)):
                    Line(depth, LabelText(label));
                    break;
                case Button button:
                    Line(depth, $"[{Add("button", button.Text, null, button.AutomationId, button)}] {button.Text}{ResourceName(button.BackgroundColor)}{state}");
                    break;
                case InputView input when input is Entry || input is Editor:
                    var kind = input is Entry ? "entry" : "editor";
                    var placeholder = string.IsNullOrEmpty(input.Placeholder) ? string.Empty : $" placeholder \"{input.Placeholder}\"";
                    var secret = (input as Entry)?.IsPassword == true ? " (password)" : string.Empty;
                    Line(depth, $"[{Add(kind, input.Text, input.Placeholder, input.AutomationId, input)}] {kind} \"{input.Text}\"{placeholder}{secret}{state}");
                    break;
                case Switch toggle:
                    Line(depth, $"[{Add("switch", null, null, toggle.AutomationId, toggle)}] switch {(toggle.IsToggled ? "on" : "off")}{state}");
                    break;
                case ListView list:
                    List(list, depth);
                    break;
                // Views not matched above, such as an Image or a Picker, print nothing of their
                // own here; only their logical child views are read, though the phone would draw
                // them.
                default:
                    Children(view, depth);
                    break;
            }
        }

        /// <summary>The list's header, its rows (the ViewCells the platform would show, from TemplatedItems), and its footer.</summary>
        private void List(ListView list, int depth)
        {
            if (list.Header is View header)
            {
                View(header, depth);
            }
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            // Every templated item gets a row here, not just the ones a real list fits on screen.
            // A cell that is not a ViewCell, such as a TextCell, prints only its "row n:" line,
            // though the platform would draw its text.
            for (var i = 0; i < items.Count; i++)
            {
                _row = ++_rows;
                Line(depth, $"row {_row}:");
                if (items[i] is ViewCell cell && cell.View != null)
                {
                    View(cell.View, depth + 1);
                }
                _row = 0;
            }
            if (list.Footer is View footer)
            {
                View(footer, depth);
            }
        }

        private int Add(string kind, string text, string hint, string automationId, object control)
        {
            Targets.Add(new Target(Targets.Count + 1, kind, text, hint, automationId, _row, control));
            return Targets.Count;
        }

        private static string LabelText(Label label) => label.FormattedText?.ToString() ?? label.Text;

        private void Line(int depth, string text) => _text.Append(' ', depth * 2).Append(text).Append('\n');
    }
}

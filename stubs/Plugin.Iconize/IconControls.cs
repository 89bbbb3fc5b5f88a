// Stand-in for Plugin.Iconize: the icon page, toolbar item, label and button; an icon is its plain text key.
using Xamarin.Forms;

namespace Plugin.Iconize
{
    /// <summary>
    /// A NavigationPage whose toolbar shows IconToolbarItems.
    /// </summary>
    public class IconNavigationPage : NavigationPage
    {
        public IconNavigationPage(Page root)
            : base(root)
        {
        }
    }

    /// <summary>
    /// A ToolbarItem with an icon key and colour; the toolbar's host shows it only while
    /// IsVisible is true.
    /// </summary>
    public class IconToolbarItem : ToolbarItem
    {
        public static readonly new BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconToolbarItem));

        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconToolbarItem), Color.Default);

        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(IconToolbarItem), true);

        public new string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }

    /// <summary>
    /// A Label whose Text is an icon key.
    /// </summary>
    public class IconLabel : Label
    {
    }

    /// <summary>
    /// A Button whose Text is an icon key.
    /// </summary>
    public class IconButton : Button
    {
    }
}

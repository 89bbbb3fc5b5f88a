// Stand-in for Plugin.Iconize.FontAwesome (solid): the module for the "fas-" icon keys.
namespace Plugin.Iconize.Fonts
{
    public class FontAwesomeSolidModule : IIconModule
    {
    }
}

/*
 * Holds the app's package identifier and display label as compile-time constants.
 */
namespace Mobile.Droid
{
    public static class Constants
    {
        public const string Package = "group.nornefen.albera";
        public const string Label = "AlbeRa";
    }
}

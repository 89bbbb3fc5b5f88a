// Stand-in for Plugin.Iconize: registering icon font modules; icons are shown as their plain text keys here.
using System.Collections.Generic;

namespace Plugin.Iconize
{
    /// <summary>
    /// An icon font whose keys (such as "fas-share") the icon controls show.
    /// </summary>
    public interface IIconModule
    {
    }

    public static class Iconize
    {
        private static readonly List<IIconModule> _modules = new List<IIconModule>();

        /// <summary>
        /// The modules registered so far.
        /// </summary>
        public static IReadOnlyList<IIconModule> Modules => _modules;

        /// <summary>
        /// Registers an icon font module.
        /// </summary>
        public static void With(IIconModule module)
        {
            _modules.Add(module);
        }
    }
}

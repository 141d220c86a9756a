// Stand-in for Plugin.Iconize: only the members this app calls.
using System.Collections.Generic;
using Plugin.Iconize.Material;

namespace Plugin.Iconize
{
    /// <summary>
    /// The registry of icon sets; "md-*" names are shown as text here, so it only keeps them.
    /// </summary>
    public static class Iconize
    {
        public static List<MaterialModule> Modules { get; } = new List<MaterialModule>();

        public static void With(MaterialModule module)
        {
            Modules.Add(module);
        }
    }
}

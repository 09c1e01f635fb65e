/*
 * Static holders for the running program's title, its brand and an experimental flag.
 */
using System.Reflection;

namespace VPN_Base.Utils
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// The AssemblyTitle of the running program's assembly.
        /// </summary>
        public static string Title
        {
            get
            {
                // GetEntryAssembly can be null, e.g. when called from unmanaged code, so the
                // library's own assembly stands in.
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                // Null when the assembly has no AssemblyTitle attribute.
                return assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            }
        }

        public static Brands Brand { get; set; }

        public static bool IsExperimental { get; set; }
    }
}

/*
 * Holds four version numbers and fills them from an assembly's full-name version; if the full name
 * has no version, the properties keep their current values, which are zero on a new instance.
 */
using System.Reflection;

namespace SYVOLIA.CmostPlus.Basics
{
    public class CreatorInfo
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public int Revision { get; set; }

        public void UpdateWithAssembly(Assembly assembly)
        {
            var name = new AssemblyName(assembly.FullName);
            var version = name.Version;

            if (version != null)
            {
                Major = version.Major;
                Minor = version.Minor;
                Build = version.Build;
                Revision = version.Revision;
            }
        }
    }
}

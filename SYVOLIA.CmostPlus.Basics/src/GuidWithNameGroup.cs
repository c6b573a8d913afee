using System.Collections.Generic;

namespace SYVOLIA.CmostPlus.Basics
{
    /// <summary>
    /// A group of <see cref="GuidWithName"/> objects.
    /// </summary>
    /// <param name="GroupName">Name of the group of <see cref="GuidWithName"/>s</param>
    /// <param name="GuidWithNames">List of <see cref="GuidWithName"/> objects</param>
    public record GuidWithNameGroup(string GroupName, List<GuidWithName> GuidWithNames)
    { }
}

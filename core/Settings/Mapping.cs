using System.Collections.Generic;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// Nicknames of the groups that recordings are named after.
    /// </summary>
    public class Mapping
    {
        public List<GroupNickname> List { get; set; } = new List<GroupNickname>();

        /// <summary>
        /// One entry per group that a recording can belong to; the nicknames are unique, ignoring
        /// case, and hold none of the characters the settings dialog rejects.
        /// </summary>
        public static Mapping CreateDefault()
        {
            var mapping = new Mapping();
            foreach (var group in Groups.Mappable)
                mapping.List.Add(new GroupNickname(group, Groups.DefaultNickname(group)));
            return mapping;
        }

        /// <summary>The nickname of the group, or the group's name when it has none.</summary>
        internal string GetNickname(Group group)
        {
            return List.FirstOrDefault(x => x.Group == group)?.Nickname ?? group.ToString();
        }
    }
}

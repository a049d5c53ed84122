namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// The user's short name for a group, used as file name prefix.
    /// </summary>
    public class GroupNickname
    {
        public GroupNickname()
        {
        }

        public GroupNickname(Group group, string nickname)
        {
            Group = group;
            Nickname = nickname;
        }

        public Group Group { get; set; }

        public string Nickname { get; set; }

        /// <summary>Readable name of the group.</summary>
        public string Description => Groups.Description(Group);
    }
}

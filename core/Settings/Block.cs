using System.Xml.Serialization;
using OxyPlot;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// A measurement group at one position (1..n; 0 is a step shared by all positions).
    /// </summary>
    public class Block
    {
        public Block()
        {
        }

        public Block(Group group, int position)
        {
            Group = group;
            Position = position;
        }

        public Group Group { get; set; }

        public int Position { get; set; }

        /// <summary>Colour of the group in plots and menus.</summary>
        [XmlIgnore]
        public OxyColor Color => Groups.Color(Group);

        /// <summary>Menu header: the nickname, followed by the position when there is one.</summary>
        public string GetName(Mapping mapping)
        {
            var nickname = mapping.GetNickname(Group);
            return Position > 0 ? nickname + " " + Position : nickname;
        }

        /// <summary>
        /// File name prefix of recordings of this block: nickname, position, each followed by "_"
        /// (nicknames hold no "_"), e.g. "S_1_" or "RT_".
        /// </summary>
        public string ToFilePrefix(Mapping mapping)
        {
            var nickname = mapping.GetNickname(Group);
            return Position > 0 ? nickname + "_" + Position + "_" : nickname + "_";
        }
    }
}

using System.Collections.Generic;

namespace TordeZo.BuildingAcoustics.Core
{
    public static class Blocks
    {
        /// <summary>Rooms smaller than this (m³) get corner positions for the low bands.</summary>
        private const double CornerVolume = 24.5;

        /// <summary>The blocks of the current project, set by RefreshAssignable.</summary>
        public static IEnumerable<Block> Assignable { get; private set; } = new List<Block>();

        /// <summary>The block of imported results; measurements cannot be assigned to it.</summary>
        public static Block NonAssignable { get; } = new Block(Group.SpecialImport, 0);

        public static void RefreshAssignable(int positions, StandardFamily standardFamily, StandardPart standardPart,
            SoundSource soundSource, MeasurementMethod measurementMethod, double sourceRoomVolume,
            double receivingRoomVolume)
        {
            Assignable = GetAssignable(positions, standardFamily, standardPart, soundSource, measurementMethod,
                sourceRoomVolume, receivingRoomVolume);
        }

        /// <summary>
        /// The blocks measurements can be assigned to: per position the room levels (and their
        /// corner positions in small rooms when the standard has them), then the shared background
        /// noise, reverberation time and the transmission blocks.
        /// </summary>
        public static List<Block> GetAssignable(int positions, StandardFamily standardFamily, StandardPart standardPart,
            SoundSource soundSource, MeasurementMethod measurementMethod, double sourceRoomVolume,
            double receivingRoomVolume)
        {
            var corner = Standards.SupportsCorner(standardFamily, standardPart, soundSource, measurementMethod);
            var sourceCorner = corner && sourceRoomVolume < CornerVolume;
            var receivingCorner = corner && receivingRoomVolume < CornerVolume;
            var impact = standardPart == StandardPart.Impact;

            var list = new List<Block>();
            for (var i = 1; i <= positions; i++)
            {
                if (!impact)
                {
                    list.Add(new Block(Group.BackgroundAirborneSourceRoom, i));
                    if (sourceCorner) list.Add(new Block(Group.CornerAirborneSourceRoom, i));
                }
                list.Add(new Block(Group.BackgroundAirborneReceivingRoom, i));
                if (receivingCorner) list.Add(new Block(Group.CornerAirborneReceivingRoom, i));
            }

            if (!Standards.SupportsMeasurementMethod(standardFamily, standardPart) ||
                !MeasurementMethods.IsSingleEventLevel(measurementMethod))
            {
                list.Add(new Block(Group.NoiseDevice, 0));
                if (receivingCorner) list.Add(new Block(Group.CornerNoiseDevice, 0));
            }

            list.Add(new Block(Group.Rt60, 0));
            // The micro impact variant measures the source room once for all positions.
            if (impact && standardFamily == StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro)
                list.Add(new Block(Group.BackgroundAirborneSourceRoom, 0));

            list.Add(new Block(Group.Airborne, 0));
            list.Add(new Block(Group.Impact, 0));
            return list;
        }
    }
}

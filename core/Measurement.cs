using System;
using System.Collections.Generic;
using TordeZo.BuildingAcoustics.Core.Mvvm;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// A measured spectrum of the project, or a calculation or result built from measurements.
    /// </summary>
    public class Measurement : BindableBase
    {
        private string name;
        private bool isEnabled = true;

        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }

        /// <summary>Whether the measurement takes part in its calculation.</summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.SetProperty(ref this.isEnabled, value); }
        }

        public string DeviceSN { get; set; }
        public string MicType { get; set; }
        public string MicSN { get; set; }

        /// <summary>The file (or remote location) the measurement came from.</summary>
        public string Filename { get; set; }

        public bool IsRt60 { get; set; }

        /// <summary>A reverberation time made or changed in the T2 editor.</summary>
        public bool IsEditable { get; set; }

        public bool Is1ThirdOctave { get; set; }

        /// <summary>"W4"/"W5" for levels, the input range for reverberation times.</summary>
        public string Setting { get; set; }

        public ImportLevel Level { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string Rt60Method { get; set; }

        /// <summary>
        /// The block of a measurement that is assigned to none. It is not null because the program
        /// reads Block.Group of every selected measurement; its position -1 matches no block.
        /// </summary>
        public static readonly Block NoBlock = new Block(Group.BackgroundAirborneSourceRoom, -1);

        /// <summary>Group and position the measurement is assigned to; NoBlock when it has none.</summary>
        public Block Block { get; set; } = NoBlock;

        /// <summary>Values of the 21 bands 50 Hz to 5 kHz (NaN = no value); null for an empty calculation.</summary>
        public double[] Data { get; set; }

        /// <summary>True for calculations and results.</summary>
        public bool IsResult { get; set; }

        /// <summary>Plain label of the block.</summary>
        public string BlockName { get; set; }

        /// <summary>Label of the block in math markup (report table headers).</summary>
        public string BlockNameWithSubscript { get; set; }

        /// <summary>The measurements a calculation is built from.</summary>
        public IEnumerable<Measurement> Children { get; set; } = new List<Measurement>();
    }
}

using TordeZo.BuildingAcoustics.Core.Mvvm;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// The reverberation times edited in the T2 editor: a copy, so that Cancel leaves the original
    /// untouched.
    /// </summary>
    public class EditableT2Measurement : BindableBase
    {
        private string name;

        public EditableT2Measurement(string name, double[] data)
        {
            this.name = name;
            Data = data == null ? new double[Const.Frequencies.Length] : (double[])data.Clone();
            if (data == null)
                for (var i = 0; i < Data.Length; i++) Data[i] = double.NaN;
        }

        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }

        /// <summary>T in s of the 21 bands 50 Hz to 5 kHz; NaN = empty box.</summary>
        public double[] Data { get; }
    }
}

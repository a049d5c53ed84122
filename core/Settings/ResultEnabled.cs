using System.Collections.Generic;
using TordeZo.BuildingAcoustics.Core.Mvvm;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// Whether a result group is calculated and reported.
    /// </summary>
    public class ResultEnabled : BindableBase
    {
        private Group group;
        private bool isEnabled;

        public ResultEnabled()
        {
        }

        public ResultEnabled(Group group, bool isEnabled)
        {
            this.group = group;
            this.isEnabled = isEnabled;
        }

        public Group Group
        {
            get { return this.group; }
            set { this.SetProperty(ref this.group, value); }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.SetProperty(ref this.isEnabled, value); }
        }

        /// <summary>
        /// The apparent sound reduction index of a facade (R'45°) needs the angle of incidence of a
        /// loudspeaker; with another method it is switched off.
        /// </summary>
        public void ApplyMeasurementMethod(MeasurementMethod measurementMethod)
        {
            if (!MeasurementMethods.IsLoudspeaker(measurementMethod) &&
                (Group == Group.ApparentSoundReductionIndex || Group == Group.ApparentSoundReductionIndexOctave))
                IsEnabled = false;
        }

        /// <summary>
        /// The default selection of results for a standard; the first entry is the main result
        /// and is enabled.
        /// </summary>
        public static List<ResultEnabled> CreateDefault(StandardFamily standardFamily, StandardPart standardPart,
            SoundSource soundSource = SoundSource.Everything, TestArrangement testArrangement = TestArrangement.Standard,
            MeasurementMethod measurementMethod = MeasurementMethod.LabShort)
        {
            var list = new List<ResultEnabled>();
            if (standardPart == StandardPart.Impact)
            {
                list.Add(new ResultEnabled(Group.Impact, true));
                if (standardFamily == StandardFamily.EN_ISO_10140 && soundSource != SoundSource.DHammerRubberball)
                    list.Add(new ResultEnabled(Group.Impact_12247Result, false));
                else if (standardFamily != StandardFamily.EN_ISO_10140 && standardFamily != StandardFamily.ASTM)
                    list.Add(new ResultEnabled(Group.ClassCheck, false));
                return list;
            }

            if (standardPart == StandardPart.Facade)
            {
                list.Add(new ResultEnabled(Group.Facade, true));
                list.Add(new ResultEnabled(Group.ApparentSoundReductionIndex, false));
                list.Add(new ResultEnabled(Group.ApparentSoundReductionIndexOctave, false));
                return list;
            }

            list.Add(new ResultEnabled(Group.Airborne, true));
            // A technical element is rated by its element-normalized level difference, not by R.
            if (testArrangement != TestArrangement.TechnicalElement)
            {
                list.Add(new ResultEnabled(Group.ApparentSoundReductionIndex, false));
                list.Add(new ResultEnabled(Group.ApparentSoundReductionIndexOctave, false));
            }
            if (standardFamily != StandardFamily.EN_ISO_10140 && standardFamily != StandardFamily.ASTM)
            {
                list.Add(new ResultEnabled(Group.ClassCheck, false));
                list.Add(new ResultEnabled(Group.Standard_12354Check, false));
            }
            return list;
        }

        internal ResultEnabled Clone()
        {
            return new ResultEnabled(Group, IsEnabled);
        }
    }
}

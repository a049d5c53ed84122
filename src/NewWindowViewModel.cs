/*
 * Backs a bindable form for choosing a measurement setup: standard family, standard part, sound
 * source, test arrangement and measurement method, plus flags for saving the choice as default and
 * for a new item. The constructor first rebuilds ApplicationSettings from the stored settings
 * string, if there is one. It then gives every null result-enabled list a default for its
 * standard, and finally restores the last chosen setup from stored integer settings. Assigning
 * MeasurementMethod pushes the method into the four facade result lists. MaxPositions is
 * re-announced whenever the airborne or impact position counts change inside ApplicationSettings.
 */
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TordeZo.BuildingAcoustics
{
    public class NewWindowViewModel : BindableBase
    {
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public NewWindowViewModel()
        {
            // Starts checked, so the chosen setup is marked to be saved as default unless the user
            // clears it.
            SaveAsDefault = true;

            // This value is replaced when the stored StandardPart is restored at the end of the
            // constructor.
            StandardPart = StandardPart.Airborne;

            // Fixed set of parts exposed through StandardParts, in the order Airborne, Impact,
            // Facade.
            this.standardParts = new List<StandardPart>
            { StandardPart.Airborne, StandardPart.Impact, StandardPart.Facade };

            // application settings
            if (!string.IsNullOrEmpty(Properties.Settings.Default.ApplicationSettings))
            {
                // applicationSettings is readonly and assigned only here. When the stored string
                // is null or empty it stays null, which ApplyMeasurementMethod checks for.
                this.applicationSettings = ApplicationSettings.FromString(Properties.Settings.Default.ApplicationSettings);
                // Raised so that bindings already attached to ApplicationSettings read the newly
                // built object.
                this.OnPropertyChanged(nameof(ApplicationSettings));
                // Lets MaxPositions follow edits to the position counts through
                // ApplicationSettingsPropertyChanged.
                this.ApplicationSettings.PropertyChanged += ApplicationSettingsPropertyChanged;

                // Each null list gets a default from ResultEnabled.CreateDefault, built for the
                // family, part, source, arrangement and method matching that list; lists that were
                // loaded are kept untouched. This must finish before MeasurementMethod is assigned
                // below, because that setter iterates the facade lists.
                if (this.ApplicationSettings.AirborneResultEnabledList == null)
                    this.ApplicationSettings.AirborneResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Airborne, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                if (this.ApplicationSettings.ImpactResultEnabledList == null)
                    this.ApplicationSettings.ImpactResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Impact, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                // Same family and part as the impact list above, but with the DHammerRubberball
                // sound source.
                if (this.ApplicationSettings.ImpactRubberBallResultEnabledList == null)
                    this.ApplicationSettings.ImpactRubberBallResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Impact, SoundSource.DHammerRubberball, TestArrangement.Standard, MeasurementMethod.LabShort);

                if (this.ApplicationSettings.FacadeResultEnabledList == null)
                    this.ApplicationSettings.FacadeResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Facade, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                // Global facade results default to MeasurementMethod.FieldLong rather than
                // LabShort.
                if (this.ApplicationSettings.FacadeGlobalResultEnabledList == null)
                    this.ApplicationSettings.FacadeGlobalResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Facade, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.FieldLong);
                if (this.ApplicationSettings.FacadeSia2020ResultEnabledList == null)
                    this.ApplicationSettings.FacadeSia2020ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.SIA_2020, StandardPart.Facade, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                if (this.ApplicationSettings.FacadeGlobalDin4109ResultEnabledList == null)
                    this.ApplicationSettings.FacadeGlobalDin4109ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.DIN_4109, StandardPart.Facade, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.FieldLong);

                if (this.ApplicationSettings.AstmAirborneResultEnabledList == null)
                    this.ApplicationSettings.AstmAirborneResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.ASTM, StandardPart.Airborne, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                if (this.ApplicationSettings.AstmImpactResultEnabledList == null)
                    this.ApplicationSettings.AstmImpactResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.ASTM, StandardPart.Impact, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                if (this.ApplicationSettings.AstmFacadeResultEnabledList == null)
                    this.ApplicationSettings.AstmFacadeResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.ASTM, StandardPart.Facade, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);

                if (this.ApplicationSettings.Airborne10140ResultEnabledList == null)
                    this.ApplicationSettings.Airborne10140ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140, StandardPart.Airborne, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                // Differs from the list above only in using the TechnicalElement test arrangement.
                if (this.ApplicationSettings.Airborne10140TechnicalElementResultEnabledList == null)
                    this.ApplicationSettings.Airborne10140TechnicalElementResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140, StandardPart.Airborne, SoundSource.Everything, TestArrangement.TechnicalElement, MeasurementMethod.LabShort);
                if (this.ApplicationSettings.Impact10140ResultEnabledList == null)
                    this.ApplicationSettings.Impact10140ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140, StandardPart.Impact, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                if (this.ApplicationSettings.ImpactRubberBall10140ResultEnabledList == null)
                    this.ApplicationSettings.ImpactRubberBall10140ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140, StandardPart.Impact, SoundSource.DHammerRubberball, TestArrangement.Standard, MeasurementMethod.LabShort);

                if (this.ApplicationSettings.AirborneBB93ResultEnabledList == null)
                    this.ApplicationSettings.AirborneBB93ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BB93, StandardPart.Airborne, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
                if (this.ApplicationSettings.ImpactBB93ResultEnabledList == null)
                    this.ApplicationSettings.ImpactBB93ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BB93, StandardPart.Impact, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);

                if (this.ApplicationSettings.FacadeNen5077ResultEnabledList == null)
                    this.ApplicationSettings.FacadeNen5077ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.NEN_5077_2016, StandardPart.Facade, SoundSource.Everything, TestArrangement.Standard, MeasurementMethod.LabShort);
            }

            // standard settings
            StandardFamily = (StandardFamily)Properties.Settings.Default.StandardFamily;
            // The stored integers are cast straight to the enums, with no range check, so a number
            // outside an enum's defined members is kept as it is.
            StandardPart = (StandardPart)Properties.Settings.Default.StandardPart;
            SoundSource = (SoundSource)Properties.Settings.Default.SoundSource;
            TestArrangement = (TestArrangement)Properties.Settings.Default.TestArrangement;
            // Assigned last because its setter calls ApplyMeasurementMethod, which needs the
            // facade lists filled above. It runs even when ApplicationSettings stayed null, and
            // the method's guard covers that case.
            MeasurementMethod = (MeasurementMethod)Properties.Settings.Default.MeasurementMethod;
        }

        /// <summary>
        /// Only changes to AirbornePositions or ImpactPositions affect MaxPositions; every other
        /// property change is ignored.
        /// </summary>
        private void ApplicationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ApplicationSettings.AirbornePositions) || e.PropertyName == nameof(ApplicationSettings.ImpactPositions))
                this.OnPropertyChanged(nameof(MaxPositions));
        }

        private bool isNew;
        private bool saveAsDefault;
        private StandardFamily standardFamily;
        private StandardPart standardPart;
        private SoundSource soundSource;
        private TestArrangement testArrangement;
        private MeasurementMethod measurementMethod;
        private readonly ApplicationSettings applicationSettings;
        /// <summary>
        /// Built once in the constructor and handed out as the same instance by StandardParts.
        /// </summary>
        private readonly List<StandardPart> standardParts;

        public bool IsNew
        {
            get { return this.isNew; }
            set { this.SetProperty(ref this.isNew, value); }
        }

        public bool SaveAsDefault
        {
            get { return this.saveAsDefault; }
            set { this.SetProperty(ref this.saveAsDefault, value); }
        }

        public StandardFamily StandardFamily
        {
            get { return this.standardFamily; }
            set { this.SetProperty(ref this.standardFamily, value); }
        }

        public StandardPart StandardPart
        {
            get { return this.standardPart; }
            set { this.SetProperty(ref this.standardPart, value); }
        }
        public SoundSource SoundSource
        {
            get { return this.soundSource; }
            set { this.SetProperty(ref this.soundSource, value); }
        }
        public TestArrangement TestArrangement
        {
            get { return this.testArrangement; }
            set { this.SetProperty(ref this.testArrangement, value); }
        }
        /// <summary>
        /// Changing the method also rewrites the facade result lists, so the selection and those
        /// lists stay in step.
        /// </summary>
        public MeasurementMethod MeasurementMethod
        {
            get { return this.measurementMethod; }
            set
            {
                this.SetProperty(ref this.measurementMethod, value);
                // Called after SetProperty, and called whether or not the value changed, so the
                // lists are brought up to date again on every assignment.
                this.ApplyMeasurementMethod();
            }
        }

        /// <summary>
        /// Passes the current MeasurementMethod to each ResultEnabled in the four facade lists:
        /// plain facade, global, SIA 2020 and global DIN 4109. It can also be called directly to
        /// reapply the method without assigning MeasurementMethod.
        /// </summary>
        public void ApplyMeasurementMethod()
        {
            // No settings were loaded, so there are no result lists to update.
            if (this.ApplicationSettings == null) return;

            foreach (var resultEnabled in this.ApplicationSettings.FacadeResultEnabledList)
                resultEnabled.ApplyMeasurementMethod(this.MeasurementMethod);

            foreach (var resultEnabled in this.ApplicationSettings.FacadeGlobalResultEnabledList)
                resultEnabled.ApplyMeasurementMethod(this.MeasurementMethod);

            foreach (var resultEnabled in this.ApplicationSettings.FacadeSia2020ResultEnabledList)
                resultEnabled.ApplyMeasurementMethod(this.MeasurementMethod);

            foreach (var resultEnabled in this.ApplicationSettings.FacadeGlobalDin4109ResultEnabledList)
                resultEnabled.ApplyMeasurementMethod(this.MeasurementMethod);

            // note:
            // The other result enabled have only MeasurementMethod.LabShort.
        }

        public int MaxPositions
        {
            // Takes the larger of the two counts. For example, 5 airborne and 10 impact positions
            // give 10. It reads ApplicationSettings directly, so it needs the settings to have
            // been loaded in the constructor.
            get { return Math.Max(this.ApplicationSettings.AirbornePositions, this.ApplicationSettings.ImpactPositions); }
        }

        public ApplicationSettings ApplicationSettings
        {
            get { return this.applicationSettings; }
        }

        /// <summary>
        /// Returns the field's own list, so a change a caller makes to it is visible through every
        /// later read.
        /// </summary>
        public List<StandardPart> StandardParts { get { return this.standardParts; } }
        #endregion
    }
}

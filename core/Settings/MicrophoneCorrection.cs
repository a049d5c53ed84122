/*
 * Holds a microphone correction that a view can edit and cancel, in the IEditableObject pattern.
 * BeginEdit saves a DataMicrophoneCorrection snapshot with a cloned band array. CancelEdit applies
 * that snapshot and EndEdit drops it. Apply always builds a fresh array of
 * Const.Frequencies.Length values, so Data keeps that length whatever the source holds.
 */
using System;
using System.ComponentModel;
using TordeZo.BuildingAcoustics.Core.Data;
using TordeZo.BuildingAcoustics.Core.Mvvm;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// Editable microphone correction: type, serial number and the 21 band values Data[0] (50 Hz)
    /// to Data[20] (5 kHz) in dB. CancelEdit restores the values saved by BeginEdit.
    /// </summary>
    public class MicrophoneCorrection : BindableBase, IEditableObject
    {
        private string type;
        private string serialNumber;
        /// <summary>
        /// Sized to the band count from the start, so a new correction has all bands at 0.
        /// </summary>
        private double[] data = new double[Const.Frequencies.Length];
        /// <summary>
        /// Null outside an edit.
        /// </summary>
        private DataMicrophoneCorrection backup;

        public MicrophoneCorrection()
        {
        }

        public MicrophoneCorrection(DataMicrophoneCorrection dataMicrophoneCorrection)
        {
            // Apply copies the values, so the caller's Data array is not shared with this object.
            Apply(dataMicrophoneCorrection);
        }

        public string Type
        {
            get { return this.type; }
            set { this.SetProperty(ref this.type, value); }
        }

        public string SerialNumber
        {
            get { return this.serialNumber; }
            set { this.SetProperty(ref this.serialNumber, value); }
        }

        /// <summary>The corrections of the 21 bands; bind the band i as Data[i].</summary>
        public double[] Data
        {
            get { return this.data; }
            set { this.SetProperty(ref this.data, value); }
        }

        /// <summary>
        /// Built anew on each read with a cloned array, so the snapshot stays the same when Data
        /// elements change later.
        /// </summary>
        public DataMicrophoneCorrection ToDataMicrophoneCorrection => new DataMicrophoneCorrection
        {
            Type = Type,
            SerialNumber = SerialNumber,
            Data = (double[])Data.Clone()
        };

        public void BeginEdit()
        {
            // A second BeginEdit replaces the earlier snapshot.
            this.backup = ToDataMicrophoneCorrection;
        }

        public void EndEdit()
        {
            this.backup = null;
        }

        public void CancelEdit()
        {
            // Cancel without a pending BeginEdit, or after EndEdit, changes nothing.
            if (this.backup == null) return;
            Apply(this.backup);
            this.backup = null;
        }

        private void Apply(DataMicrophoneCorrection dataMicrophoneCorrection)
        {
            Type = dataMicrophoneCorrection.Type;
            SerialNumber = dataMicrophoneCorrection.SerialNumber;
            // Example: a source with 10 values fills bands 0 to 9 and leaves the rest 0; a longer
            // source is cut to Const.Frequencies.Length values.
            var values = new double[Const.Frequencies.Length];
            if (dataMicrophoneCorrection.Data != null)
                Array.Copy(dataMicrophoneCorrection.Data, values, Math.Min(values.Length, dataMicrophoneCorrection.Data.Length));
            Data = values;
        }
    }
}

namespace TordeZo.BuildingAcoustics.Core.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TordeZo.BuildingAcoustics.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to image/svg+xml.
        /// </summary>
        public static string Clipboard_SVG {
            get {
                return ResourceManager.GetString("Clipboard_SVG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &lt;clipPath.
        /// </summary>
        public static string Clipping_MainGroup {
            get {
                return ResourceManager.GetString("Clipping_MainGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot;.
        /// </summary>
        public static string Clipping_NewPath {
            get {
                return ResourceManager.GetString("Clipping_NewPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot; .
        /// </summary>
        public static string Clipping_NewPathEnd {
            get {
                return ResourceManager.GetString("Clipping_NewPathEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to x=&quot;.
        /// </summary>
        public static string Clipping_Path1 {
            get {
                return ResourceManager.GetString("Clipping_Path1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to y=&quot;.
        /// </summary>
        public static string Clipping_Path2 {
            get {
                return ResourceManager.GetString("Clipping_Path2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to width=&quot;.
        /// </summary>
        public static string Clipping_Path3 {
            get {
                return ResourceManager.GetString("Clipping_Path3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file holds no data..
        /// </summary>
        public static string Error_Parser_NoData {
            get {
                return ResourceManager.GetString("Error_Parser_NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file is not a measurement report..
        /// </summary>
        public static string Error_Parser_NoReport {
            get {
                return ResourceManager.GetString("Error_Parser_NoReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to .sir.
        /// </summary>
        public static string File_Extension {
            get {
                return ResourceManager.GetString("File_Extension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to *.*.
        /// </summary>
        public static string Filter_AllFiles {
            get {
                return ResourceManager.GetString("Filter_AllFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to *.txt;*.asd.
        /// </summary>
        public static string Filter_AllSupported {
            get {
                return ResourceManager.GetString("Filter_AllSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to *.sir.
        /// </summary>
        public static string Filter_Data {
            get {
                return ResourceManager.GetString("Filter_Data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to open the selected folder..
        /// </summary>
        public static string Filter_OpenFileDialog {
            get {
                return ResourceManager.GetString("Filter_OpenFileDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to *.sir.
        /// </summary>
        public static string Filter_Project {
            get {
                return ResourceManager.GetString("Filter_Project", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Angle of incidence:.
        /// </summary>
        public static string Header_AngleOfIncidence {
            get {
                return ResourceManager.GetString("Header_AngleOfIncidence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Area of common partition S:.
        /// </summary>
        public static string Header_AreaOfCommonPartition {
            get {
                return ResourceManager.GetString("Header_AreaOfCommonPartition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client:.
        /// </summary>
        public static string Header_Client {
            get {
                return ResourceManager.GetString("Header_Client", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date of test:.
        /// </summary>
        public static string Header_DateOfTest {
            get {
                return ResourceManager.GetString("Header_DateOfTest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description:.
        /// </summary>
        public static string Header_Description {
            get {
                return ResourceManager.GetString("Header_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object:.
        /// </summary>
        public static string Header_Object {
            get {
                return ResourceManager.GetString("Header_Object", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Receiving room volume V2:.
        /// </summary>
        public static string Header_ReceivingRoomVolume {
            get {
                return ResourceManager.GetString("Header_ReceivingRoomVolume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source room volume V1:.
        /// </summary>
        public static string Header_SourceRoomVolume {
            get {
                return ResourceManager.GetString("Header_SourceRoomVolume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  dB (coefficient).
        /// </summary>
        public static string Report_CoefficientBracket {
            get {
                return ResourceManager.GetString("Report_CoefficientBracket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  dB (continuous spectrum).
        /// </summary>
        public static string Report_ContfinuousBracket {
            get {
                return ResourceManager.GetString("Report_ContfinuousBracket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  dB (floor covering).
        /// </summary>
        public static string Report_CpDeltaBracket {
            get {
                return ResourceManager.GetString("Report_CpDeltaBracket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date:.
        /// </summary>
        public static string Report_Date {
            get {
                return ResourceManager.GetString("Report_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Evaluation based on field measurement results obtained by an engineering method. .
        /// </summary>
        public static string Report_Evaluation1 {
            get {
                return ResourceManager.GetString("Report_Evaluation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Evaluation based on laboratory measurement results obtained by an engineering method. .
        /// </summary>
        public static string Report_Evaluation1Laboratory {
            get {
                return ResourceManager.GetString("Report_Evaluation1Laboratory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The single-number values are rounded to whole decibels..
        /// </summary>
        public static string Report_Evaluation2 {
            get {
                return ResourceManager.GetString("Report_Evaluation2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to f / .
        /// </summary>
        public static string Report_FrequencyF {
            get {
                return ResourceManager.GetString("Report_FrequencyF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  dB (heavy impact).
        /// </summary>
        public static string Report_HeavyBracket {
            get {
                return ResourceManager.GetString("Report_HeavyBracket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  dB.
        /// </summary>
        public static string Report_LeftBracket {
            get {
                return ResourceManager.GetString("Report_LeftBracket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name:.
        /// </summary>
        public static string Report_Name {
            get {
                return ResourceManager.GetString("Report_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  .
        /// </summary>
        public static string Report_NewLine {
            get {
                return ResourceManager.GetString("Report_NewLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  dB.
        /// </summary>
        public static string Report_NoneBracket {
            get {
                return ResourceManager.GetString("Report_NoneBracket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1/3 octave.
        /// </summary>
        public static string Report_OneThirdOctave {
            get {
                return ResourceManager.GetString("Report_OneThirdOctave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rating in accordance with {0}.
        /// </summary>
        public static string Report_RatingInAccordance {
            get {
                return ResourceManager.GetString("Report_RatingInAccordance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Report no.:.
        /// </summary>
        public static string Report_ReportNo {
            get {
                return ResourceManager.GetString("Report_ReportNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature:.
        /// </summary>
        public static string Report_Signature {
            get {
                return ResourceManager.GetString("Report_Signature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  dB.
        /// </summary>
        public static string Report_StandardBracket {
            get {
                return ResourceManager.GetString("Report_StandardBracket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The results refer only to the tested object..
        /// </summary>
        public static string Report_Statement1 {
            get {
                return ResourceManager.GetString("Report_Statement1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This report must not be reproduced other than in full without the written approval of the testing institute..
        /// </summary>
        public static string Report_Statement2 {
            get {
                return ResourceManager.GetString("Report_Statement2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  dB (traffic noise).
        /// </summary>
        public static string Report_TrafficBracket {
            get {
                return ResourceManager.GetString("Report_TrafficBracket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1.23.
        /// </summary>
        public static string Text_AppVersionShort {
            get {
                return ResourceManager.GetString("Text_AppVersionShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DeviceSN.
        /// </summary>
        public static string Text_DeviceSN {
            get {
                return ResourceManager.GetString("Text_DeviceSN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Frequency [Hz].
        /// </summary>
        public static string Text_Frequency {
            get {
                return ResourceManager.GetString("Text_Frequency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sound Insulation Reporter.
        /// </summary>
        public static string Text_MyAppName {
            get {
                return ResourceManager.GetString("Text_MyAppName", resourceCulture);
            }
        }
    }
}

/*
 * Records one barcode scan: how it was made, on which page, what barcode was read, and how it was
 * analysed against the instrument it names. It is stored in SQLite and serialized opt-in to JSON.
 * The read-only formatted and icon properties are marked Ignore and have no JSON attribute, so
 * they exist only for display. Marquage is also the foreign key that lets a cascading read fill
 * Instrument, and when Instrument is absent the manufacturer properties show a dash.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;

namespace MITEVEX.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Scan
    {      
        /// <summary>
        /// Without a StoreAsText attribute, SQLite.Net stores enum columns as integers, so
        /// reordering members changes what stored rows mean. JSON uses the member names instead.
        /// </summary>
        public enum ScanMethod { NONE, MANUAL, CAMERA, QUICKSCAN };
        public enum ScanAnalysis { NONE, NOT_FOUND, LOST, ARCHIVED, OUT_OF_BOUND, OK };
        public enum ScanPage { NONE, INVENTORY_PAGE, INTERVENTION_REQUEST_PAGE, SCAN_PAGE};

        public const string ScanMethodManualIconKey = "ic_keyboard_black.png";
        public const string ScanMethodCameraIconKey = "ic_camera_black.png";
        public const string ScanMethodQuickscanIconKey = "quickscan.png";

        /// <summary>
        /// Every enum starts at NONE and IsInPerimeter at false. Date is not set here and stays
        /// DateTime.MinValue until assigned.
        /// </summary>
        public Scan()
        {
            this.Analysis = ScanAnalysis.NONE;
            this.IsInPerimeter = false;
            this.Method = ScanMethod.NONE;
            this.Page = ScanPage.NONE;
            this.ScannedBarcodeType = InstrumentBarcodeType.NONE;
        }

        /// <summary>
        /// The local autoincrement key is serialized too, as locale_id, while the server's id maps
        /// to ServerId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [JsonProperty(PropertyName = "locale_id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "id")]
        public int ServerId { get; set; }

        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// StringEnumConverter writes the member name, so CAMERA goes out as "CAMERA" rather than
        /// 2.
        /// </summary>
        [JsonProperty(PropertyName = "method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ScanMethod Method { get; set; }

        [JsonProperty(PropertyName = "isInPerimeter")]
        public Boolean IsInPerimeter { get; set; }

        [JsonProperty(PropertyName = "page")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ScanPage Page { get; set; }

        [Ignore]
        public String Page_formated
        {
            get
            {
                // NONE and any unlisted value give an empty string.
                switch (this.Page)
                {
                    case ScanPage.INVENTORY_PAGE:
                        return AppResources.PAGE_NAME_INVENTORY_INTERVENTION;

                    case ScanPage.INTERVENTION_REQUEST_PAGE:
                        return AppResources.PAGE_NAME_INTERVENTION_REQUEST;

                    case ScanPage.SCAN_PAGE:
                        return AppResources.PAGE_NAME_SCAN;

                    default:
                        return "";
                }
            }
        }

        [JsonProperty(PropertyName = "analysis")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ScanAnalysis Analysis { get; set; }

        [Ignore]
        public String Analysis_formated
        {
            get
            {

                switch (this.Analysis)
                {
                    case ScanAnalysis.NONE:
                        return AppResources.NOT_ANALYZED;

                    case ScanAnalysis.OK:
                        return AppResources.INVENTORY_STATE_VALIDATED;

                    case ScanAnalysis.ARCHIVED:
                        return AppResources.ARCHIVED;

                    case ScanAnalysis.LOST:
                        return AppResources.LOST;

                    case ScanAnalysis.NOT_FOUND:
                        return AppResources.NOT_FOUND;

                    case ScanAnalysis.OUT_OF_BOUND:
                        return AppResources.INVENTORY_STATE_OUT_OF_BOUND;

                    // Every defined member is handled above, so this runs only for an out-of-range
                    // cast value; for example, (ScanAnalysis)9 gives "9".
                    default:
                        return this.Analysis.ToString();
                }
            }
        }

        [JsonProperty(PropertyName = "scannedBarcodeType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public InstrumentBarcodeType ScannedBarcodeType { get; set; }

        [JsonProperty(PropertyName = "scannedBarcode")]
        public String ScannedBarcodeValue { get; set; }

        [JsonProperty(PropertyName = "userLogin")]
        public String UserLogin { get; set; }

        /// <summary>
        /// The marking is both the JSON key and the foreign key that the ManyToOne below resolves.
        /// </summary>
        [JsonProperty(PropertyName = "marquage")]
        [ForeignKey(typeof(Instrument))]
        public String Marquage { get; set; }

        /// <summary>
        /// Only a cascading read with children fills this. Plain reads leave it null.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public Instrument Instrument { get; set; }
        [Ignore]
        public String Constructeur
        {
            get
            {
                // Falls back to a dash when no instrument was loaded, as ReferenceConstructeur
                // does.
                if (Instrument != null)
                {
                    return Instrument.Constructeur;
                }
                return "-";
            }
        }
        [Ignore]
        public String ReferenceConstructeur
        {
            get
            {
                if (Instrument != null)
                {
                    return Instrument.ReferenceConstructeur;
                }
                return "-";
            }
        }

        [Ignore]
        public String MethodIcon
        {
            get
            {
                switch (this.Method)
                {
                    case ScanMethod.CAMERA:
                        return ScanMethodCameraIconKey;
                    case ScanMethod.MANUAL:
                        return ScanMethodManualIconKey;
                    case ScanMethod.QUICKSCAN:
                        return ScanMethodQuickscanIconKey;
                    // NONE falls back to the manual keyboard icon, so every scan gets an icon.
                    default:
                        return ScanMethodManualIconKey;
                }
            }
        }
    }
}

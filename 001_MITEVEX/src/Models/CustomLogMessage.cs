/*
 * Log entry that extends LogMessage with a severity type, an out-of-bound flag and a barcode, all
 * set at construction, plus instrument details and an analysis string that stay null until
 * assigned. Instrument details are held as an ordered list of InstrInfo label/value pairs whose
 * labels come from AppResources. InstrumentInfos has two shapes: a seven-row form covering
 * designation, brand, model, recipient, status, parc and site, and a four-row form that ends with
 * the serial number.
 */
using System;
using System.Collections.Generic;
using MITEVEX.Helpers;
using MITEVEX.Services;
using Plugin.Iconize;
using Plugin.Iconize.Material;
using Xamarin.Forms;

namespace MITEVEX.Models
{
    public class CustomLogMessage: LogMessage
    {
        private MessageType type;

        private bool isOoB;

        private string barcode;

        private InstrumentInfos instrumentInfos;

        private string analysis;

        /// <summary>
        /// The message text goes to LogMessage; isOoB defaults to false and barcode to an empty
        /// string, so a plain message carries neither.
        /// </summary>
        public CustomLogMessage(string message, MessageType type, bool isOoB = false, string barcode = "") : base(message)
        {
            Type = type;
            IsOoB = isOoB;
            Barcode = barcode;
        }

        #region Init Data
        public MessageType Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool IsOoB
        {
            get
            { 
                return isOoB; 
            }
            set
            { 
                isOoB = value; 
            }
        }

        public string Barcode
        {
            get
            { 
                return barcode; 
            }
            set
            { 
                barcode = value;
            }
        }

        /// <summary>
        /// Null until a caller assigns it, so readers must handle messages built without instrument
        /// details.
        /// </summary>
        public InstrumentInfos InstrumentInfosVar
        {
            get
            {
                return instrumentInfos;
            }
            set
            {
                instrumentInfos = value;
            }
        }

        public string Analysis
        {
            get
            {
                return analysis;
            }
            set
            {
                analysis = value;
            }
        }
        #endregion

		/// <summary>
		/// No numeric values are assigned, so the members run 0 to 3 in declaration order and
		/// reordering them changes those values.
		/// </summary>
		public enum MessageType
		{
			SUCCESS,
			WARNING,
			FAIL,
            INFO
		}
    
        public class InstrumentInfos
        {
            
            public const int maxLength = 28;

            private List<InstrInfo> instrInfoList;

            public InstrumentInfos(string designation, string constructeur, string referenceConstructeur, string destinataire,
                                   string etat, string parc, string site)
            {
                // Row order here is the display order of the pairs; each label is read from
                // AppResources when the object is built.
                instrInfoList = new List<InstrInfo>{
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_DESIGNATION, designation),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_BRAND, constructeur),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_MODEL, referenceConstructeur),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_RECIPIENT, destinataire),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_STATUS, etat),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_PARC, parc),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_SITE, site)
                };
            }

            /// <summary>
            /// Shorter form: the serial number takes the place of recipient, status, parc and site,
            /// giving four rows instead of seven.
            /// </summary>
            public InstrumentInfos(string designation, string constructeur, string referenceConstructeur, string serial)
            {
                instrInfoList = new List<InstrInfo>{
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_DESIGNATION, designation),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_BRAND, constructeur),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_MODEL, referenceConstructeur),
                    new InstrInfo(AppResources.LABEL_INSTRUMENT_SERIAL_NUMBER, serial),
                };
            }

            public List<InstrInfo> InstrInfoList
            {
                get
                {
                    return instrInfoList;
                }
                set
                {
                    instrInfoList = value;
                }
            }
        }

        public class InstrInfo
        {
            private string label;
            private string value;

            public InstrInfo(string label, string value)
            {
                Label = label;
                Value = value;
            }

            public string Label
            {
                get
                {
                    return label;
                }
                set
                {
                    label = value;
                }
            }
            /// <summary>
            /// In the getter, value names the field because getters have no implicit parameter; in
            /// the setter the implicit parameter shadows it, so the field has to be written as
            /// this.value.
            /// </summary>
            public string Value
            {
                get
                {
                    return value;
                }
                set
                {
                    this.value = value;
                }
            }

        }
        
    }
}

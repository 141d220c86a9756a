/*
 * Describes one measuring instrument: a local SQLite row keyed by Marquage, which is also
 * deserialized from the server's JSON keys. Computed properties derive what is displayed: an image
 * path, a formatted rental end date, and a list of colour flags built from the state, planning and
 * date fields. GetBarcodeType matches a scanned code against the instrument's three identifiers.
 * Equals compares field by field, and Merge overwrites an existing record with another one's
 * values, including its sync bookkeeping. GetSelectForUserQuery builds the SQL that selects a
 * user's instruments through the InstrumentUser link table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MITEVEX.Helpers;
using MITEVEX.Services;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MITEVEX.Models
{
	public class Instrument : Synchronizable
	{
		/// <summary>
		/// Returns null for any user, so an instrument supplies no JSON payload to push.
		/// </summary>
		public override JObject GetJsonToPush(User loggedUser)
		{
			return null;
		}
        /// <summary>
        /// Foreign key column into InstrumentsInventory. It has no JsonProperty name, and Equals
        /// and Merge both ignore it.
        /// </summary>
        [ForeignKey (typeof (InstrumentsInventory))]
        public int O2InventoryInstrumentKey { get; set; }

        /// <summary>
        /// Unique in the table but not the key. Rows are keyed by Marquage.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        [Unique]
        public int ServerId { get; set; }

        /// <summary>
        /// The SQLite primary key. GetSelectForUserQuery joins InstrumentUser.InstrumentId against
        /// it, and GetBarcodeType tries it first.
        /// </summary>
        [JsonProperty(PropertyName = "marquage")]
		[Unique]
        [PrimaryKey]
		public string Marquage { get; set; }

        [JsonProperty(PropertyName = "constructeur")]
        [Indexed]
        public string Constructeur { get; set; }
        
		[JsonProperty(PropertyName = "referenceConstructeur")]
        [Indexed]
		public string ReferenceConstructeur { get; set; }

        [JsonProperty(PropertyName = "numeroSerie")]
        public string NumeroSerie { get; set; }

        [JsonProperty(PropertyName = "designation")]
        [Indexed]
        public string Designation { get; set; }

        [JsonProperty(PropertyName = "domaine")]
        public string Domaine { get; set; }

        [JsonProperty(PropertyName = "affectation")]
        public string Affectation { get; set; }

        [JsonProperty(PropertyName = "site")]
        public string Site { get; set; }

        [JsonProperty(PropertyName = "section")]
        public string Section { get; set; }
	
        [JsonProperty(PropertyName = "sousSectionLibelle")]
        public string SousSectionLibelle { get; set; }

        [JsonProperty(PropertyName = "destinataire")]
        public string Destinataire { get; set; }
        
		[JsonProperty(PropertyName = "utilisateur")]
        [Indexed]
		public string Utilisateur { get; set; }

        [JsonProperty(PropertyName = "localisation")]
        [Indexed]
        public string Localisation { get; set; }

        [JsonProperty(PropertyName = "planning")]
        public string Planning { get; set; }

        [JsonProperty(PropertyName = "etat")]
		public string Etat { get; set; }

		[JsonProperty(PropertyName = "periodicitePeriode")]
		public int PeriodicitePeriode { get; set; }

		[JsonProperty(PropertyName = "periodiciteUnite")]
        public string PeriodiciteUnite { get; set; }
        
		/// <summary>
		/// The next operation is held three ways: this string, the nullable DateTime used by
		/// checkInstrumentHorsDateVerif, and an indexed timestamp. Merge copies all three.
		/// </summary>
		[JsonProperty(PropertyName = "periodiciteProchaineOperation")]
        public string PeriodiciteProchaineOperation { get; set; }

		[JsonProperty(PropertyName = "periodiciteProchaineOperationDatetime")]
		public DateTime? PeriodiciteProchaineOperationDateTime { get; set; }

		[JsonProperty(PropertyName = "periodiciteProchaineOperationTimestamp")]
        [Indexed]
		public long ProchaineOperationTimestamp { get; set; }

		/// <summary>
		/// Bound to the JSON key "application", not "observation", so the property name and the key
		/// must not be aligned by renaming.
		/// </summary>
		[JsonProperty(PropertyName = "application")]
		public string Observation { get; set; }

		[JsonProperty(PropertyName = "periodiciteOperation")]
        public string PeriodiciteOperation { get; set; }

		/// <summary>
		/// Kept as raw text. InstrumentColor requires exactly yyyy-MM-dd, while
		/// FinPrevisionnelleLocationFormated accepts whatever DateTime.Parse reads.
		/// </summary>
		[JsonProperty(PropertyName = "finPrevisionnelleLocation")]
        public string FinPrevisionnelleLocation { get; set; }


        [JsonProperty(PropertyName = "options")]
		public string Options { get; set; }

		[JsonProperty(PropertyName = "etatMetrologique")]
		public string EtatMetrologique { get; set; }

        [JsonProperty(PropertyName = "proprietaire")]
        [Indexed]
		public string Proprietaire { get; set; }
        
		[JsonProperty(PropertyName = "parc")]
		public string Parc { get; set; }

        [JsonProperty(PropertyName = "entite")]
		public string Entite { get; set; }

        [JsonProperty(PropertyName = "unit")]
        [Indexed]
		public string Unit { get; set; }

		[JsonProperty(PropertyName = "ancienMarquage")]
		public string AncienMarquage { get; set; }

		[JsonProperty(PropertyName = "idCris")]
        public string IdCris { get; set; }

		[JsonProperty(PropertyName = "encoursBool")]
		public bool Encours { get; set; }

		[JsonProperty(PropertyName = "coutJour")]
		public double? CoutJour { get; set; }

		[JsonProperty(PropertyName = "emplacementReference")]
        [Indexed]
		public string EmplacementReference { get; set; }

		[JsonProperty(PropertyName = "prochainEvenement")]
		public string ProchainEvenement { get; set; }

        [JsonProperty(PropertyName = "sousFamille")]
        public string SousFamille { get; set; }

        /// <summary>
        /// Filled from the JSON key "motifEnvoi". Neither this nor DateOperationPrecedente takes
        /// part in Equals or Merge.
        /// </summary>
        [JsonProperty(PropertyName = "motifEnvoi")]
        public string OperationPrecedente { get; set; }

        [JsonProperty(PropertyName = "dateOperation")]
        public DateTime? DateOperationPrecedente { get; set; }

        [JsonProperty(PropertyName = "dateCreation")]
        public DateTime? DateCreationInstrument { get; set; }

        [JsonProperty(PropertyName = "datePrevisionnelleRetour")]
        public string DatePrevisionnelleRetour { get; set; }

		/// <summary>
		/// Many-to-many through InstrumentUser. With ReadOnly and no cascade, saving an instrument
		/// through the extensions does not write link rows.
		/// </summary>
		[ManyToMany(typeof (InstrumentUser), "UserId", "Instruments", CascadeOperations = CascadeOperation.None, ReadOnly = true)]
		public List<User> Users { get; set; }

		/// <summary>
		/// Empty string unless both Constructeur and ReferenceConstructeur are non-empty. Only then
		/// does it ask ImageService for a path.
		/// </summary>
		public string ImageUrl
		{
			get
			{
				if (string.IsNullOrEmpty(Constructeur) || string.IsNullOrEmpty(ReferenceConstructeur))
				{
					return string.Empty;
				}
				return ImageService.GetInstrumentImagePath(Constructeur, ReferenceConstructeur);
			}
		}

		/// <summary>
		/// The [Ignore] properties exist only in memory and are not stored as columns.
		/// </summary>
		[Ignore]
		public bool IsEditable { get; set; }

		[Ignore]
		public bool Favorite { get; set; }

		[Ignore]
		public string Comment { get; set; }

		[Ignore]
		public string FinPrevisionnelleLocationFormated 
		{ 
			get
			{
				// A null value gives an empty string. Otherwise the text is parsed with the
				// current culture and shown as day/month/four-digit year, so day 5 of month 3
				// becomes 05/03/ followed by the year.
				if (FinPrevisionnelleLocation != null) {
                    var reportedDate = DateTime.Parse(this.FinPrevisionnelleLocation);
					return reportedDate.ToString("dd/MM/yyyy");
				}
				return string.Empty;
			}                        
        }

        /// <summary>
        /// Several flags can apply at once, added in this order: HORS_DATE_VERIF, INTROUVABLE,
        /// DORMANT, FIN_LOCATION_PREVISIONNELLE. An overdue "Introuvable" instrument therefore gets
        /// both of the first two flags.
        /// </summary>
        public List<InstrumentColorEnum> InstrumentColor
        {
            get
            {
                List<InstrumentColorEnum> listInstrumentColor = new List<InstrumentColorEnum>();

                // HORS DELAI : si ( date prochaine opération <= date actuelle et le planning est OUI et l'état est [Utilisable] ou [Stock appelé] ou [Introuvable] ou [En attente de décision client] ou [En attente de confirmation métrologique])
                if (checkInstrumentHorsDateVerif())
                {
                    listInstrumentColor.Add(InstrumentColorEnum.HORS_DATE_VERIF);
                }

                // Dormant : contient Dormant ou [Stock appelé]
                if (!string.IsNullOrWhiteSpace(Etat))
                {
                    if (Etat.Contains("Introuvable"))
                    {
                        listInstrumentColor.Add(InstrumentColorEnum.INTROUVABLE);
                    }

                    // A state containing "Stock appelé" also counts as DORMANT.
                    if (Etat.Contains("Dormant") || Etat.Contains("Stock appelé"))
                    {
                        listInstrumentColor.Add(InstrumentColorEnum.DORMANT);
                    }
                }

                // FIN PREV LOCATION : date finPrevisionnelleLocation < (getDateCurrent() + 30)
                if (FinPrevisionnelleLocation != null)
                {
                    // Only yyyy-MM-dd is accepted. Text in any other format throws out of this
                    // getter, since nothing here catches it.
                    DateTime finPrevDate = DateTime.ParseExact(FinPrevisionnelleLocation, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    // Measured from the current moment, time of day included, and past dates give
                    // a negative span. An end date 10 days ago (about -10) or 29.5 days ahead is
                    // flagged; 45 days ahead is not.
                    var diff = finPrevDate - DateTime.Now;
                    if (diff.TotalDays < 30)
                    {
                        listInstrumentColor.Add(InstrumentColorEnum.FIN_LOCATION_PREVISIONNELLE);
                    }
                }

                // DEFAULT appears only when no other flag was added.
                if (listInstrumentColor.Count == 0)
                    listInstrumentColor.Add(InstrumentColorEnum.DEFAULT);

                return listInstrumentColor;
            }
        }

        /// <summary>
        /// True when Etat contains one of the five listed states, Planning is exactly "OUI", and
        /// the next operation falls on or before today. A null Etat or a DateTime with no value
        /// throws inside the try, and the catch turns that into false.
        /// </summary>
        private bool checkInstrumentHorsDateVerif()
        {
            bool hors_date = false;

            try
            {
                if (Etat.Contains("Utilisable") || Etat.Contains("Stock appelé") || Etat.Contains("Introuvable") || Etat.Contains("En attente de décision client") || Etat.Contains("En attente de confirmation métrologique"))
                {
                    if (Planning == "OUI")
                    {
                        DateTime prochainOperation = PeriodiciteProchaineOperationDateTime.Value.Date;
                        DateTime currDate = DateTime.Now.Date;

                        // Both sides are cut to their date, so an operation due later today
                        // already counts as overdue (Compare gives 0).
                        if (DateTime.Compare(prochainOperation, currDate) <= 0)
                        {
                            hors_date = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                hors_date = false;
            }

            return hors_date;
        }   

		public override string ToString()
		{
			// Debug text with ServerId, Marquage and Designation.
			return string.Format("[Person: ServerId={0}, Marquage={1}, Designation={2}]", 
				ServerId, Marquage, Designation);
		}

		/// <summary>
		/// Compares case-insensitively against Marquage, then AncienMarquage, then IdCris, and the
		/// first match wins. A code equal to both Marquage and IdCris returns MARQUAGE. Null
		/// identifiers are skipped, but barcodeScanned itself must not be null.
		/// </summary>
		public InstrumentBarcodeType GetBarcodeType(string barcodeScanned)
		{
			if (Marquage != null && barcodeScanned.ToLower().Equals(Marquage.ToLower()))
			{
				return InstrumentBarcodeType.MARQUAGE;

			}
			else if (AncienMarquage != null && barcodeScanned.ToLower().Equals(AncienMarquage.ToLower()))
			{
				return InstrumentBarcodeType.ANCIENMARQUAGE;
			}
			else if (IdCris != null && barcodeScanned.ToLower().Equals(IdCris.ToLower()))
			{
				return InstrumentBarcodeType.IDCRIS;
			}
			else {
				return InstrumentBarcodeType.NONE;
			}

		}

		/// <summary>
		/// Returns false for null or non-Instrument values; otherwise every listed field must be
		/// equal. Strings compare ordinally and case-sensitively, and two nulls are equal. Two
		/// instances differing only in O2InventoryInstrumentKey, OperationPrecedente,
		/// DateOperationPrecedente, Users, the [Ignore] properties or the Sync_ fields still count
		/// as equal.
		/// </summary>
		public override bool Equals(object value)
		{
			Instrument instr = value as Instrument;

			if (instr == null)
				return false;

          	if (this.ServerId != instr.ServerId)
                return false;

			// ImageUrl depends only on Constructeur and ReferenceConstructeur, and evaluating it
			// calls ImageService for each side when both are set.
			if (this.ImageUrl != instr.ImageUrl)
				return false;
			if (this.Marquage != instr.Marquage)
				return false;
			if (this.Designation != instr.Designation)
				return false;
			if (this.Domaine != instr.Domaine)
				return false;
			if (this.Site != instr.Site)
				return false;
			if (this.Destinataire != instr.Destinataire)
				return false;
			if (this.Utilisateur != instr.Utilisateur)
				return false;
			if (this.Localisation != instr.Localisation)
				return false;
			if (this.Planning != instr.Planning)
				return false;
			if (this.Etat != instr.Etat)
				return false;
			if (this.PeriodicitePeriode != instr.PeriodicitePeriode)
				return false;
			if (this.PeriodiciteUnite != instr.PeriodiciteUnite)
				return false;
			if (this.PeriodiciteProchaineOperation != instr.PeriodiciteProchaineOperation)
				return false;
			if (this.Observation != instr.Observation)
				return false;
			if (this.PeriodiciteOperation != instr.PeriodiciteOperation)
				return false;
			if (this.EtatMetrologique != instr.EtatMetrologique)
				return false;
			if (this.NumeroSerie != instr.NumeroSerie)
				return false;
			if (this.Affectation != instr.Affectation)
				return false;
			if (this.SousSectionLibelle != instr.SousSectionLibelle)
				return false;
			if (this.Section != instr.Section)
				return false;
			if (this.PeriodiciteProchaineOperationDateTime != instr.PeriodiciteProchaineOperationDateTime)
				return false;
			if (this.ProchaineOperationTimestamp != instr.ProchaineOperationTimestamp)
				return false;
			if (this.Options != instr.Options)
				return false;
			if (this.Proprietaire != instr.Proprietaire)
				return false;
			if (this.Entite != instr.Entite)
				return false;
			if (this.AncienMarquage != instr.AncienMarquage)
				return false;
			if (this.IdCris != instr.IdCris)
				return false;
			if (this.Encours != instr.Encours)
				return false;
			if (this.CoutJour != instr.CoutJour)
				return false;
			if (this.EmplacementReference != instr.EmplacementReference)
				return false;
			if (this.Unit != instr.Unit)
				return false;
			if (this.Constructeur != instr.Constructeur)
				return false;
			if (this.ReferenceConstructeur != instr.ReferenceConstructeur)
				return false;
			if (this.Parc != instr.Parc)
				return false;
			if (this.FinPrevisionnelleLocation != instr.FinPrevisionnelleLocation)
				return false;
			if (this.EmplacementReference != instr.EmplacementReference)
				return false;
			if (this.SousFamille != instr.SousFamille)
                return false;
            if (this.ProchainEvenement != instr.ProchainEvenement)
                return false;
            if (this.DateCreationInstrument != instr.DateCreationInstrument)
                return false;
            if (this.DatePrevisionnelleRetour != instr.DatePrevisionnelleRetour)
                return false;

			return true;
		}

		/// <summary>
		/// Overwrites this record's fields with the argument's values, nulls included. ServerId,
		/// O2InventoryInstrumentKey, OperationPrecedente, DateOperationPrecedente, Users and the
		/// [Ignore] properties are kept. Because Marquage is the primary key, merging in a
		/// different Marquage changes the key this row is saved under.
		/// </summary>
		public void Merge(Instrument instrument)
		{
			this.Marquage = instrument.Marquage;
			this.Designation = instrument.Designation;
			this.Domaine = instrument.Domaine;
			this.Site = instrument.Site;
			this.Destinataire = instrument.Destinataire;
			this.Utilisateur = instrument.Utilisateur;
			this.Localisation = instrument.Localisation;
			this.Planning = instrument.Planning;
			this.Etat = instrument.Etat;
			this.PeriodicitePeriode = instrument.PeriodicitePeriode;
			this.PeriodiciteUnite = instrument.PeriodiciteUnite;
			this.PeriodiciteProchaineOperation = instrument.PeriodiciteProchaineOperation;
			this.Observation = instrument.Observation;
			this.PeriodiciteOperation = instrument.PeriodiciteOperation;
			this.EtatMetrologique = instrument.EtatMetrologique;
			this.NumeroSerie = instrument.NumeroSerie;
			this.Affectation = instrument.Affectation;
			this.SousSectionLibelle = instrument.SousSectionLibelle;
			this.Section = instrument.Section;
			this.PeriodiciteProchaineOperationDateTime = instrument.PeriodiciteProchaineOperationDateTime;
			this.ProchaineOperationTimestamp = instrument.ProchaineOperationTimestamp;
			this.Options = instrument.Options;
			this.Proprietaire = instrument.Proprietaire;
			this.Entite = instrument.Entite;
			this.AncienMarquage = instrument.AncienMarquage;
			this.IdCris = instrument.IdCris;
			this.Encours = instrument.Encours;
			this.CoutJour = instrument.CoutJour;
			this.EmplacementReference = instrument.EmplacementReference;
			this.Unit = instrument.Unit;
			this.Constructeur = instrument.Constructeur;
			this.ReferenceConstructeur = instrument.ReferenceConstructeur;
			this.Parc = instrument.Parc;
			this.FinPrevisionnelleLocation = instrument.FinPrevisionnelleLocation;
			this.EmplacementReference = instrument.EmplacementReference;
			this.ProchainEvenement = instrument.ProchainEvenement;
			this.SousFamille = instrument.SousFamille;
			this.DateCreationInstrument = instrument.DateCreationInstrument;
            this.DatePrevisionnelleRetour = instrument.DatePrevisionnelleRetour;
			// The sync flags and timestamps are copied too, so the merged record takes on the
			// source's sync state.
			this.Sync_Deleted = instrument.Sync_Deleted;
			this.Sync_Sent = instrument.Sync_Sent;
			this.Sync_TimestampCreate = instrument.Sync_TimestampCreate;
			this.Sync_TimestampUpdate = instrument.Sync_TimestampUpdate;
			this.Sync_Updated = instrument.Sync_Updated;
		}

		/// <summary>
		/// With isCount the select becomes count(i.Marquage), otherwise i.*. A non-empty
		/// optionalLeftJoin is appended verbatim after a space. The condition on iu.UserId rejects
		/// rows whose left join found no link, so only instruments linked to userId remain. The
		/// builder is returned unexecuted.
		/// </summary>
		public static SqlQueryBuilder GetSelectForUserQuery(int userId, bool isCount = false, string optionalLeftJoin = "")
		{
			var query = new SqlQueryBuilder(
				(isCount ? "SELECT count(i.Marquage)" : "SELECT i.*") +
				" FROM Instrument i" +
				" LEFT JOIN InstrumentUser iu ON iu.InstrumentId = i.Marquage" +
				(optionalLeftJoin != "" ? " " + optionalLeftJoin : "")
			);

			query.AddWhere(SqlExpressionCompiler.Equal("iu.UserId"), userId);

			return query;
		}
	}
}

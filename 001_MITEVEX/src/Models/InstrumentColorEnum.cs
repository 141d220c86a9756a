/*
 * Instrument colour cases matching the InstrumentColor names, plus a DEFAULT case.
 */
namespace MITEVEX.Models
{
    public enum InstrumentColorEnum
    {
        HORS_DATE_VERIF,
        INTROUVABLE,
        DORMANT,
        FIN_LOCATION_PREVISIONNELLE,
        DEFAULT
    }
}

/*
 * Plain data holder for one document: header settings kept as string properties, plus a list of
 * clsDocValue field entries. Nothing here parses, validates or converts any value.
 */
using System.Collections.Generic;

namespace Model
{
    public class clsDocData
    {
        public string DokumenttypNr { get; set; }
        public string VorlageNr { get; set; }
        public string DokumentDatum { get; set; }
        public string PartnerNr { get; set; }
        public string Ersteller { get; set; }
        public string Verantwortllich { get; set; }
        public string Unterschrift_Links { get; set; }
        public string Unterschrift_Rechts { get; set; }
        public string As_Faksimile { get; set; }
        public string Lock { get; set; }
        public string Direct_to_Archive { get; set; }
        public string Result_as_PDF { get; set; }
        public string UseBELTATRA_Values { get; set; }
        /// <summary>
        /// This property has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<clsDocValue> DocValues { get; set; }
    }
}

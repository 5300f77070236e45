/*
 * Holds one document field entry as four string properties, none of them initialized.
 */
namespace Model
{
    public class clsDocValue
    {
        public string TMBeginn { get; set; }
        public string TMEnd { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
    }
}

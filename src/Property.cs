/*
 * Holds one parcel row as plain auto-properties, filled by DB.GetProperties and read back by the
 * code that copies or edits parcels. Unlike Project, it raises no change events, so changing a
 * field in place does not notify a bound list.
 */
namespace SurveyStats
{
    /// <summary>
    /// One land parcel of a project, as lvProperty shows it.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// The database row ID. DeleteProperty takes it as is, and UpdateProperty takes it as text.
        /// </summary>
        public int ID { get; set; }
        public string District { get; set; }
        public string Section { get; set; }
        public string Lot { get; set; }
        public string Map { get; set; }
        public string Block { get; set; }
        public string Parcel { get; set; }
        public string Area { get; set; }
        public string DeedBook { get; set; }
        public string DeedPage { get; set; }
        public string PlatBook { get; set; }
        public string PlatPage { get; set; }
        public string Chain { get; set; }
        public string Name { get; set; }
        public string Care { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }
}

using SQLite;

namespace BRINOFEN.Base.Models.Logging
{
    /// <summary>
    /// An error that could not be posted to the error-log service, stored in the table "ErrorLog".
    /// Id is the table's integer key read as text; it is left null on insert, so SQLite numbers
    /// the row.
    /// </summary>
    [Table("ErrorLog")]
    public class ErrorLogModel : IContentNode
    {
        public string Id { get; set; }
        public string ExceptionMessage { get; set; }
        public string StackTrace { get; set; }
        public string DateStamp { get; set; }
        public string AppId { get; set; }
    }
}

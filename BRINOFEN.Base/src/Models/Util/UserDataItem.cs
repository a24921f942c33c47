/*
 * One user-data entry: its id, an article id as a string, a name, a date and the parent name.
 */
using System;

namespace BRINOFEN.Base.Models.Util
{
    public class UserDataItem
    {
        public string Id { get; set; }
        public string ArticleId { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public string ParentName { get; set; }
    }
}

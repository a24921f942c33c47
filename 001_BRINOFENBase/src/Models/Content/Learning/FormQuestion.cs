using SQLite;

namespace BRINOFEN.Base.Models.Content.Learning
{
    /// <summary>
    /// A question of a form, stored in the table "FormQuestion". InputType is e.g. "LongText",
    /// "VerifiedEmail" or "SelectList"; Options is the JSON list of SelectListItem of a select list.
    /// QuestionAnswer and SelectedOption hold the user's answer on the form page only.
    /// </summary>
    [Table("FormQuestion")]
    public class FormQuestion : IContentNode
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string InputType { get; set; }
        public string QuestionText { get; set; }
        public string Options { get; set; }
        [Ignore]
        public string QuestionAnswer { get; set; }
        [Ignore]
        public string SelectedOption { get; set; }
    }
}

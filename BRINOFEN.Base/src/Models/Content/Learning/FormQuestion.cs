using Prism.Mvvm;
using SQLite;

namespace BRINOFEN.Base.Models.Content.Learning
{
    /// <summary>
    /// A question of a form, stored in the table "FormQuestion". InputType is e.g. "LongText",
    /// "VerifiedEmail" or "SelectList"; Options is the JSON list of SelectListItem of a select list.
    /// QuestionAnswer and SelectedOption hold the user's answer on the form page only; the page shows
    /// QuestionAnswer as it changes (an answer coming back from an editor page).
    /// </summary>
    [Table("FormQuestion")]
    public class FormQuestion : BindableBase, IContentNode
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string InputType { get; set; }
        public string QuestionText { get; set; }
        public string Options { get; set; }
        string _questionAnswer;
        [Ignore]
        public string QuestionAnswer { get => _questionAnswer; set => SetProperty(ref _questionAnswer, value); }
        [Ignore]
        public string SelectedOption { get; set; }
    }
}

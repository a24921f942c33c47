using System;
using System.Globalization;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.ViewModels;
using Xamarin.Forms;

namespace BRINOFEN.Base.Views
{
    /// <summary>
    /// Picks the cell of a form question from the list's resources by its InputType ("LongText",
    /// "ShortText", "VerifiedEmail", "SelectList", "Date", "CPDPoints"); a form-type select list uses
    /// the "SelectList" cell and an unknown type the "LongText" one.
    /// </summary>
    public class FormQuestionTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var type = ((FormQuestion)item).InputType == GenericFormPageViewModel.SELECTLIST_FORMTYPE ? "SelectList" : ((FormQuestion)item).InputType ?? "";
            var resources = ((VisualElement)container).Resources;
            return (DataTemplate)(resources.TryGetValue(type, out var template) ? template : resources["LongText"]);
        }
    }

    /// <summary>
    /// The editor command's parameter from a question's id and current answer; the converter
    /// parameter is the text limit (250 or less opens the short editor).
    /// </summary>
    public class QuestionEditorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            new QustionIdAndText { Id = values[0] as string, Text = values[1] as string, TextLimit = System.Convert.ToInt32(parameter) };

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// A date answer as the form stores it ("yyyy-MM-dd", as SaveUserContent's default); a blank
    /// or unreadable answer shows today.
    /// </summary>
    public class DateAnswerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            DateTime.TryParse(value as string, out var date) ? date : DateTime.Today;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            ((DateTime)value).ToString("yyyy-MM-dd");
    }
}

/*
 * Builds the note list once, in the constructor, so notes saved after the page is created appear
 * only when the page is built again. DoOpenNoteAsync then navigates to the shared form page with
 * the chosen article id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;
using Prism.Navigation;

namespace BRINOFEN.Base.ViewModels.Auxiliary.Cpd.ProfilePages
{
    /// <summary>
    /// The current user's saved notes, newest first, each named by its article and issue; a tapped one
    /// opens the article's note form.
    /// </summary>
    public class JalberexProfilePageViewModel : BaseViewModel
    {
        public JalberexProfilePageViewModel(INavigationService navigationService, Repository contentRepository) : base(navigationService)
        {
            Title = "My notes";
            ClosePage = new DelegateCommand(NavigateBack);
            // Keeps the current user's entries that are not marked deleted and whose ContentType
            // equals the NotesBookmarks enum name. Sorting is on the UpdateDate string, so
            // newest-first holds only where that string sorts like the date it holds. The title
            // falls back to the entry's own Name when the lookup gives null, and a date that will
            // not parse becomes DateTime.MinValue.
            UserItems = contentRepository.GetUserContentForUserId(contentRepository.GetCurrentUserId())
                .Where(c => !c.Deleted && c.ContentType == FormType.NotesBookmarks.ToString())
                .OrderByDescending(c => c.UpdateDate)
                .Select(c => new UserDataItem
                {
                    Id = c.Id,
                    ArticleId = c.ArticleId,
                    Name = contentRepository.GetTitleForArticleHtml(c.ArticleId) ?? c.Name,
                    Date = DateTime.TryParse(c.UpdateDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue,
                    ParentName = contentRepository.GetParentFolderNameForNodeId(c.ArticleId)
                }).ToList();
        }

        public List<UserDataItem> UserItems { get; }
        public DelegateCommand ClosePage { get; set; }

        /// <summary>
        /// async void, so the caller cannot await it; an exception from NavigateAsync is raised on
        /// the synchronization context rather than returned.
        /// </summary>
        public async void DoOpenNoteAsync(string articleId)
        {
            var parameters = new NavigationParameters
            {
                { " key_article_id", articleId },
                { "key_is_from_article", true },
                { "key_form_type", FormType.NotesBookmarks }
            };
            await _navigationService.NavigateAsync("GenericFormPage", parameters);
        }
    }
}

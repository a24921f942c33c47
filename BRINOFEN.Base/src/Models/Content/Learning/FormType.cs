namespace BRINOFEN.Base.Models.Content.Learning
{
    /// <summary>
    /// The kind of a form and of the user content saved with it; stored by name in Form.FormType
    /// and UserContent.ContentType.
    /// </summary>
    public enum FormType
    {
        NotConfigured,
        MCQ,
        PlannedLearning,
        UnplannedLearning,
        ReflectiveAccount,
        PeerDiscussion,
        Formal,
        Informal,
        NotesBookmarks
    }
}

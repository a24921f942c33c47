namespace BRINOFEN.Base.Services.Interfaces
{
    /// <summary>
    /// Platform mail composer.
    /// </summary>
    public interface IEmailService
    {
        void SendEmail(string body, string subject, string[] recipients);
    }
}

namespace BRINOFEN.Base.Services.UserData
{
    /// <summary>
    /// How the device's user records compare with the server's copy. The user-data server answers
    /// CompareUserDataVersion with one of these numbers, so the values are fixed.
    /// </summary>
    public enum LocalUserDataState
    {
        UserNotLoggedIn = 0,
        NoData = 1,
        Older = 2,
        Newer = 3,
        UpToDate = 4
    }
}

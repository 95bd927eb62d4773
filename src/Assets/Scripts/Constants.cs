/// <summary>
/// Имена сцен, диалогов, ключей PlayerPrefs и событий сервера
/// </summary>
public static class Constants
{
    /// <summary>
    /// Scene names are looked up by their value. SessionsController loads GameScene and reloads the
    /// open game only while the active scene has this name, and the example host counts loading as
    /// finished once MenuScene is active.
    /// </summary>
    public const string MenuScene = "Menu";
    public const string GameScene = "Game";

    public const string Dialog_Alert = "Alert";
    public const string Dialog_Chances = "Chances";
    public const string Dialog_Chat = "Chat";
    public const string Dialog_Leaderboards = "Leaderboards";
    public const string Dialog_Messages = "Messages";
    public const string Dialog_NewGame = "NewGame";
    public const string Dialog_Profile = "Profile";
    public const string Dialog_Services = "Services";
    public const string Dialog_ShortLists = "ShortLists";
    public const string Dialog_SingleLeaderboard = "SingleLeaderboard";

    /// <summary>
    /// These are PlayerPrefs keys. Renaming one leaves values saved under the old key unread, so
    /// those settings fall back to their defaults.
    /// </summary>
    public const string PP_CellValues = "CellValues";
    public const string PP_HaveOneWin = "HaveOneWin";
    public const string PP_JustMadeATurn = "JustMadeATurn";
    public const string PP_LanguageUpdatedOnce = "LanguageUpdatedOnce";
    public const string PP_NeverRateGame = "NeverRateGame";
    public const string PP_TimeOfNextLowResourcesDialog = "TimeOfNextLowResourcesDialog";
    public const string PP_TimeOfNextRateDialog = "TimeOfNextRateDialog";

    public const string OnFacebookLogin = "OnFacebookLogin";
    public const string OnFacebookRegistration = "OnFacebookRegistration";
    public const string OnFacebookLogout = "OnFacebookLogout";
    public const string OnUiLanguageChanged = "OnUiLanguageChanged";
    public const string NewUiLanguage = "NewUiLanguage";
    public const string OnFrameChanged = "OnFrameChanged";
    public const string OnTurnTimeLeftUpdate = "OnTurnTimeLeftUpdate";
    public const string On7x7ChallengeOpen = "On7x7ChallengeOpen";
    public const string On7x7ChallengeResume = "On7x7ChallengeResume";

    public const string Boost_OffAds = "NoAds";

    /// <summary>
    /// As const strings, these values are compiled into the code that uses them, so code in another
    /// assembly sees a changed value only after it is rebuilt.
    /// </summary>
    public const string ConnectionErrorLocalProblem = "LocalProblem";
    public const string ConnectionErrorInvalidVersion = "InvalidVersion";

    public const string SearchingForOponents = "SearchingForOponents";
    public const string SearchNoMatches = "SearchNoMatches";
}

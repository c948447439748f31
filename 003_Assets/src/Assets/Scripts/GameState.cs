namespace Assets.Scripts
{
    /// <summary>
    /// The screen that the main model controller shows.
    /// </summary>
    public enum GameState
    {
        None,
        MainMenu,
        SelectGameType,
        Playing,
        Paused,
        PausedQuitConfirm,
        GameOver,
        Scores,
        LoadGame,
        Billing
    }
}

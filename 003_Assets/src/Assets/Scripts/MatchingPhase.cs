namespace Assets.Scripts
{
    /// <summary>
    /// Phase of the gem matching controller.
    /// </summary>
    public enum MatchingPhase
    {
        /// <summary>
        /// Idle is the first member, so a default MatchingPhase is Idle.
        /// </summary>
        Idle,
        WaitTriggerPause,
        WaitAfterDestroy,
        WaitCreatedGems,
        ComboPause
    }
}

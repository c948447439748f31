namespace Assets.Scripts
{
    /// <summary>
    /// State of a gem: its behaviour in each frame and on input.
    /// </summary>
    public interface IGemState
    {
        /// <summary>
        /// Is the gem falling in after its creation (indicators and labels wait until it lands).
        /// </summary>
        bool IsRespawn { get; }

        /// <summary>
        /// Is the gem in motion (it can neither be matched nor moved).
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Does single frame update.
        /// </summary>
        /// <param name="time">dt of last frame</param>
        /// <param name="gem">The gem in this state</param>
        void Update(float time, GemController gem);

        /// <summary>
        /// Handles press and release of the gem.
        /// </summary>
        /// <param name="pressed">Is this press or release event</param>
        /// <param name="gem">The gem in this state</param>
        void OnPressed(bool pressed, GemController gem);

        /// <summary>
        /// Handles drag of the pressed gem.
        /// </summary>
        /// <param name="gem">The gem in this state</param>
        void OnDrag(GemController gem);
    }
}

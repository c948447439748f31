namespace Assets.Scripts
{
    /// <summary>
    /// The main model as the level model sees it.
    /// </summary>
    public interface IMainModel
    {
        /// <summary>
        /// The game is lost (no more moves or no more time).
        /// </summary>
        /// <param name="isSkillzGame">Whether the lost game was a Skillz game.</param>
        void OnLose(bool isSkillzGame);
    }
}

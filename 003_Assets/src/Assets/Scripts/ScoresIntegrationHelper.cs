using System.Collections.Generic;
using Facebook;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Sends scores to the online services: the Google Play leaderboards and Facebook.
    /// </summary>
    public static class ScoresIntegrationHelper
    {
        #region Public Methods

        /// <summary>
        /// Submits the running score of a game to the mode's Google Play leaderboard, when the player is signed in.
        /// </summary>
        /// <param name="gameType">Mode of the game.</param>
        /// <param name="score">The score.</param>
        public static void ReportScoreFromGame(GameType gameType, long score)
        {
            // A mode without a leaderboard sends nothing.
            var leaderboardId = GetLeaderboardId(gameType);
            if (leaderboardId == null)
            {
                return;
            }

            // Each Java reference is disposed when its using ends, innermost first.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var controller = activity.Get<AndroidJavaObject>("gameServicesController"))
            {
                // A score from a player who is not signed in is dropped, not queued.
                if (controller.Call<bool>("isSignedIn"))
                {
                    // score stays a long, so the Java call receives a long argument.
                    controller.Call("saveScore", leaderboardId, score);
                }
            }
        }

        /// <summary>
        /// Posts the score of a game to Facebook, when the player is logged in.
        /// </summary>
        /// <param name="gameType">Mode of the game.</param>
        /// <param name="score">The score.</param>
        public static void ShareScore(GameType gameType, long score)
        {
            if (!FB.IsLoggedIn)
            {
                return;
            }

            // The invariant culture keeps group separators and locale digits out of the posted
            // number.
            var formData = new Dictionary<string, string>
                {
                    { "score", score.ToString(System.Globalization.CultureInfo.InvariantCulture) }
                };

            FB.API("/me/scores", HttpMethod.POST, OnShareScoreResult, formData);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The leaderboard of a mode, as AndroidGameServices.UpdateLeaderboards names them (the V1 boards for
        /// scores of game version 1).
        /// </summary>
        /// <param name="gameType">The mode.</param>
        /// <returns>The leaderboard id, or null for a mode without leaderboard.</returns>
        private static string GetLeaderboardId(GameType gameType)
        {
            // GameVersionCode 1 selects the V1 boards. Timed has the same board in both cases.
            var version0 = PlayerModel.GameVersionCode == 1;

            switch (gameType)
            {
                case GameType.Blitz:
                    return version0 ? "LEADERBOARD_ID_BLITZ_V1" : "LEADERBOARD_ID_BLITZ";
                case GameType.Lazy:
                    return version0 ? "LEADERBOARD_ID_RELAX_V1" : "LEADERBOARD_ID_RELAX";
                case GameType.Classic:
                    return version0 ? "LEADERBOARD_ID_CLASSIC_V1" : "LEADERBOARD_ID_CLASSIC";
                case GameType.Endless:
                    return version0 ? "LEADERBOARD_ID_FREESTYLE_V1" : "LEADERBOARD_ID_FREESTYLE";
                case GameType.Timed:
                    return "LEADERBOARD_ID_LIGHTNING";
                default:
                    return null;
            }
        }

        private static void OnShareScoreResult(FBResult result)
        {
            Debug.Log("unity/JeweLife share score result: " + result.Text + "; Error: " + result.Error);
            // The result is disposed once logged and must not be used afterwards.
            result.Dispose();
        }

        #endregion
    }
}

/*
 * Drives a sign-in button plus achievements and leaderboards buttons for an Android game services
 * plugin, reached through a Java object read from the current Unity activity. Start wires the
 * click handlers and then either starts an automatic connect or shows the button. The connect
 * result comes back through OnConnectionSuccess or OnConnectionFailed, which update the label, the
 * visibility and the saved auto-login flag. Once connected, ProcessGameServices compares counters
 * in the saved player model with their last reported copies, sends increments, unlocks and scores,
 * and saves the game. Connects are not started while FacebookController reports its own connect in
 * progress.
 */
using System.Collections;
using System.Collections.Generic;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    public class AndroidGameServices : MonoBehaviour
    {
        public GameObject ButtonLoginGoogle;
        public UILabel ButtonLoginLabel;
        public GameObject ButtonAchievementsGoogle;
        public GameObject ButtonLeaderboardsGoogle;
        public GameObject LabelHintGoogle;

        /// <summary>
        /// True from the moment connectUser is called until a success or failure callback clears
        /// it; it blocks login clicks and keeps the button hidden in SetEnabled.
        /// </summary>
        public bool IsConnectInProgress { get; private set; }

        public FacebookController FacebookController;
        private bool isConnected;
        private bool isButtonEnabled;
        private bool isButtonVisible;
        /// <summary>
        /// True during the start-up delay before an automatic connect, so that SetEnabled does not
        /// show the button in that window.
        /// </summary>
        private bool isWaitingAutoLogin;
        private AndroidJavaObject controller;

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so the automatic sign-in can wait here
        /// without blocking the frame.
        /// </summary>
        private IEnumerator Start()
        {
            UIEventListener.Get(ButtonLoginGoogle).onClick = OnLoginClick;
            UIEventListener.Get(ButtonAchievementsGoogle).onClick = OnAchievementsClick;
            UIEventListener.Get(ButtonLeaderboardsGoogle).onClick = OnLeaderboardsClick;

            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            // The activity must expose a gameServicesController field, and every later plugin call
            // goes through this object.
            controller = activity.Get<AndroidJavaObject>("gameServicesController");

            isButtonVisible = false;
            isConnected = false;

            // With auto-login saved from an earlier success, the buttons stay hidden for two
            // seconds. After that the code polls once a second until the Facebook connect
            // finishes, then connects with the label already reading SIGN OUT; a failure callback
            // sets it back to SIGN IN.
            if (SerializationHelper.PlayerModel.AutoLoginGooglePlus)
            {
                isWaitingAutoLogin = true;
                SetVisibility(false);
                yield return new WaitForSeconds(2);

                while (FacebookController.IsConnectInProgress)
                {
                    yield return new WaitForSeconds(1);
                }
                IsConnectInProgress = true;
                isWaitingAutoLogin = false;

                ButtonLoginLabel.text = "SIGN OUT";
                controller.Call("connectUser");
            }
            else
            {
                IsConnectInProgress = false;
                ButtonLoginLabel.text = "SIGN IN";
                SetVisibility(true);
            }
        }

        /// <summary>
        /// Ignored while the button is disabled or either sign-in is running. When connected it
        /// disconnects at once; otherwise it starts a connect and hides the buttons until a
        /// callback arrives.
        /// </summary>
        private void OnLoginClick(GameObject a)
        {
            if (!isButtonEnabled || IsConnectInProgress || FacebookController.IsConnectInProgress)
            {
                return;
            }

            if (isConnected)
            {
                isConnected = false;

                controller.Call("disconnectUser");

                ButtonLoginLabel.text = "SIGN IN";
                SetVisibility(true);

                // Clearing and saving the flag stops the next launch from reconnecting after an
                // explicit sign-out.
                if (SerializationHelper.PlayerModel.AutoLoginGooglePlus)
                {
                    SerializationHelper.PlayerModel.AutoLoginGooglePlus = false;
                    SerializationHelper.SaveGame();
                }
            }
            else
            {
                ButtonLoginLabel.text = "SIGN OUT";
                IsConnectInProgress = true;
                SetVisibility(false);

                controller.Call("connectUser");
            }
        }

        private void OnAchievementsClick(GameObject go)
        {
            if (isConnected)
            {
                controller.Call("showAchievements");
            }
        }

        private void OnLeaderboardsClick(GameObject go)
        {
            if (isConnected)
            {
                controller.Call("showLeaderboards");
            }
        }

        /// <summary>
        /// Resets the state after a failed connect; the button reappears only if SetEnabled last
        /// allowed it.
        /// </summary>
        public void OnConnectionFailed()
        {
            IsConnectInProgress = false;
            isConnected = false;

            ButtonLoginLabel.text = "SIGN IN";
            SetVisibility(isButtonEnabled);
        }

        public void OnConnectionSuccess()
        {
            IsConnectInProgress = false;
            isConnected = true;

            ButtonLoginLabel.text = "SIGN OUT";
            // The assignment copies the enabled state into isButtonVisible, so the reports below
            // run only when the buttons are actually shown.
            SetVisibility(isButtonVisible = isButtonEnabled);

            if (isButtonVisible) ProcessGameServices();

            // Saving the flag makes the next Start connect without a click.
            if (!SerializationHelper.PlayerModel.AutoLoginGooglePlus)
            {
                SerializationHelper.PlayerModel.AutoLoginGooglePlus = true;
                SerializationHelper.SaveGame();
            }
        }

        /// <summary>
        /// A disabled button is hidden. An enabled one is shown only when no connect or auto-login
        /// wait is running, and a visible button is hidden again if one is. The label is refreshed
        /// from the connection state every time.
        /// </summary>
        public void SetEnabled(bool enable)
        {
            isButtonEnabled = enable;

            if (!isButtonEnabled && isButtonVisible)
            {
                SetVisibility(false);
            }
            if (isButtonEnabled && !isButtonVisible && !IsConnectInProgress && !isWaitingAutoLogin)
            {
                SetVisibility(true);
            }

            if (isButtonVisible)
            {
                if (IsConnectInProgress || isWaitingAutoLogin)
                {
                    SetVisibility(false);
                }
            }

            ButtonLoginLabel.text = isConnected ? "SIGN OUT" : "SIGN IN";
        }

        public void ProcessGameServices()
        {
            if (!isConnected) return;

            PlayerModel playerModel = SerializationHelper.PlayerModel;

            // For example, SwapsAchievement 120 and SwapsAchievementUnlocked 100 give 20, which is
            // sent to all three swap achievements; the copy then becomes 120, so the next run
            // sends nothing.
            int swapsDifference = (playerModel.SwapsAchievement - playerModel.SwapsAchievementUnlocked);
            if (swapsDifference > 0)
            {
                controller.Call("incrementAchievement", "ACHIEVEMENT_ID_SWAPS_1", swapsDifference);
                controller.Call("incrementAchievement", "ACHIEVEMENT_ID_SWAPS_2", swapsDifference);
                controller.Call("incrementAchievement", "ACHIEVEMENT_ID_SWAPS_3", swapsDifference);
                playerModel.SwapsAchievementUnlocked = playerModel.SwapsAchievement;
            }

            // Thresholds run in ascending order and each one that is met overwrites the ref field,
            // so a relax score of 6,000,000 leaves RelaxAchievementUnlocked at 5,000,000. The
            // field is not read here, so achievements already met are requested again on every
            // run.
            UnlockScoreAchievement(playerModel, "ACHIEVEMENT_ID_RELAX_1", GameType.Lazy, 1000000, ref playerModel.RelaxAchievementUnlocked);
            UnlockScoreAchievement(playerModel, "ACHIEVEMENT_ID_RELAX_2", GameType.Lazy, 5000000, ref playerModel.RelaxAchievementUnlocked);
            UnlockScoreAchievement(playerModel, "ACHIEVEMENT_ID_RELAX_3", GameType.Lazy, 50000000, ref playerModel.RelaxAchievementUnlocked);
            UnlockScoreAchievement(playerModel, "ACHIEVEMENT_ID_BLITZ_1", GameType.Blitz, 500000, ref playerModel.BlitzAchievementUnlocked);
            UnlockScoreAchievement(playerModel, "ACHIEVEMENT_ID_BLITZ_2", GameType.Blitz, 1000000, ref playerModel.BlitzAchievementUnlocked);

            // With ClassicLevelMax 15 and ClassicLevelUnlocked 9, only the level-10 achievement is
            // unlocked and the copy becomes 15.
            if (playerModel.ClassicLevelMax != playerModel.ClassicLevelUnlocked)
            {
                if (playerModel.ClassicLevelMax >= 10)
                {
                    controller.Call("unlockAchievement", "ACHIEVEMENT_ID_CLASSIC_1");
                }
                if (playerModel.ClassicLevelMax >= 20)
                {
                    controller.Call("unlockAchievement", "ACHIEVEMENT_ID_CLASSIC_2");
                }

                playerModel.ClassicLevelUnlocked = playerModel.ClassicLevelMax;
            }

            UnlockRateAchievement(playerModel);
            UnlockBlastedGems(playerModel);

            UpdateLeaderboards(playerModel);

            SerializationHelper.SaveGame();
        }

        /// <summary>
        /// Submits only the first row of each mode's score list; a row with game version code 1
        /// goes to the separate V1 board, except for Timed, which has one board.
        /// </summary>
        public void UpdateLeaderboards(PlayerModel playerModel)
        {
            if (null == playerModel.Scores || !isConnected) return;

            foreach (KeyValuePair<GameType,ScoreData> keyValuePair in playerModel.Scores)
            {
                if (null == keyValuePair.Value.Rows || keyValuePair.Value.Rows.Count <= 0) continue;
                ScoreRow scoreRow = keyValuePair.Value.Rows[0];
                bool version0 = (scoreRow.GameVersionCode == 1);
                switch (keyValuePair.Key)
                {
                    case GameType.Blitz:
                        controller.Call("saveScore", version0 ? "LEADERBOARD_ID_BLITZ_V1" : "LEADERBOARD_ID_BLITZ", scoreRow.Score);
                        break;
                    case GameType.Lazy:
                        controller.Call("saveScore", version0 ? "LEADERBOARD_ID_RELAX_V1" : "LEADERBOARD_ID_RELAX", scoreRow.Score);
                        break;
                    case GameType.Classic:
                        controller.Call("saveScore", version0 ? "LEADERBOARD_ID_CLASSIC_V1" : "LEADERBOARD_ID_CLASSIC", scoreRow.Score);
                        break;
                    case GameType.Endless:
                        controller.Call("saveScore", version0 ? "LEADERBOARD_ID_FREESTYLE_V1" : "LEADERBOARD_ID_FREESTYLE", scoreRow.Score);
                        break;
                    case GameType.Timed:
                        controller.Call("saveScore", "LEADERBOARD_ID_LIGHTNING", scoreRow.Score);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlocks achievementId when the first score row for gameType is at least score, then
        /// writes score into the caller's field; a missing mode or null or empty rows end the call
        /// with no unlock.
        /// </summary>
        public void UnlockScoreAchievement(PlayerModel playerModel, string achievementId, GameType gameType, int score, ref int unlockSerialization)
        {
            if (!isConnected || null == playerModel.Scores) return;

            ScoreData scoreData;

            if (!playerModel.Scores.TryGetValue(gameType, out scoreData) || null == scoreData
                || null == scoreData.Rows || scoreData.Rows.Count <= 0 || scoreData.Rows[0].Score < score) return;

            controller.Call("unlockAchievement", achievementId);

            unlockSerialization = score;
        }

        public void UnlockRateAchievement(PlayerModel playerModel)
        {
            // VoteAchievement records that the unlock was sent, so the rate achievement is
            // requested once per saved model.
            if (!isConnected || !playerModel.HasVoted || playerModel.VoteAchievement) return;

            controller.Call("unlockAchievement", "ACHIEVEMENT_ID_RATE");
            playerModel.VoteAchievement = true;
        }

        /// <summary>
        /// Returns true only when it sent the unlock. Below 54 gems the copy is not updated, so
        /// later calls still reach the threshold test.
        /// </summary>
        public bool UnlockBlastedGems(PlayerModel playerModel)
        {
            if (!isConnected || playerModel.MaxBlastedGems == playerModel.MaxBlastedGemsUnlocked)
            {
                return false;
            }

            if (playerModel.MaxBlastedGems >= 54)
            {
                controller.Call("unlockAchievement", "ACHIEVEMENT_ID_BLASTED_GEMS");
                playerModel.MaxBlastedGemsUnlocked = playerModel.MaxBlastedGems;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The achievements and leaderboards buttons follow the requested visibility only while
        /// connected, and the hint label is hidden in every case.
        /// </summary>
        private void SetVisibility(bool visible)
        {
            isButtonVisible = visible;
            NGUITools.SetActive(ButtonLoginGoogle, visible);
            NGUITools.SetActive(ButtonAchievementsGoogle, visible && isConnected);
            NGUITools.SetActive(ButtonLeaderboardsGoogle, visible && isConnected);
            NGUITools.SetActive(LabelHintGoogle, false);
        }
    }
}

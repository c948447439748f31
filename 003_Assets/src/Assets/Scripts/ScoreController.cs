/*
 * Keeps the in-game HUD in step with the current player's model. Reset must be called first to
 * supply the PlayerModel and game type. It zeroes the cached values, fills the score, mode and
 * level labels, and shows the timer and progress widgets only for timed or level-based games
 * before calling ResetTime. FixedUpdate then polls PlayerModel.Current each physics step and
 * rewrites a label or bar only when its cached value differs. UpdateScoreToLevel moves the level
 * bar's range, and UpdateGameOver sets the reason text.
 */
using System;
using UnityEngine;
using GameModel;

namespace Assets.Scripts
{
    public class ScoreController : MonoBehaviour
    {
        /// <summary>
        /// Full widths of the level and time bars; progressMin is the smallest width a sliced bar
        /// is drawn at, and below it the bar switches to a filled sprite.
        /// </summary>
        const float levelWidth = 493;
        const float timeWidth = 493;
        const float progressMin = 42;

        public UILabel LabelScore;
        public UILabel LabelMode;
        public UILabel LabelLevel;

        [HideInInspector]
        public PlayerModel PlayerModel;
        [HideInInspector]
        public GameType GameType;

        long currentScore;
        [HideInInspector]
        public double ScoreToLevelBase;
        [HideInInspector]
        public long ScoreToLevel;
        int currentLevel;

        public UILabel LabelScoreGameOver;
        public UILabel LabelLevelGameOver;
        public UILabel LabelReason;

        public UILabel TimeLabel;
        public UILabel TimeToLoseLabel;
        public UILabel TimeMiddleLabel;
        public UISprite TimeProgressSprite;
        public UISprite LevelProgressSprite;
        public GameObject ProgressBarRoot;

        [HideInInspector]
        public float TimeToLose;
        int currentTimeSeconds;
        int timeToLoseSeconds;
        bool isTimedGame;

        bool isLevelBasedGame;

        void FixedUpdate()
        {
            // Nothing to show until Reset has set a model that has a current player.
            if (PlayerModel == null || PlayerModel.Current == null)
            {
                return;
            }

            if (currentScore != PlayerModel.Current.Score)
            {
                currentScore = PlayerModel.Current.Score;
                
                // Up to nine digits are grouped in threes, e.g. 1234567 becomes "1 234 567" once
                // the leading blanks are trimmed; larger scores are printed ungrouped.
                if (currentScore <= 999999999)
                    LabelScore.text = "SCORE:\n"+string.Format("{0:### ### ###}", currentScore).Trim();
                else
                    LabelScore.text = string.Format("SCORE:\n{0}", currentScore);
                
                if (isLevelBasedGame)
                    UpdateLevelProgressSprite();
            }
            
            if (currentLevel != PlayerModel.Current.Level)
            {
                currentLevel = PlayerModel.Current.Level;
                LabelLevel.text = GetLevel(GameType, PlayerModel);
            }

            // Time is compared in whole seconds, so the bar and labels are rebuilt at most once
            // per second.
            if (currentTimeSeconds != (int)PlayerModel.Current.PlayTime && isTimedGame)
            {
                currentTimeSeconds = (int)PlayerModel.Current.PlayTime;

                // Width follows PlayTime / TimeToLose: with TimeToLose 60 and PlayTime 30 it is
                // 246.5, drawn 247 wide and sliced; at PlayTime 3 it is 24.65, so the sprite stays
                // 42 wide and filled to about 59%.
                var width = Mathf.Clamp01(PlayerModel.Current.PlayTime / TimeToLose) * timeWidth;
                TimeProgressSprite.width = (int)Math.Round(Math.Max(width, progressMin), MidpointRounding.AwayFromZero);
                TimeProgressSprite.type = width <= progressMin ? UIBasicSprite.Type.Filled : UIBasicSprite.Type.Sliced;

                if (width <= progressMin)
                    TimeProgressSprite.fillAmount = width / progressMin;

                TimeLabel.text = StringPool.GetTimeNumber(currentTimeSeconds);
                // Turns red once fewer than 10 seconds remain.
                TimeLabel.color = TimeToLose - PlayerModel.Current.PlayTime < 10 ? Color.red : Color.white;
            }

            // TimeToLose is public and can change after ResetTime, so its label is refreshed
            // whenever its whole-second value changes.
            if (timeToLoseSeconds != (int)TimeToLose && isTimedGame)
            {
                timeToLoseSeconds = (int)TimeToLose;
                TimeToLoseLabel.text = StringPool.GetTimeNumber(timeToLoseSeconds);
            }
        }

        public void Reset(GameType gameType, PlayerModel playerModel, float timeToLose, long scoreToLevel)
        {
            GameType = gameType;
            PlayerModel = playerModel;

            currentScore = 0;
            ScoreToLevel = scoreToLevel;
            ScoreToLevelBase = 0;

            // Cached from the model so FixedUpdate doesn't rebuild the level label on its first
            // step.
            currentLevel = PlayerModel.Current.Level;

            LabelScore.text = string.Format("SCORE:\n{0}", 0);
            LabelMode.text = GetMode(gameType);
            LabelLevel.text = GetLevel(gameType, PlayerModel);

            LevelProgressSprite.width = Mathf.RoundToInt(progressMin);
            LevelProgressSprite.type = UIBasicSprite.Type.Filled;
            LevelProgressSprite.fillAmount = 0;

            isTimedGame = GameTypeTools.IsTimed(gameType);
            NGUITools.SetActive(TimeToLoseLabel.gameObject, isTimedGame);
            NGUITools.SetActive(TimeMiddleLabel.gameObject, isTimedGame);
            NGUITools.SetActive(TimeLabel.gameObject, isTimedGame);
            NGUITools.SetActive(TimeProgressSprite.gameObject, isTimedGame);

            isLevelBasedGame = GameTypeTools.IsLevelBased(gameType);
            NGUITools.SetActive(ProgressBarRoot, isTimedGame || isLevelBasedGame);
            NGUITools.SetActive(LevelProgressSprite.gameObject, isLevelBasedGame);

            ResetTime(gameType, timeToLose);
        }

        /// <summary>
        /// Also callable alone to restart the countdown with a new limit; it empties the bar and
        /// sets the labels to zero elapsed and the new limit.
        /// </summary>
        public void ResetTime(GameType gameType, float timeToLose)
        {
            isTimedGame = GameTypeTools.IsTimed(gameType);

            currentTimeSeconds = 0;
            timeToLoseSeconds = 0;

            TimeToLose = timeToLose;

            TimeProgressSprite.width = Mathf.RoundToInt(progressMin);
            TimeProgressSprite.type = UIBasicSprite.Type.Filled;
            TimeProgressSprite.fillAmount = 0;

            currentTimeSeconds = 0;
            TimeLabel.text = StringPool.GetTimeNumber(currentTimeSeconds);
            TimeLabel.color = Color.white;

            timeToLoseSeconds = (int)TimeToLose;
            TimeToLoseLabel.text = StringPool.GetTimeNumber(timeToLoseSeconds);
        }

        public void UpdateGameOver(string reason)
        {
            if (LabelReason)
                LabelReason.text = reason;
        }

        public void UpdateScoreToLevel(long scoreToLevel, long scoreToLevelBase)
        {
            ScoreToLevel = scoreToLevel;
            ScoreToLevelBase = scoreToLevelBase;
            UpdateLevelProgressSprite();
        }

        void UpdateLevelProgressSprite()
        {
            // Progress inside the current level: with ScoreToLevelBase 1000, ScoreToLevel 3000 and
            // score 2000 the ratio is 0.5, giving 246.5 and a 247-wide sliced bar; a score below
            // the base clamps to 0.
            var width = Mathf.Clamp01((float)((currentScore - ScoreToLevelBase) / (ScoreToLevel - ScoreToLevelBase))) * levelWidth;
            LevelProgressSprite.width = (int)Math.Round(Math.Max(width, progressMin), MidpointRounding.AwayFromZero);
            LevelProgressSprite.type = width <= progressMin ? UIBasicSprite.Type.Filled : UIBasicSprite.Type.Sliced;

            if (width <= progressMin)
                LevelProgressSprite.fillAmount = width / progressMin;
        }

        /// <summary>
        /// Level-based modes show the player's level number; other modes show PUZZLE for the puzzle
        /// type and ENDLESS otherwise.
        /// </summary>
        public static string GetLevel(GameType gameType, PlayerModel playerModel)
        {
            if (GameTypeTools.IsLevelBased(gameType))
                return string.Format("LEVEL:\n{0}", playerModel.Current.Level);
            return gameType == GameType.Puzzle ? "LEVEL:\nPUZZLE" : "LEVEL:\nENDLESS";
        }

        public static string GetMode(GameType gameType)
        {
            // Game types without their own case fall through the default to the classic label.
            switch(gameType)
            {
                default:
                case GameType.Classic:
                    return "MODE:\nCLASSIC";

                case GameType.Endless:
                    return "MODE:\nENDLESS";

                case GameType.Lazy:
                    return "MODE:\nRELAXING";

                case GameType.AgainstPhone:
                    return "MODE:\nVS PHONE";

                case GameType.Blitz:
                    return "MODE:\nBLITZ";

                case GameType.Puzzle:
                    return "MODE:\nPUZZLE";

                case GameType.Timed:
                    return "MODE:\nTIMED";
            }
        }
    }
}

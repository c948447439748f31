using System.Collections;
using System.Globalization;
using System.Text;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The scores screen: the ten best games of a mode and the treasury of found gems. Also the names and sprites of
    /// the treasury gems (trophies).
    /// </summary>
    public class ScoresController : MonoBehaviour
    {
        #region Constants and Fields

        /// <summary>
        /// Number of trophy levels (0 the rarest) and of trophy colours.
        /// </summary>
        private const int TrophyCount = 7;

        private const float SlideDuration = 0.5f;

        private static readonly Vector3 hiddenPosition = new Vector3(1000, 0, 0);

        /// <summary>
        /// Gem name of each trophy level, the rarest first.
        /// </summary>
        private static readonly string[] trophyNames = new[] { "DIAMOND", "RUBY", "EMERALD", "SAPPHIRE", "AMETHYST", "TOPAZ", "QUARTZ" };

        /// <summary>
        /// Number of effects that an epic gem of each level fires (GemMatchingController keeps places for three extra).
        /// </summary>
        private static readonly int[] trophyEffects = new[] { 4, 3, 3, 2, 2, 2, 2 };

        /// <summary>
        /// Short names of the trophy colours, in TrophyIndex order.
        /// </summary>
        private static readonly string[] colorNames = new[] { "YEL", "RED", "BLU", "PUR", "GRY", "GRN", "ORA" };

        /// <summary>
        /// Panel of the screen, hidden while the screen is off.
        /// </summary>
        public GameObject MenuPanel;

        /// <summary>
        /// Container that slides in and out.
        /// </summary>
        public GameObject MenuContainer;

        /// <summary>
        /// Name of the shown mode.
        /// </summary>
        public UILabel LabelMode;

        /// <summary>
        /// One label per row of the top ten.
        /// </summary>
        public UILabel[] Rows;

        /// <summary>
        /// One button per mode that has scores (GameTypeTools.Implemented).
        /// </summary>
        public GameTypeButtonBinding[] GameTypeButtons;

        /// <summary>
        /// One label per trophy level (DIAMOND first): the number of found gems of each colour.
        /// </summary>
        public UILabel[] TreasuryRows;

        private bool isEnabled;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gem name of a trophy level.
        /// </summary>
        /// <param name="level">Level, 0 (the rarest) to 6.</param>
        public static string TrophyName(int level)
        {
            return trophyNames[level];
        }

        /// <summary>
        /// Article that goes with the gem name of a trophy level: "A" or "AN".
        /// </summary>
        /// <param name="level">Level, 0 (the rarest) to 6.</param>
        public static string TrophyArticle(int level)
        {
            return "AEIOU".IndexOf(TrophyName(level)[0]) >= 0 ? "AN" : "A";
        }

        /// <summary>
        /// 2D Toolkit sprite of a trophy gem.
        /// </summary>
        /// <param name="gemIndex">Colour index (TrophyIndex), 0 to 6.</param>
        /// <param name="level">Level, 0 (the rarest) to 6.</param>
        /// <returns>The sprite name, e.g. "epic_3_0".</returns>
        public static string GetSpriteName(int gemIndex, int level)
        {
            return "epic_" + gemIndex.ToString(CultureInfo.InvariantCulture) + "_" + level.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Colour index of a gem type in the treasury (its column in TreasuryMatrix).
        /// </summary>
        /// <param name="cellType">Gem type.</param>
        /// <returns>0 to 6, or -1 for a cell that is no gem.</returns>
        public static int TrophyIndex(CellType cellType)
        {
            switch (cellType)
            {
                case CellType.Yellow:
                    return 0;
                case CellType.Red:
                    return 1;
                case CellType.Blue:
                    return 2;
                case CellType.Purple:
                    return 3;
                case CellType.Gray:
                    return 4;
                case CellType.Green:
                    return 5;
                case CellType.Orange:
                    return 6;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Number of effects that an effect gem fires: 1 for a normal gem, more for an epic gem, the more the rarer.
        /// </summary>
        /// <param name="epicLevel">-1 for a normal gem, else the trophy level, 0 (the rarest) to 6.</param>
        /// <returns>1 to 4.</returns>
        public static int TrophyEffects(int epicLevel)
        {
            return epicLevel == -1 ? 1 : trophyEffects[epicLevel];
        }

        /// <summary>
        /// Slides the screen in and shows the scores of the last chosen mode and the treasury.
        /// </summary>
        public void Enable()
        {
            this.isEnabled = true;

            this.MenuContainer.transform.localPosition = hiddenPosition;
            NGUITools.SetActive(this.MenuPanel, true);
            TweenPosition.Begin(this.MenuContainer, SlideDuration, new Vector3());

            var playerModel = SerializationHelper.PlayerModel;
            this.ShowScores(playerModel, GetScoresGameType(playerModel));
            this.ShowTreasury(playerModel);
            playerModel.TreasuryInspected = true;
        }

        /// <summary>
        /// Slides the screen out and hides it.
        /// </summary>
        public void Disable()
        {
            this.isEnabled = false;
            TweenPosition.Begin(this.MenuContainer, SlideDuration, hiddenPosition);
            this.StartCoroutine(this.HidePanel(SlideDuration));
        }

        #endregion

        #region Methods

        private void Start()
        {
            NGUITools.SetActive(this.MenuPanel, false);
            foreach (var gameTypeButton in this.GameTypeButtons)
            {
                var type = gameTypeButton.GameType;
                UIEventListener.Get(gameTypeButton.Button).onClick = go => this.OnGameTypeClick(type);
            }
        }

        private IEnumerator HidePanel(float slideDuration)
        {
            yield return new WaitForSeconds(slideDuration);
            if (!this.isEnabled)
            {
                NGUITools.SetActive(this.MenuPanel, false);
            }
        }

        private void OnGameTypeClick(GameType gameType)
        {
            if (!this.isEnabled)
            {
                return;
            }

            var playerModel = SerializationHelper.PlayerModel;
            playerModel.ScoresGameType = (int)gameType;
            this.ShowScores(playerModel, gameType);
        }

        /// <summary>
        /// The mode whose scores are shown: the stored one, or the first mode when none is stored.
        /// </summary>
        private static GameType GetScoresGameType(PlayerModel playerModel)
        {
            var gameType = (GameType)playerModel.ScoresGameType;
            return gameType == GameType.None ? GameTypeTools.Implemented[0] : gameType;
        }

        private void ShowScores(PlayerModel playerModel, GameType gameType)
        {
            this.LabelMode.text = ScoreController.GetMode(gameType);

            ScoreData scoreData;
            var rows = playerModel.Scores.TryGetValue(gameType, out scoreData) ? scoreData.Rows : null;
            var levelBased = GameTypeTools.IsLevelBased(gameType);

            for (var i = 0; i < this.Rows.Length; i++)
            {
                if (rows == null || i >= rows.Count)
                {
                    this.Rows[i].text = string.Empty;
                    continue;
                }

                var row = rows[i];
                this.Rows[i].text = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}. {1}  {2}",
                    i + 1,
                    FormatScore(row.Score),
                    levelBased ? "LEVEL " + row.Level.ToString(CultureInfo.InvariantCulture) : row.Swaps.ToString(CultureInfo.InvariantCulture) + " SWAPS");
            }
        }

        /// <summary>
        /// One line per level: the gem name and, per colour, the number of found gems ("*" marks a bought gem),
        /// e.g. "DIAMOND   YEL 0  RED 2  BLU 0*  ...".
        /// </summary>
        private void ShowTreasury(PlayerModel playerModel)
        {
            var line = new StringBuilder();
            for (var level = 0; level < TrophyCount; level++)
            {
                line.Length = 0;
                line.Append(TrophyName(level).PadRight(8));
                for (var color = 0; color < TrophyCount; color++)
                {
                    var index = level * TrophyCount + color;
                    var count = playerModel.TreasuryMatrix[index];
                    line.Append("  ").Append(colorNames[color]).Append(' ').Append(count.ToString(CultureInfo.InvariantCulture));
                    if (playerModel.PaidTreasuryMatrix[index])
                    {
                        line.Append('*');
                    }
                }

                this.TreasuryRows[level].text = line.ToString();
            }
        }

        private static string FormatScore(long score)
        {
            if (score <= 0 || score > 999999999)
            {
                return score.ToString(CultureInfo.InvariantCulture);
            }

            return score.ToString("### ### ###", CultureInfo.InvariantCulture).Trim();
        }

        #endregion
    }
}

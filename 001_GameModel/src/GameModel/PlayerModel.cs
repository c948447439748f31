/*
 * Stores the player's whole profile as a protobuf contract: settings, achievement counters, the
 * current game, saved games, high-score tables per mode and two 7×7 treasury arrays. A new profile
 * comes from the constructor called with true. A loaded one is normalized by FixVersion. NewGame
 * issues games with increasing ids, and Update records the current game's score and board.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public class PlayerModel
    {
        /// <summary>
        /// GameVersionCode is stamped on every new GameData and so on its ScoreRow, where it ranks
        /// first in sorting. VersionCode is the model version written by FixVersion.
        /// </summary>
        public const int GameVersionCode = 1;
        public const int VersionCode = 1;

        [ProtoMember(1)]
        public int ModelVersionCode;

        /// <summary>
        /// Pre-incremented before each use, so the first id is 1. ScoreData matches rows by GameId,
        /// so ids must not repeat.
        /// </summary>
        [ProtoMember(50)]
        public int GameIdCycle;
        [ProtoMember(100)]
        public GameData Current;
        [ProtoMember(150)]
        public Dictionary<GameType, GameData> SavedGames;

        [ProtoMember(201)]
        public Dictionary<GameType, ScoreData> Scores;
        [ProtoMember(210)]
        public bool TreasuryInspected;
        [ProtoMember(220)]
        public int[] TreasuryMatrix;
        [ProtoMember(230)]
        public bool[] PaidTreasuryMatrix;
        [ProtoMember(400)]
        public bool HintsOn;
        [ProtoMember(500)]
        public bool MusicOn;

        [ProtoMember(505)] 
        public bool SoundOn;
        [ProtoMember(550)]
        public bool VoteComplete;
        [ProtoMember(551)]
        public bool HasVoted;
        [ProtoMember(552)]
        public bool VoteAchievement;
        [ProtoMember(600)]
        public bool AutoLoginGooglePlus;
        [ProtoMember(610)]
        public bool AutoLoginFacebook;
        [ProtoMember(700)]
        public int ScoresGameType;

        [ProtoMember(800)]
        public int SwapsAchievement;
        [ProtoMember(810)]
        public int SwapsAchievementUnlocked;
        [ProtoMember(900)]
        public int RelaxAchievementUnlocked;
        [ProtoMember(910)]
        public int BlitzAchievementUnlocked;

        [ProtoMember(920)]
        public int ClassicLevelMax;
        [ProtoMember(930)]
        public int ClassicLevelUnlocked;

        [ProtoMember(940)]
        public int MaxBlastedGems;
        [ProtoMember(950)]
        public int MaxBlastedGemsUnlocked;

        [ProtoMember(1000)]
        public double PlayTimeSeconds;
        
        [ProtoMember(2000)]
        public int Code1;
        [ProtoMember(2001)]
        public int Code2;
        [ProtoMember(2002)]
        public int Code3;

        /// <summary>
        /// Only the two dictionaries are created here; Current and the treasury arrays stay null
        /// until FixVersion or other code sets them.
        /// </summary>
        public PlayerModel()
        {

            this.Scores = new Dictionary<GameType, ScoreData>();
            this.SavedGames = new Dictionary<GameType, GameData>();
        }

        public PlayerModel(bool initializeNew)
        {
            // When called with false, every field keeps its default, including null Scores and
            // SavedGames.
            if (!initializeNew) { return; }

            this.ModelVersionCode = VersionCode;

            this.HintsOn = true;
            this.MusicOn = true;
            this.SoundOn = true;
            this.AutoLoginGooglePlus = false;
            this.AutoLoginFacebook = false;
            this.ScoresGameType = (int)GameType.None;

            // A placeholder of type None consumes id 1; Update ignores it until a real game
            // replaces it.
            this.Current = new GameData(++this.GameIdCycle, GameType.None, GameVersionCode);
            this.Scores = new Dictionary<GameType, ScoreData>();
            this.SavedGames = new Dictionary<GameType, GameData>();
            this.TreasuryInspected = false;
            this.TreasuryMatrix = new int[7 * 7];
            this.PaidTreasuryMatrix = new bool[7 * 7];
            

            // One empty table per mode in All, so None gets none.
            foreach (var gameType in GameTypeTools.All)
            {
                this.Scores.Add(gameType, new ScoreData());
            }
        }

        /// <summary>
        /// A model whose ModelVersionCode is 0 gets SoundOn set. Setting the version afterwards
        /// makes that step run only once.
        /// </summary>
        public void FixVersion()
        {
            if (this.ModelVersionCode == 0)
            {
                this.SoundOn = true;
            }
            this.ModelVersionCode = VersionCode;

            // A null array or one whose length is not 49 is replaced with an empty one, and its
            // old contents are lost.
            if (TreasuryMatrix == null || TreasuryMatrix.Length != 7 * 7)
            {
                TreasuryMatrix = new int[7 * 7];
            }
            if (PaidTreasuryMatrix == null || PaidTreasuryMatrix.Length != 7 * 7)
            {
                PaidTreasuryMatrix = new bool[7 * 7];
            }
        }

        /// <summary>
        /// The new game is not assigned to Current; the caller does that.
        /// </summary>
        public GameData NewGame(GameType gameType)
        {
            return new GameData(++this.GameIdCycle, gameType, GameVersionCode);
        }

        /// <summary>
        /// Scores must be non-null. A mode missing from Scores gets a table first, then the score
        /// is recorded before the board snapshot is taken.
        /// </summary>
        public void Update(IGridModel gridModel)
        {
            if (this.Current == null) return;
            if (this.Current.GameType == GameType.None) return;
            if (!this.Scores.ContainsKey(this.Current.GameType))
            {
                this.Scores.Add(this.Current.GameType, new ScoreData());
            }
            this.Scores[this.Current.GameType].SetupMax(this.Current);
            this.Current.SetupCells(gridModel);
        }
    }
}

/*
 * Runs one game session on the board. Start builds a cumulative trophy table and pools 64 inactive
 * instances of each gem prefab, keyed by CellType. StartGame sets time limits and score
 * thresholds, builds the GridModel, shares its cell descriptors with GemMatchingController and
 * GemMovementDetector, then generates or restores gems. Each frame Update advances clocks and both
 * controllers. Once the grid is ready it checks, in order, level-up, no moves, time-out and the
 * periodic save; isLevelUpProgress pauses all of this while new gems are awaited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    public class LevelModel : MonoBehaviour
    {
        public GameObject[] Gems;
        public GameObject Middle;
        public GameObject GemRoot;
        public GameObject SelectedIndicator;
        public ParticleSystem SelectedEffect;
        public tk2dSprite SelectionCircle;
        public BackgroundManager BackgroundManager;
        public SoundSetup Sounds;
        public AnimatedSpritePool DestroyGemEffectPool;
        public ScoreLabelPool ScoreLabelPool;
        public ScoreController ScoreController;
        public EffectsModel EffectsModel;
        public TimeLabelPool TimeLabelPool;
        public AndroidGameServices GameServices;
        [HideInInspector] public PlayerModel PlayerModel;
        /// <summary>
        /// selectedX and selectedY mirror the grid's last seen selection, with -1 meaning none. The
        /// indicators are recoloured only when it changes.
        /// </summary>
        private int selectedX;
        private int selectedY;
        private GridModel gridModel;
        private GemMatchingController matchingController;
        private GemMovementDetector movementDetector;
        private bool isPlaying;
        /// <summary>
        /// The total score needed for the next level, from CalculateScoreToLevel.
        /// </summary>
        private long scoreToLevel;
        private IMainModel mainModel;
        /// <summary>
        /// Seconds of PlayTime allowed: 60 for Blitz, 300 for Timed, otherwise 0.
        /// </summary>
        private float timeToLose;
        private bool isLevelUpProgress;
        /// <summary>
        /// Counts down to the next autosave; scoresReportTime counts down to the next score report.
        /// </summary>
        private float serializationTime;
        private float scoresReportTime;
        /// <summary>
        /// Weights per trophy level; relativeTrophyProbability holds their running sums scaled to
        /// 0..1.
        /// </summary>
        private float[] trophyProbability;
        private float[] relativeTrophyProbability;
        private Transform selectedIndicatorTransform;
        private Transform selectionCircleTransform;
        /// <summary>
        /// Chooses Tick or Tack for the next sound. It starts false, so Tack plays first.
        /// </summary>
        private bool tickTackSelector;
        private float tickTackPause;

        public GameType GameType { get; private set; }

        public CellType[] GemTypes { get; private set; }

        public Dictionary<CellType, ArrayStack<GemPair>> GemPools { get; private set; }

        public bool IsSkillzGame { get; private set; }

        private void Start()
        {
            selectedIndicatorTransform = SelectedIndicator.transform;
            selectionCircleTransform = SelectionCircle.transform;
            // The weights total 100, giving cumulative values 0.01, 0.03, 0.06, 0.11, 0.21, 0.51
            // and 1.0.
            trophyProbability = new float[7] { 1f, 2f, 3f, 5f, 10f, 30f, 49f };
            relativeTrophyProbability = new float[trophyProbability.Length];
            float totalProbability = 0.0f;
            for (int index = 0; index < trophyProbability.Length; ++index)
                totalProbability += trophyProbability[index];
            float cumulativeProbability = 0.0f;
            for (int index = 0; index < trophyProbability.Length; ++index)
            {
                cumulativeProbability += trophyProbability[index];
                relativeTrophyProbability[index] = cumulativeProbability / totalProbability;
            }
            GemPools = new Dictionary<CellType, ArrayStack<GemPair>>();
            InitGemPools();
        }

        private void InitGemPools()
        {
            // GemTypes[i] matches Gems[i]. Dictionary.Add throws if two prefabs share a CellType.
            GemTypes = new CellType[Gems.Length];
            for (int index = 0; index < Gems.Length; ++index)
            {
                ArrayStack<GemPair> arrayStack = new ArrayStack<GemPair>();
                GemPools.Add(GemTypes[index] = Gems[index].GetComponent<GemController>().CellType, arrayStack);
                // Each type gets 64 hidden, inactive instances. CheckPools expects the count to be
                // back at 64 when a game starts.
                for (int instance = 0; instance < 64; ++instance)
                {
                    GameObject go = NGUITools.AddChild(this.GemRoot, this.Gems[index]);
                    go.hideFlags = HideFlags.HideInHierarchy;
                    GemController gemController = go.GetComponent<GemController>();
                    gemController.Pool = arrayStack;
                    go.transform.localScale = GemController.DefaultScale;
                    NGUITools.SetActive(go, false);
                    arrayStack.Push(new GemPair(go, gemController));
                }
            }
        }

        private void Update()
        {
            // Nothing advances, play time included, before StartGame, after a loss, or during a
            // level-up.
            if (!this.isPlaying || this.isLevelUpProgress)
                return;
            float deltaTime = Time.deltaTime;
            this.PlayerModel.PlayTimeSeconds += deltaTime;
            this.UpdateSelectionIndicators();
            this.matchingController.Update(deltaTime);
            this.movementDetector.Update(deltaTime);
            this.PlayerModel.Current.PlayTime += deltaTime;
            this.serializationTime -= deltaTime;
            this.CheckScoresReport(deltaTime);
            this.UpdateTickTack(deltaTime);
            // Clocks and controllers run every frame, but the game-state checks wait for a ready
            // grid. A level-up found here ends that frame's checks.
            if (!this.gridModel.IsReady || this.CheckLevelUp())
                return;
            if (!this.movementDetector.HasMoves)
                this.HandleNoMoves();
            else if (this.PlayerModel.Current.PlayTime >= this.timeToLose && GameTypeTools.IsTimed(this.GameType))
            {
                this.ScoreLabelPool.ShowMessage("TIME HAS RUN OUT", 65f, 1.5f);
                this.Lose("TIME HAS RUN OUT");
            }
            else
                this.CheckSerialization();
        }

        private void UpdateTickTack(float deltaTime)
        {
            // Active only in the last 10 seconds of a timed game. The sounds then alternate every
            // TickTackTime seconds.
            if (!GameTypeTools.IsTimed(this.GameType) || this.timeToLose - this.PlayerModel.Current.PlayTime > 10f)
                return;
            if (this.tickTackPause > 0f)
            {
                this.tickTackPause -= deltaTime;
            }
            else
            {
                this.tickTackPause = this.Sounds.TickTackTime;
                NGUITools.PlaySound(this.tickTackSelector ? this.Sounds.Tick : this.Sounds.Tack);
                this.tickTackSelector = !this.tickTackSelector;
            }
        }

        private void CheckSerialization()
        {
            if (this.serializationTime > 0f)
                return;
            // The autosave fires here only when no other game event happened this frame. SaveGame
            // also resets this countdown itself.
            this.serializationTime = 15f;
            this.SaveGame();
        }

        private void CheckScoresReport(float deltaTime)
        {
            this.scoresReportTime -= deltaTime;
            if (this.scoresReportTime > 0f)
                return;
            this.ReportScoreFromGame();
        }

        public void ReportScoreFromGame()
        {
            if (!this.IsSkillzGame)
                ScoresIntegrationHelper.ReportScoreFromGame(this.GameType, this.PlayerModel.Current.Score);
            // The timer is rearmed even when the report is skipped for an IsSkillzGame session.
            this.scoresReportTime = 60f;
        }

        private void UpdateSelectionIndicators()
        {
            // Visibility and colour change only when the selection changes; -1 on either axis
            // means no selection.
            if (this.gridModel.SelectedX != this.selectedX || this.gridModel.SelectedY != this.selectedY)
            {
                this.selectedX = this.gridModel.SelectedX;
                this.selectedY = this.gridModel.SelectedY;
                this.SelectedIndicator.SetActive(this.selectedX != -1 && this.selectedY != -1);
                NGUITools.SetActive(this.SelectionCircle.gameObject, this.selectedX != -1 && this.selectedY != -1);
                this.SelectionCircle.color = CellTypeTools.GetColor(this.gridModel.SelectedType());
                this.SelectedEffect.startColor = CellTypeTools.GetColor(this.gridModel.SelectedType());
            }
            if (this.selectedX == -1 || this.selectedY == -1)
                return;
            // The position is copied every frame, so the indicators follow a gem being dragged.
            Vector3 localPosition = this.gridModel.GetSelectedTransform(this.Middle).localPosition;
            this.selectionCircleTransform.localPosition = localPosition;
            this.selectedIndicatorTransform.localPosition = localPosition;
        }

        private void CheckPools()
        {
            foreach (KeyValuePair<CellType, ArrayStack<GemPair>> gemPool in this.GemPools)
            {
                // Every pooled gem should be back in its pool between games.
                if (gemPool.Value.Count != 64)
                    Debug.LogWarning("gemPool.Value.Count != 64");
            }
            this.ScoreLabelPool.CheckPoolSize();
            this.TimeLabelPool.CheckPoolSize();
        }

        private void GenerateGems()
        {
            // Re-prepares the cells until at least 9 moves exist. There is no cap on the number of
            // attempts.
            while (true)
            {
                this.gridModel.PrepareGemCells();
                if (this.movementDetector.CountMoves(false) >= 9)
                    break;
            }
            this.gridModel.GenerateGems(this.PlayerModel.Current.EffectCount, this.PlayerModel.Current.AdditionalTimeCount);
            // Clears the swap lock that Lose sets.
            this.gridModel.GemSwapLocked = false;
        }

        public void StartGame(GameType gameType, IMainModel mainModel, bool restore, bool isSkillzGame)
        {
            // IsSkillzGame sessions can't be restored and run only in Blitz or Classic.
            if (restore && isSkillzGame)
                throw new Exception("can't restore a skillz game");
            if (isSkillzGame && gameType != GameType.Blitz && gameType != GameType.Classic)
                throw new Exception("skillz game must be played in Blitz or Classic mode");
            this.mainModel = mainModel;
            this.IsSkillzGame = isSkillzGame;
            this.CheckPools();
            // GameType and PlayerModel must be set before ResetTimeVariables, which reads both.
            this.GameType = gameType;
            this.PlayerModel = SerializationHelper.PlayerModel;
            this.ResetTimeVariables(restore);
            if (!restore)
                this.PlayerModel.Current = PlayerModel.NewGame(gameType);
            this.scoreToLevel = this.CalculateScoreToLevel(this.PlayerModel.Current.Level);
            this.ScoreController.Reset(this.GameType, this.PlayerModel, this.timeToLose, this.scoreToLevel);
            if (restore)
                this.ScoreController.UpdateScoreToLevel(this.scoreToLevel, this.CalculateScoreToLevel(this.PlayerModel.Current.Level - 1));
            this.isPlaying = true;
            this.gridModel = new GridModel(this, isSkillzGame);
            // The same descriptor array goes to both the matching controller and the move
            // detector.
            CellDescriptor[][] gemDescriptors = this.gridModel.GenerateGrid();
            this.matchingController = new GemMatchingController(this, this.gridModel, gemDescriptors);
            this.movementDetector = new GemMovementDetector(this.gridModel, gemDescriptors, gameType, isSkillzGame);
            if (!restore)
            {
                this.GenerateGems();
                this.SaveGame();
            }
            else
                this.gridModel.RestoreGems(this.PlayerModel.Current);
            this.serializationTime = 15f;
            this.scoresReportTime = 60f;
            this.tickTackPause = this.Sounds.TickTackTime;
        }

        private void ResetTimeVariables(bool restore)
        {
            if (this.GameType == GameType.Blitz)
                this.timeToLose = 60f;
            else if (this.GameType == GameType.Timed)
                this.timeToLose = 300f;
            else
                this.timeToLose = 0.0f;
            // A restored timed game keeps its elapsed PlayTime. Every other case restarts the
            // clock.
            if (!restore || !GameTypeTools.IsTimed(this.GameType))
                this.PlayerModel.Current.PlayTime = 0f;
            this.ScoreController.ResetTime(this.GameType, this.timeToLose);
        }

        public GameType StopGame(bool deleteSaveGame)
        {
            this.StopAllCoroutines();
            this.isLevelUpProgress = false;
            // The type is kept before being reset to None. It is used to remove the saved game and
            // is also returned.
            GameType gameType = this.GameType;
            this.GameType = GameType.None;
            this.isPlaying = false;
            // The grid state is written into the player model before the grid is destroyed.
            if (!this.IsSkillzGame)
                this.PlayerModel.Update(this.gridModel);
            this.gridModel.Destroy();
            this.gridModel = null;
            this.matchingController = null;
            this.movementDetector = null;
            this.ScoreController.PlayerModel = null;
            this.ScoreController.GameType = GameType.None;
            this.PlayerModel.Current = PlayerModel.NewGame(GameType.None);
            if (deleteSaveGame && !this.IsSkillzGame)
                this.PlayerModel.SavedGames.Remove(gameType);
            if (!this.IsSkillzGame)
                SerializationHelper.SaveGame();
            this.PlayerModel = null;
            GC.Collect();
            NGUITools.SetActive(this.SelectionCircle.gameObject, false);
            return gameType;
        }

        private void HandleNoMoves()
        {
            // Puzzle, Lazy, Timed and Endless reshuffle the board. Classic and Blitz lose, and any
            // other type does nothing.
            switch (this.GameType)
            {
                case GameType.Puzzle:
                case GameType.Lazy:
                case GameType.Timed:
                case GameType.Endless:
                    this.Restart();
                    break;
                case GameType.Classic:
                case GameType.Blitz:
                    this.Lose("NO MORE MOVES");
                    break;
            }
        }

        private void Lose(string reason)
        {
            // Locking swaps makes any in-flight GemSwapState send its gems back. GenerateGems
            // clears the lock.
            this.gridModel.GemSwapLocked = true;
            if (!this.IsSkillzGame)
            {
                ScoresIntegrationHelper.ReportScoreFromGame(this.GameType, this.PlayerModel.Current.Score);
                // Only Blitz, Classic and Timed scores are shared.
                if (this.GameType == GameType.Blitz || this.GameType == GameType.Classic || this.GameType == GameType.Timed)
                    ScoresIntegrationHelper.ShareScore(this.GameType, this.PlayerModel.Current.Score);
            }
            this.ScoreController.UpdateGameOver(reason);
            this.SaveGame();
            this.isPlaying = false;
            // mainModel is told of the loss only after the game has been saved and stopped.
            this.mainModel.OnLose(this.IsSkillzGame);
        }

        private void Restart()
        {
            this.ScoreLabelPool.ShowMessage("NO MORE MOVES", 90f, 1.5f);
            this.gridModel.RestartAndCountEffects(true, this.PlayerModel.Current.EffectCount, this.PlayerModel.Current.AdditionalTimeCount);
            this.serializationTime = 15f;
            this.GenerateGems();
            this.SaveGame();
            this.UpdateSelectionIndicators();
        }

        private bool CheckLevelUp()
        {
            if (!GameTypeTools.IsLevelBased(this.GameType))
                return false;
            if (this.PlayerModel.Current.Score < this.scoreToLevel)
                return false;
            // The loop handles jumps over several levels. At level 1 (threshold 10000), a score of
            // 26000 passes 10000 and 25000 and stops at level 3, with threshold 45000.
            while (this.PlayerModel.Current.Score >= this.scoreToLevel)
                this.scoreToLevel = this.CalculateScoreToLevel(++this.PlayerModel.Current.Level);
            this.ScoreController.UpdateScoreToLevel(this.scoreToLevel, this.CalculateScoreToLevel(this.PlayerModel.Current.Level - 1));
            if (this.GameType == GameType.Classic)
                this.PlayerModel.ClassicLevelMax = Mathf.Max(this.PlayerModel.ClassicLevelMax, this.PlayerModel.Current.Level);
            this.BackgroundManager.ChangeBackground();
            // Timed games get a fresh clock at each level.
            if (GameTypeTools.IsTimed(this.GameType))
                this.ResetTimeVariables(false);
            NGUITools.PlaySound(this.Sounds.LevelUp);
            this.ScoreLabelPool.ShowMessage("*** LEVEL UP ***", 65f, 1.5f);
            this.gridModel.RestartAndCountEffects(true, this.PlayerModel.Current.EffectCount, this.PlayerModel.Current.AdditionalTimeCount);
            this.UpdateSelectionIndicators();
            // Update stays paused until the coroutine has generated the new gems.
            this.isLevelUpProgress = true;
            this.StartCoroutine(this.GenerateNewGems());
            return true;
        }

        private IEnumerator GenerateNewGems()
        {
            try
            {
                // Polls every 0.1 seconds until the grid is ready.
                while (!this.gridModel.IsReady)
                    yield return new WaitForSeconds(0.1f);
                this.serializationTime = 15f;
                this.GenerateGems();
                this.SaveGame();
            }
            finally
            {
                // The flag is cleared even if the body throws.
                this.isLevelUpProgress = false;
            }
        }

        public void SaveGame()
        {
            // The countdown is reset even for IsSkillzGame sessions, which are never written.
            this.serializationTime = 15f;
            if (this.IsSkillzGame)
                return;
            this.PlayerModel.Update(this.gridModel);
            // The current game becomes this type's saved game, replacing any earlier one.
            this.PlayerModel.SavedGames[this.GameType] = this.PlayerModel.Current;
            SerializationHelper.SaveGame();
        }

        private long CalculateScoreToLevel(int level)
        {
            long score = 0;
            for (int index = 0; index < level; ++index)
                score = score + 10000L + 5000L * index;
            return score * (this.IsSkillzGame ? 2 : 1);
        }

        public void GenerateTrophy()
        {
            if (this.IsSkillzGame)
                return;
            float random = UnityEngine.Random.value;
            int level = 6;
            // Picks the first level whose cumulative value reaches the random draw; for example,
            // 0.05 gives level 2 (0.06). Level 6 is the fallback if none matches.
            for (int index = 0; index < this.relativeTrophyProbability.Length; ++index)
            {
                if (random <= this.relativeTrophyProbability[index])
                {
                    level = index;
                    break;
                }
            }
            // With int arguments the upper bound is excluded, so gemIndex runs from 0 to 6.
            int gemIndex = UnityEngine.Random.Range(0, 7);
            // TreasuryMatrix is flattened with 7 gems per level.
            ++this.PlayerModel.TreasuryMatrix[level * 7 + gemIndex];
            // The message shows only on the first find of this trophy, and not if it is already in
            // PaidTreasuryMatrix.
            if (this.PlayerModel.TreasuryMatrix[level * 7 + gemIndex] != 1 || this.PlayerModel.PaidTreasuryMatrix[level * 7 + gemIndex])
                return;
            string message = string.Format("YOU HAVE FOUND\n{1} {0} GEM", ScoresController.TrophyName(level), ScoresController.TrophyArticle(level));
            this.ScoreLabelPool.ShowTrophy(message, 1.5f, ScoresController.GetSpriteName(gemIndex, level));
            // Brings the next autosave forward to at most 5 seconds away.
            if (this.serializationTime <= 5f)
                return;
            this.serializationTime = 5f;
        }

        public void HideEffects()
        {
            this.gridModel.HideEffects();
        }
    }
}

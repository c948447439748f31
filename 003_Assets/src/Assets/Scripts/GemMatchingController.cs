/*
 * Runs the board's match, destroy and refill cycle as a per-frame state machine. Update compares a
 * cached worldVersion with gridModel.WorldVersion to notice board changes. It then moves through
 * the MatchingPhase values: destroy flagged gems or find new lines, pause while effect chains
 * resolve, wait for falling gems, refill the empty tops of columns, and hold a combo pause before
 * releasing the grid with OnReady. Each destroy pass scores gems and may fire effects that flag
 * more gems as MarkedByEffect; those flags become Destroy flags that the next pass removes, so
 * chain reactions resolve one wave per pause. The cells array is shared with the grid model and
 * changed in place, and in timed games every three consecutive waves buy bonus time on a random
 * gem.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using GameModel;

namespace Assets.Scripts
{
    /// <summary>
    /// Kontroler odpowiedzialny za zaznaczanie, niszczenie i uzupełnienie pustych pól planszy
    /// </summary>
    public class GemMatchingController
    {
        /// <summary>
        /// Seconds a refilled board with no match is watched before the cascade ends; a settled
        /// board change during it re-runs the match checks but does not end the pause.
        /// </summary>
        private const float ComboPauseDuration = 1f;
        /// <summary>
        /// Seconds between an effect wave and the destruction of the gems it marked; gem falling
        /// stays locked for that time.
        /// </summary>
        private const float TriggerPauseDuration = 0.25f;

        private readonly SoundSetup sounds;
        private readonly AnimatedSpritePool destroyGemEffectPool;
        private readonly LevelModel levelModel;
        private readonly GridModel gridModel;
        private readonly GameData gameData;
        private readonly CellDescriptor[][] cells;
        private readonly EffectsModel effectsModel;
        private MatchingPhase phase;
        /// <summary>
        /// Last gridModel.WorldVersion this controller acted on, so a difference means the board
        /// changed since. Destroy passes here also bump gridModel.WorldVersion, and each phase
        /// hand-off re-syncs this copy.
        /// </summary>
        private long worldVersion;
        /// <summary>
        /// Waves of matches or effects in the current cascade; reset when Idle starts a cascade,
        /// raises the score multiplier and selects the wipe sound.
        /// </summary>
        private int continuosMatches = 0;
        /// <summary>
        /// Waves not yet turned into bonus time; GenerateTimeOnline spends them three at a time.
        /// </summary>
        private int continuosMatchesConsumed;
        /// <summary>
        /// Passed to ShowApplause; grows by one for each wave MarkAndDestroy finds within a
        /// cascade.
        /// </summary>
        private int applauseLevel;
        /// <summary>
        /// Latest CheckInternalHoles result; while true the controller waits for gems to fall
        /// before refilling.
        /// </summary>
        private bool internalHoles;
        private float comboPauseTime;
        private float effectSoundTime;
        /// <summary>
        /// Set by MarkGem when an effect flags another gem; cleared at the start of each destroy
        /// pass and decides whether the next phase is WaitTriggerPause.
        /// </summary>
        private bool triggeredEffect;
        private float triggerPauseTime;
        /// <summary>
        /// Delay after a destroy pass before falling and refilling are considered; each destroy
        /// path sets it to 0.4 s.
        /// </summary>
        private float waitAfterDestroyTime;
        /// <summary>
        /// Score when the cascade started; the gain since then is passed to ProcessContinuousScore
        /// when the cascade ends.
        /// </summary>
        private long scoreBeforeMatch;
        /// <summary>
        /// Positions already chosen for extra copies of an epic effect, checked by CheckXY, CheckX
        /// and CheckY; with three slots, at most three extra positions can be recorded per effect.
        /// </summary>
        private int[] usedX;
        private int[] usedY;

        /// <summary>
        /// Caches collaborators from the level model and has both effect pools check their size
        /// before first use; starts Idle with worldVersion 0, so the first Update runs a cascade
        /// check whenever the grid's version is non-zero.
        /// </summary>
        public GemMatchingController(LevelModel levelModel, GridModel gridModel, CellDescriptor[][] cells)
        {
            this.levelModel = levelModel;
            this.gridModel = gridModel;
            this.cells = cells;
            this.gameData = levelModel.ScoreController.PlayerModel.Current;
            this.sounds = levelModel.Sounds;
            destroyGemEffectPool = levelModel.DestroyGemEffectPool;
            destroyGemEffectPool.CheckPoolSize();

            effectsModel = levelModel.EffectsModel;
            effectsModel.CheckPoolSize();

            phase = MatchingPhase.Idle;

            usedX = new int[3];
            usedY = new int[3];
        }

        /// <summary>
        /// Advances the state machine by one frame, with deltaTime in the same seconds as the pause
        /// constants. Bonus time is granted first, so credits earned in the previous frame are
        /// spent before the phase logic runs.
        /// </summary>
        public void Update(float deltaTime)
        {
            GenerateTimeOnline();

            switch (phase)
            {
                case MatchingPhase.Idle:
                    // A board change while Idle starts a new cascade: the grid is marked busy and
                    // the counters and score baseline are reset.
                    if (worldVersion != gridModel.WorldVersion)
                    {
                        gridModel.OnBusy();
                        continuosMatches = 0;
                        continuosMatchesConsumed = 0;
                        applauseLevel = 0;
                        scoreBeforeMatch = gameData.Score;
                        // Gems already flagged Destroy are removed before any search for new
                        // lines.
                        if (HasMarkedGems())
                        {
                            ProcessMarkedGemsState();
                        }
                        else if (MarkAndDestroy())
                        {
                            triggerPauseTime = TriggerPauseDuration;
                            waitAfterDestroyTime = 0.4f;
                            // An effect wave waits TriggerPauseDuration with falling locked, so
                            // the gems it marked stay in place until they are destroyed.
                            phase = triggeredEffect ? MatchingPhase.WaitTriggerPause : MatchingPhase.WaitAfterDestroy;
                            gridModel.GemFallLocked = triggeredEffect;
                            worldVersion = gridModel.WorldVersion;
                        }
                        else if (gridModel.RestoredFlag)
                        {
                            // A restored board with no match refills at once with a full respawn,
                            // unless internal holes must first close by falling.
                            gridModel.RestoredFlag = false;
                            internalHoles = gridModel.CheckInternalHoles();
                            phase = internalHoles ? MatchingPhase.WaitAfterDestroy : MatchingPhase.WaitCreatedGems;
                            if (phase == MatchingPhase.WaitCreatedGems)
                                CreateGems(true);
                            worldVersion = gridModel.WorldVersion;
                        }
                        else
                        {
                            // Nothing to do: the grid is released and this version recorded, so
                            // this branch waits for the next board change.
                            gridModel.OnReady();
                            worldVersion = gridModel.WorldVersion;
                        }
                    }
                    break;

                case MatchingPhase.WaitTriggerPause:
                    triggerPauseTime -= deltaTime;
                    if (triggerPauseTime <= 0f)
                        ProcessMarkedGemsState();
                    break;

                case MatchingPhase.WaitAfterDestroy:
                    if (waitAfterDestroyTime > 0f)
                        waitAfterDestroyTime -= deltaTime;
                    else if ((worldVersion != gridModel.WorldVersion || !internalHoles) && gridModel.IsGemReady)
                    {
                        if (HasMarkedGems())
                        {
                            ProcessMarkedGemsState();
                        }
                        else
                        {
                            // Holes remain: record the version and wait for the next change
                            // instead of refilling, because CreateGems fills only the empty run at
                            // the top of each column.
                            internalHoles = gridModel.CheckInternalHoles();
                            if (internalHoles)
                            {
                                worldVersion = gridModel.WorldVersion;
                            }
                            else
                            {
                                phase = MatchingPhase.WaitCreatedGems;
                                CreateGems(false);
                                worldVersion = gridModel.WorldVersion;
                            }
                        }
                    }
                    break;

                case MatchingPhase.WaitCreatedGems:
                    // New gems must have landed (board changed and gems ready) before matches are
                    // searched, so a refill can chain into another wave.
                    if (worldVersion != gridModel.WorldVersion && gridModel.IsGemReady)
                    {
                        if (HasMarkedGems())
                        {
                            ProcessMarkedGemsState();
                        }
                        else if (MarkAndDestroy())
                        {
                            triggerPauseTime = TriggerPauseDuration;
                            waitAfterDestroyTime = 0.4f;
                            phase = triggeredEffect ? MatchingPhase.WaitTriggerPause : MatchingPhase.WaitAfterDestroy;
                            gridModel.GemFallLocked = triggeredEffect;
                            worldVersion = gridModel.WorldVersion;
                        }
                        else
                        {
                            // The refill produced no match, so the combo pause starts.
                            phase = MatchingPhase.ComboPause;
                            comboPauseTime = ComboPauseDuration;
                            worldVersion = gridModel.WorldVersion;
                        }
                    }
                    break;

                case MatchingPhase.ComboPause:
                    // While time remains, keep counting down as long as the board is unchanged or
                    // gems are still moving; a settled change re-runs the checks below early.
                    if (comboPauseTime > 0f && (worldVersion == gridModel.WorldVersion || !gridModel.IsGemReady))
                        comboPauseTime -= deltaTime;
                    else
                    {
                        if (HasMarkedGems())
                        {
                            ProcessMarkedGemsState();
                        }
                        else if (MarkAndDestroy())
                        {
                            triggerPauseTime = TriggerPauseDuration;
                            waitAfterDestroyTime = 0.4f;
                            phase = triggeredEffect ? MatchingPhase.WaitTriggerPause : MatchingPhase.WaitAfterDestroy;
                            gridModel.GemFallLocked = triggeredEffect;
                            worldVersion = gridModel.WorldVersion;
                        }
                        else if (comboPauseTime <= 0f)
                        {
                            // Pause over with nothing left to destroy: the cascade ends, its score
                            // gain is passed on and the grid is released.
                            ProcessContinuousScore(gameData.Score - scoreBeforeMatch);
                            phase = MatchingPhase.Idle;
                            gridModel.OnReady();
                            worldVersion = gridModel.WorldVersion;
                        }
                        else
                        {
                            // The board changed during the pause without a match: keep the
                            // remaining time and resync the version.
                            comboPauseTime -= deltaTime;
                            worldVersion = gridModel.WorldVersion;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds extra time to a random free gem after every three consecutive matches in timed games.
        /// </summary>
        private void GenerateTimeOnline()
        {
            // Only timed games that are not flagged IsSkillzGame receive bonus time.
            if (!gameData.GameType.IsTimed() || gridModel.IsSkillzGame)
                return;
            // Each three consumed waves buy one attempt; for example, 7 credits give two attempts
            // and leave 1.
            while (continuosMatchesConsumed >= 3)
            {
                continuosMatchesConsumed -= 3;
                // Up to 100 random cells are tried; if none qualifies, the credit is still spent
                // and no time is given.
                for (var i = 0; i < 100; i++)
                {
                    var x = UnityEngine.Random.Range(0, GridModel.FieldSize);
                    var y = UnityEngine.Random.Range(0, GridModel.FieldSize);
                    // Only idle, unflagged gems holding under 10 bonus seconds qualify, and each
                    // award adds 5.
                    if (!cells[y][x].CellType.IsGem() || cells[y][x].Flags != CellFlags.None)
                        continue;
                    if (cells[y][x].GemController.AdditionalTime >= 10) // already has time
                        continue;
                    if (cells[y][x].GemController.IsBusy)
                        continue;
                    cells[y][x].GemController.AdditionalTime += 5;
                    break;
                }
            }
        }

        private void ProcessContinuousScore(long totalScore)
        {
        }

        /// <summary>
        /// Destroys every Destroy-flagged gem, then goes to WaitTriggerPause with falling locked if
        /// the pass fired effects, or to WaitAfterDestroy with falling unlocked. worldVersion is
        /// left behind the grid's version, which DestroyMarkedGems bumps whenever it removes
        /// anything, so the version tests in the next phase can pass.
        /// </summary>
        private void ProcessMarkedGemsState()
        {
            DestroyMarkedGems();

            if (triggeredEffect)
            {
                triggerPauseTime = TriggerPauseDuration;
                phase = MatchingPhase.WaitTriggerPause;
                gridModel.GemFallLocked = true;
            }
            else
            {
                waitAfterDestroyTime = 0.4f;
                phase = MatchingPhase.WaitAfterDestroy;
                gridModel.GemFallLocked = false;
            }
        }

        /// <summary>
        /// Utworzenie nowych klejnotów w kolumnach wolnych pól
        /// </summary>
        private void CreateGems(bool fullRespawn)
        {
            // Counts every empty cell refilled across all columns, for the MaxBlastedGems record.
            int totalGems = 0;
            for (int x = 0; x < GridModel.FieldSize; x++)
            {
                int y;
                // Length of the empty run starting at row 0 of this column; empty cells below the
                // first occupied cell are not filled here.
                int emptyBefore = 0;
                for (y = 0; y < GridModel.FieldSize; y++)
                {
                    if (cells[y][x].CellType != CellType.None)
                        break;

                    emptyBefore++;
                    totalGems++;
                }
                for (y = 0; y < GridModel.FieldSize; y++)
                {
                    if (cells[y][x].CellType == CellType.None)
                    {
                        // A full respawn uses one fixed delay; otherwise every gem in the column
                        // gets (emptyBefore - FieldSize) * RespawnRowDelay, so if FieldSize were
                        // 8, three empty cells give -5 * RespawnRowDelay and a fully empty column
                        // gives 0.
                        var delay = fullRespawn ? GemController.FirstRespawnDuration : (emptyBefore - GridModel.FieldSize) * GemController.RespawnRowDelay;
                        // The type comes from the level's GemTypes through RandomHelper.Index,
                        // which also receives the IsSkillzGame flag.
                        var type = levelModel.GemTypes[RandomHelper.Index(levelModel.GemTypes.Length, levelModel.IsSkillzGame)];
                        gridModel.CreateGem(type, x, y, delay, -1, true, fullRespawn);
                    }
                    else
                        break;
                }
            }

            // Keeps the largest single refill as the player's blasted-gems best, and saves only
            // when game services exist and UnlockBlastedGems returns true.
            levelModel.PlayerModel.MaxBlastedGems = Mathf.Max(totalGems, levelModel.PlayerModel.MaxBlastedGems);
            if (levelModel.GameServices && levelModel.GameServices.UnlockBlastedGems(levelModel.PlayerModel))
                levelModel.SaveGame();
        }

        /// <summary>
        /// Flags every gem that is part of a line and destroys the flagged groups. On success it
        /// counts a new wave: it bumps the grid version, advances the counters, plays the first,
        /// second or later wipe sound and shows applause. DestroyGems runs even with no match,
        /// which still clears movement hints and resets triggeredEffect.
        /// </summary>
        private bool MarkAndDestroy()
        {
            var result = MarkGems();
            DestroyGems();

            if (result)
            {
                gridModel.WorldVersion++;
                continuosMatches++;
                continuosMatchesConsumed++;
                applauseLevel++;
                switch (continuosMatches)
                {
                    case 1:
                        NGUITools.PlaySound(sounds.FirstWipe);
                        break;
                    case 2:
                        NGUITools.PlaySound(sounds.SecondWipe);
                        break;
                    default:
                        if (continuosMatches >= 3)
                            NGUITools.PlaySound(sounds.ThirdWipe);
                        break;
                }
                levelModel.ScoreLabelPool.ShowApplause(applauseLevel);

                internalHoles = gridModel.CheckInternalHoles();
            }
            return result;
        }

        /// <summary>
        /// Asks the grid model, for each cell, whether it belongs to a line of its own type, and if
        /// so adds Destroy; rows are cells[i] and columns j, so the call passes (x, y) as (j, i).
        /// </summary>
        private bool MarkGems()
        {
            bool hasMarkedGems = false;
            for (int i = 0; i < GridModel.FieldSize; i++)
            {
                var row = cells[i];
                for (int j = 0; j < GridModel.FieldSize; j++)
                {
                    if (!gridModel.CheckNeighbors(j, i, row[j].CellType, true, true))
                        continue;

                    hasMarkedGems = true;
                    row[j].Flags |= CellFlags.Destroy;
                }
            }
            return hasMarkedGems;
        }

        /// <summary>
        /// Resets per-pass sound and effect state and clears every movement hint. For each
        /// Destroy-flagged cell it flood-fills the connected flagged group of the same type and
        /// scores that group once.
        /// </summary>
        private void DestroyGems()
        {
            effectSoundTime = 0f;
            triggeredEffect = false;
            for (int i = 0; i < GridModel.FieldSize; i++)
            {
                var row = cells[i];
                for (int j = 0; j < GridModel.FieldSize; j++)
                {
                    if (row[j].GemController)
                        row[j].GemController.MovementHint = false;

                    if ((row[j].Flags & CellFlags.Destroy) != CellFlags.Destroy)
                        continue;

                    // Read before the flood fill replaces the group's cells.
                    var comboDesc = gridModel.CheckComboCreation(j, i);
                    var sumPositions = comboDesc.Position;
                    var count = 0;
                    int totalDeleted = 0;
                    if ((row[j].Flags & CellFlags.Destroy) == CellFlags.Destroy)
                    {
                        sumPositions = Vector3.zero;
                        DestroyGems(row[j].CellType, j, i, ref sumPositions, ref count);
                        totalDeleted += count + comboDesc.ComboLevel;
                    }
                    else totalDeleted += comboDesc.ComboLevel;

                    // Per group: (removed + combo level - 1) * 100 * (continuosMatches + 1), never
                    // negative. MarkAndDestroy increments continuosMatches after this call, so a
                    // first wave of 3 gems with combo level 0 scores 2 * 100 * 1 = 200.
                    var score = Mathf.Max(0, totalDeleted - 1) * 100 * (continuosMatches + 1);
                    gameData.Score += score;
                    // The label sits at the group's average position; the divisor guard covers a
                    // start cell whose gem was busy or blocked and removed nothing.
                    levelModel.ScoreLabelPool.ShowScore(sumPositions / (count == 0 ? 1 : count), score);
                }
            }

            // Effects fired in this pass turn their marks into Destroy flags for the next pass.
            ConvertMarkedByEffect();
        }

        /// <summary>
        /// Changes MarkedByEffect to Destroy on every cell, but only when this pass fired an
        /// effect; otherwise existing marks are left as they are.
        /// </summary>
        private void ConvertMarkedByEffect()
        {
            for (int i = 0; i < GridModel.FieldSize && triggeredEffect; i++)
            {
                var row = cells[i];
                for (int j = 0; j < GridModel.FieldSize; j++)
                {
                    if ((row[j].Flags & CellFlags.MarkedByEffect) != CellFlags.MarkedByEffect)
                        continue;

                    row[j].Flags &= ~CellFlags.MarkedByEffect;
                    row[j].Flags |= CellFlags.Destroy;
                }
            }
        }

        /// <summary>
        /// Reports whether any cell carries Destroy and clears movement hints while scanning; it
        /// stops at the first flagged cell, so hints after it are not cleared.
        /// </summary>
        private bool HasMarkedGems()
        {
            for (int i = 0; i < GridModel.FieldSize; i++)
            {
                var row = cells[i];
                for (int j = 0; j < GridModel.FieldSize; j++)
                {
                    if (row[j].GemController)
                        row[j].GemController.MovementHint = false;

                    if ((row[j].Flags & CellFlags.Destroy) == CellFlags.Destroy)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes each Destroy-flagged gem on its own, without the flood fill DestroyGems uses,
        /// and scores all of them as one group at their average position.
        /// </summary>
        private void DestroyMarkedGems()
        {
            effectSoundTime = 0f;
            triggeredEffect = false;
            Vector3 sumPositions = Vector3.zero;
            int count = 0;
            for (int i = 0; i < GridModel.FieldSize; i++)
            {
                var row = cells[i];
                for (int j = 0; j < GridModel.FieldSize; j++)
                {
                    if (row[j].GemController)
                        row[j].GemController.MovementHint = false;

                    if ((row[j].Flags & CellFlags.Destroy) != CellFlags.Destroy)
                        continue;

                    DestroyGem(j, i, ref sumPositions, ref count);
                }
            }

            // Holes are checked even when nothing was removed, so the phase that follows sees the
            // current state.
            internalHoles = gridModel.CheckInternalHoles();
            // If every flagged cell was busy, blocked or not a gem, the version, score and marks
            // are left untouched.
            if (count == 0)
                return;

            gridModel.WorldVersion++;
            // An effect wave counts toward the multiplier and the time bonus, but not toward
            // applause or the wipe sounds.
            if (triggeredEffect)
            {
                continuosMatches++;
                continuosMatchesConsumed++;
            }
            // Unlike DestroyGems, a single gem still scores: count 1 gives 1 * 100 *
            // (continuosMatches + 1), and 5 gems with continuosMatches 2 give 4 * 100 * 3 = 1200.
            var score = Mathf.Max(1, count - 1) * 100 * (continuosMatches + 1);
            gameData.Score += score;
            levelModel.ScoreLabelPool.ShowScore(sumPositions / (count == 0 ? 1 : count), score);

            ConvertMarkedByEffect();
        }

        /// <summary>
        /// Removing gem and all (recursively) neighbours of same type.
        /// </summary>
        private void DestroyGems(CellType cellType, int x, int y, ref Vector3 sumPositions, ref int count)
        {
            // The fill spreads through the four orthogonal neighbours and stops at cells of
            // another type, without Destroy, or holding a Prismatic effect.
            if (cells[y][x].CellType != cellType || (cells[y][x].Flags & CellFlags.Destroy) != CellFlags.Destroy || cells[y][x].EffectType == EffectType.Prismatic)
                return;

            DestroyGem(x, y, ref sumPositions, ref count);

            if (x > 0)
                DestroyGems(cellType, x - 1, y, ref sumPositions, ref count);
            if (x < GridModel.FieldSize - 1)
                DestroyGems(cellType, x + 1, y, ref sumPositions, ref count);
            if (y > 0)
                DestroyGems(cellType, x, y - 1, ref sumPositions, ref count);
            if (y < GridModel.FieldSize - 1)
                DestroyGems(cellType, x, y + 1, ref sumPositions, ref count);
        }

        private void DestroyGem(int x, int y, ref Vector3 sumPositions, ref int count)
        {
            // Removes one gem: non-gems, busy gems and blocked cells are skipped; otherwise its
            // position and count are added to the running totals and the code decides whether its
            // removal fires an effect.
            if (!cells[y][x].CellType.IsGem())
                return;

            GemController controller = cells[y][x].GemController;
            if (controller.IsBusy || (cells[y][x].Flags & CellFlags.Blocked) == CellFlags.Blocked)
                return;

            gridModel.Unselect(x, y);
            sumPositions += cells[y][x].CellTransform.localPosition;
            count++;
            controller.CheckTime(gameData);
            // EpicLevel is captured before Deactivate and used after it.
            var level = controller.EpicLevel;
            controller.Deactivate();

            var effectType = cells[y][x].EffectType;
            // Epic levels 0 to 6 replace the cell's effect with the one EffectTypeTools gives for
            // the gem's color. Gray gems get a random effect from Blast9 up to, but not including,
            // Random, because Unity's integer Range excludes its maximum.
            if (level >= 0 && level < 7)
            {
                effectType = (controller.CellType != CellType.Gray) ? EffectTypeTools.Get(controller.CellType) : (EffectType)UnityEngine.Random.Range((int)EffectType.Blast9, (int)EffectType.Random);
            }
            else if (effectType == EffectType.Random)
            {
                // A Random effect on a non-epic gem is resolved over the same range through
                // RandomHelper with the IsSkillzGame flag.
                effectType = (EffectType)RandomHelper.Range((int)EffectType.Blast9, (int)EffectType.Random, levelModel.IsSkillzGame);
            }

            if (effectType != EffectType.None && effectType != EffectType.Prismatic)
                DestroyGemWithEffect(x, y, effectType, level);
            else
                DestroyGemNoEffect(x, y);

            // Prismatic gems are removed like plain gems but still play their sound.
            if (effectType == EffectType.Prismatic)
                PlaySound(effectsModel.PrismaticSound);
        }

        private void MarkGem(int x, int y)
        {
            // Ignores non-gems, busy gems, cells already flagged Destroy or Blocked, and Prismatic
            // cells. There is no bounds check, and every caller here passes on-board coordinates.
            if (!cells[y][x].CellType.IsGem() || cells[y][x].GemController.IsBusy || (cells[y][x].Flags & (CellFlags.Destroy | CellFlags.Blocked)) != CellFlags.None || cells[y][x].EffectType == EffectType.Prismatic)
                return;

            cells[y][x].Flags |= CellFlags.MarkedByEffect;
            triggeredEffect = true;
        }

        private bool CheckXY(int x, int y, int count)
        {
            // True if (x, y) is on the board and not among the first count recorded positions;
            // CheckX and CheckY do the same for a column or a row alone.
            if (x < 0 || x >= GridModel.FieldSize || y < 0 || y >= GridModel.FieldSize)
                return false;

            for (int i = 0; i < count; i++)
            {
                if (usedX[i] == x && usedY[i] == y)
                    return false;
            }
            return true;
        }

        private bool CheckX(int x, int count)
        {
            if (x < 0 || x >= GridModel.FieldSize)
                return false;

            for (int i = 0; i < count; i++)
            {
                if (usedX[i] == x)
                    return false;
            }
            return true;
        }

        private bool CheckY(int y, int count)
        {
            if (y < 0 || y >= GridModel.FieldSize)
                return false;

            for (int i = 0; i < count; i++)
            {
                if (usedY[i] == y)
                    return false;
            }
            return true;
        }

        private void DestroyGemWithEffect(int x, int y, EffectType effectType, int epicLevel)
        {
            // Epic multiplication is suppressed in games flagged IsSkillzGame, so the level falls
            // back to -1.
            if (levelModel.IsSkillzGame && epicLevel != -1)
            {
                Debug.LogWarning("Epic gem effect in a Skillz game");
                epicLevel = -1;
            }

            // Shows the color-tinted destroy visual and clears the cell. The effect then fires at
            // this spot plus TrophyEffects(epicLevel) - 1 extra copies, and only the first copy
            // plays its sound.
            destroyGemEffectPool.SafeActivate(GridModel.GetPosition(x, y), cells[y][x].CellType.GetColor());
            cells[y][x] = new CellDescriptor();
            usedX[0] = usedX[1] = usedX[2] = -1;
            usedY[0] = usedY[1] = usedY[2] = -1;
            int nextIndex = 0;
            switch (effectType)
            {
                case EffectType.Blast9:
                    DoEffectBlast9(x, y, true);
                    // Extra copies go to distinct random positions other than the origin, and each
                    // extra centre is marked too, because an effect skips its own centre.
                    for (int i = 0; i < ScoresController.TrophyEffects(epicLevel) - 1; i++)
                    {
                        int effectX, effectY;
                        // Draws repeat until an unused position other than the origin comes up.
                        while (true)
                        {
                            effectX = UnityEngine.Random.Range(0, GridModel.FieldSize);
                            effectY = UnityEngine.Random.Range(0, GridModel.FieldSize);

                            if ((effectX != x || effectY != y) && CheckXY(effectX, effectY, nextIndex))
                                break;
                        }
                        usedX[nextIndex] = effectX;
                        usedY[nextIndex] = effectY;
                        nextIndex++;
                        MarkGem(effectX, effectY);
                        DoEffectBlast9(effectX, effectY, false);
                    }
                    break;
                case EffectType.FireLine:
                    DoEffectFireLine(x, y, true);
                    for (int i = 0; i < ScoresController.TrophyEffects(epicLevel) - 1; i++)
                    {
                        int effectY;
                        while (true)
                        {
                            effectY = UnityEngine.Random.Range(0, GridModel.FieldSize);
                            // FireLine copies need distinct rows in the same column, since each
                            // copy covers a whole row.
                            if (effectY != y && CheckY(effectY, nextIndex))
                                break;
                        }
                        usedY[nextIndex] = effectY;
                        nextIndex++;
                        MarkGem(x, effectY);
                        DoEffectFireLine(x, effectY, false);
                    }
                    break;
                case EffectType.CrossStars:
                    DoEffectYellowSpirals(x, y, true);
                    for (int i = 0; i < ScoresController.TrophyEffects(epicLevel) - 1; i++)
                    {
                        int effectX, effectY;
                        while (true)
                        {
                            effectX = UnityEngine.Random.Range(0, GridModel.FieldSize);
                            effectY = UnityEngine.Random.Range(0, GridModel.FieldSize);

                            if ((effectX != x || effectY != y) && CheckXY(effectX, effectY, nextIndex))
                                break;
                        }
                        usedX[nextIndex] = effectX;
                        usedY[nextIndex] = effectY;
                        nextIndex++;
                        MarkGem(effectX, effectY);
                        DoEffectYellowSpirals(effectX, effectY, false);
                    }
                    break;
                case EffectType.Lightning:
                    DoEffectLightning(x, y, true);
                    for (int i = 0; i < ScoresController.TrophyEffects(epicLevel) - 1; i++)
                    {
                        int effectX;
                        while (true)
                        {
                            effectX = UnityEngine.Random.Range(0, GridModel.FieldSize);
                            // Lightning copies need distinct columns in the same row, since each
                            // copy covers a whole column.
                            if (effectX != x && CheckX(effectX, nextIndex))
                                break;
                        }
                        usedX[nextIndex] = effectX;
                        nextIndex++;
                        MarkGem(effectX, y);
                        DoEffectLightning(effectX, y, false);
                    }
                    break;
                case EffectType.GreenPuff:
                    DoEffectGreenPuff(x, y, true);
                    for (int i = 0; i < ScoresController.TrophyEffects(epicLevel) - 1; i++)
                    {
                        int effectX, effectY;
                        while (true)
                        {
                            effectX = UnityEngine.Random.Range(0, GridModel.FieldSize);
                            effectY = UnityEngine.Random.Range(0, GridModel.FieldSize);

                            if ((effectX != x || effectY != y) && CheckXY(effectX, effectY, nextIndex))
                                break;
                        }
                        usedX[nextIndex] = effectX;
                        usedY[nextIndex] = effectY;
                        nextIndex++;
                        MarkGem(effectX, effectY);
                        DoEffectGreenPuff(effectX, effectY, false);
                    }
                    break;
                case EffectType.PurpleSplash:
                    DoEffectPurpleSplash(x, y, true);
                    // PurpleSplash copies all repeat at the origin, because each copy already
                    // picks its own random cells.
                    for (int i = 0; i < ScoresController.TrophyEffects(epicLevel) - 1; i++)
                        DoEffectPurpleSplash(x, y, false);
                    break;
                default:
                    Debug.LogError("Bad effect type: " + effectType);
                    break;
            }
        }

        private void DoEffectPurpleSplash(int x, int y, bool sound)
        {
            // Marks 8 random cells other than the centre; a draw that hits the centre is redone by
            // stepping i back, while repeated cells are allowed. The sound is requested three
            // times.
            effectsModel.PurpleSplashPool.SafeActivate(GridModel.GetPosition(x, y));
            if (sound)
                PlaySound(effectsModel.PurpleSplashSound, 3);

            for (int i = 0; i < 8; i++)
            {
                var xx = RandomHelper.Index(GridModel.FieldSize, levelModel.IsSkillzGame);
                var yy = RandomHelper.Index(GridModel.FieldSize, levelModel.IsSkillzGame);
                if (xx == x && yy == y)
                {
                    --i;
                    continue;
                }

                MarkGem(xx, yy);
                effectsModel.PurpleSplashPool.SafeActivate(GridModel.GetPosition(xx, yy));
            }
        }

        private void DoEffectGreenPuff(int x, int y, bool sound)
        {
            effectsModel.GreenSplashPool.SafeActivate(GridModel.GetPosition(x, y));
            if (sound)
                PlaySound(effectsModel.GreenPuffSound);

            // Marks both diagonals through (x, y) out to distance 2, skipping the centre and
            // off-board cells. For each offset s it visits (x+s, y+s) and (x+s, y-s); at s = 0
            // both are the centre, so the first continue skips both.
            for (int s = -2; s <= 2; s++)
            {
                var xx = x + s;
                var yy = y + s;
                if (xx == x && yy == y)
                    continue;
                if (xx >= 0 && xx < GridModel.FieldSize && yy >= 0 && yy < GridModel.FieldSize)
                {
                    MarkGem(xx, yy);
                    effectsModel.GreenSplashPool.SafeActivate(GridModel.GetPosition(xx, yy));
                }

                yy = y - s;
                if (xx == x && yy == y)
                    continue;
                if (xx >= 0 && xx < GridModel.FieldSize && yy >= 0 && yy < GridModel.FieldSize)
                {
                    MarkGem(xx, yy);
                    effectsModel.GreenSplashPool.SafeActivate(GridModel.GetPosition(xx, yy));
                }
            }
        }

        private void DoEffectLightning(int x, int y, bool sound)
        {
            // The two visuals sit at this column's x and at fixed vertical positions 160 and -160;
            // the loop marks the whole column except the origin.
            effectsModel.LightningPool.SafeActivate(new Vector3(GridModel.GetPosition(x, y).x, 160f));
            effectsModel.LightningPool.SafeActivate(new Vector3(GridModel.GetPosition(x, y).x, -160f));
            if (sound)
                PlaySound(effectsModel.LightningSound);
            for (int yy = 0; yy < GridModel.FieldSize; yy++)
            {
                if (yy == y)
                    continue;

                MarkGem(x, yy);
            }
        }

        private void DoEffectYellowSpirals(int x, int y, bool sound)
        {
            effectsModel.YellowSpiralPool.SafeActivate(GridModel.GetPosition(x, y));
            if (sound)
                PlaySound(effectsModel.CrossStarsSound);

            // Marks a plus shape with arms of length 2, clipped to the board; at x = 0 the
            // horizontal arm covers only x = 1 and 2.
            for (int xx = Mathf.Max(0, x - 2); xx <= Mathf.Min(x + 2, GridModel.FieldSize - 1); xx++)
            {
                if (xx == x)
                    continue;
                MarkGem(xx, y);
                effectsModel.YellowSpiralPool.SafeActivate(GridModel.GetPosition(xx, y));
            }
            for (int yy = Mathf.Max(0, y - 2); yy <= Mathf.Min(y + 2, GridModel.FieldSize - 1); yy++)
            {
                if (yy == y)
                    continue;
                MarkGem(x, yy);
                effectsModel.YellowSpiralPool.SafeActivate(GridModel.GetPosition(x, yy));
            }
        }

        private void DoEffectFireLine(int x, int y, bool sound)
        {
            // The visuals sit on this row at fixed horizontal positions 160 and -160; the loop
            // marks the whole row except the origin.
            effectsModel.FireLinePool.SafeActivate(new Vector3(160f, GridModel.GetPosition(x, y).y));
            effectsModel.FireLinePool.SafeActivate(new Vector3(-160f, GridModel.GetPosition(x, y).y));
            if (sound)
                PlaySound(effectsModel.FireLineSound);
            for (int xx = 0; xx < GridModel.FieldSize; xx++)
            {
                if (xx == x)
                    continue;
                MarkGem(xx, y);
            }
        }

        private void DoEffectBlast9(int x, int y, bool sound)
        {
            effectsModel.Explosion9Pool.SafeActivate(GridModel.GetPosition(x, y));
            if (sound)
                PlaySound(effectsModel.Explosion9Sound);

            // Marks up to 8 cells around (x, y), clipped at the edges, so a corner cell marks 3.
            for (int yy = Mathf.Max(0, y - 1); yy <= Mathf.Min(y + 1, GridModel.FieldSize - 1); yy++)
            {
                for (int xx = Mathf.Max(0, x - 1); xx <= Mathf.Min(x + 1, GridModel.FieldSize - 1); xx++)
                {
                    if (xx == x && yy == y)
                        continue;
                    MarkGem(xx, yy);
                }
            }
        }

        private void PlaySound(AudioClip audioClip, int count = 1)
        {
            // Queues count plays of the clip through coroutines on levelModel, 0.1 s apart,
            // starting at effectSoundTime. It then moves effectSoundTime on by 0.2 s, so effects
            // fired in the same pass sound one after another. For example, a PurpleSplash fired
            // first in a pass plays at 0, 0.1 and 0.2 s, and the next effect sound also starts at
            // 0.2 s.
            if (!audioClip)
                return;

            for (int i = 0; i < count; i++)
            {
                levelModel.StartCoroutine(PlaySound(audioClip, effectSoundTime + i * 0.1f));
            }
            effectSoundTime += 0.2f;
        }

        private static IEnumerator PlaySound(AudioClip audioClip, float delay)
        {
            // WaitForSeconds counts scaled game time.
            yield return new WaitForSeconds(delay);
            NGUITools.PlaySound(audioClip);
        }

        /// <summary>
        /// Remove gem without the effect.
        /// </summary>
        private void DestroyGemNoEffect(int x, int y)
        {
            // Same visual and cell clearing as DestroyGemWithEffect, but no other gems are marked.
            destroyGemEffectPool.SafeActivate(GridModel.GetPosition(x, y), cells[y][x].CellType.GetColor());
            cells[y][x] = new CellDescriptor();
        }
    }
}

using System;
using System.Collections.Generic;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The board: its cells (cells[y][x], row 0 on top), the gems in them, the selection and the rules that move
    /// gems between cells.
    /// </summary>
    public class GridModel : IGridModel
    {
        /// <summary>
        /// Cells in a row and in a column.
        /// </summary>
        public const int FieldSize = 8;

        /// <summary>
        /// Cells in a row.
        /// </summary>
        public const int Width = FieldSize;

        /// <summary>
        /// Distance between neighbour cells.
        /// </summary>
        public const float CellSize = 80f;

        /// <summary>
        /// Distance of the outer cells' centres from the board centre.
        /// </summary>
        public const float HalfBoard = (FieldSize - 1) * CellSize / 2f;

        /// <summary>
        /// Changes with every change of the board.
        /// </summary>
        public long WorldVersion;

        /// <summary>
        /// Set when the board is restored from a saved game, reset by the matching controller.
        /// </summary>
        public bool RestoredFlag;

        /// <summary>
        /// Swaps are taken back (the game is lost).
        /// </summary>
        public bool GemSwapLocked;

        /// <summary>
        /// Resting gems do not fall (an effect is being triggered).
        /// </summary>
        public bool GemFallLocked;

        private readonly LevelModel levelModel;

        /// <summary>
        /// Cell indices (y * FieldSize + x) for random choices.
        /// </summary>
        private readonly List<int> candidates = new List<int>();

        /// <summary>
        /// Null until GenerateGrid runs; every method that reads cells needs it first.
        /// </summary>
        private CellDescriptor[][] cells;

        /// <summary>
        /// Is the matching controller working.
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// Gems in motion.
        /// </summary>
        private int busyGems;

        /// <summary>
        /// Gems blocked by a swap.
        /// </summary>
        private int blockedGems;

        /// <summary>
        /// -1 in SelectedX and SelectedY means nothing is selected.
        /// </summary>
        public GridModel(LevelModel levelModel, bool isSkillzGame)
        {
            this.levelModel = levelModel;
            IsSkillzGame = isSkillzGame;
            Sounds = levelModel.Sounds;
            SelectedX = -1;
            SelectedY = -1;
        }

        public bool IsSkillzGame { get; private set; }

        public SoundSetup Sounds { get; private set; }

        public int SelectedX { get; private set; }

        public int SelectedY { get; private set; }

        /// <summary>
        /// No gem is in motion.
        /// </summary>
        public bool IsGemReady
        {
            // busyGems is a plain counter: every OnGemBusy needs exactly one OnGemReady, or the
            // board never reads ready again.
            get { return busyGems == 0; }
        }

        /// <summary>
        /// The matching controller is done and no gem is in motion or in a swap.
        /// </summary>
        public bool IsReady
        {
            get { return !isBusy && busyGems == 0 && blockedGems == 0; }
        }

        int IGridModel.Width
        {
            get { return FieldSize; }
        }

        int IGridModel.Height
        {
            get { return FieldSize; }
        }

        /// <summary>
        /// The index order is [y, x]. An empty cell gives EpicLevel -1, IsEpic false and
        /// AdditionalTime 0.
        /// </summary>
        public SerializedCell this[int y, int x]
        {
            get
            {
                var gem = cells[y][x].GemController;
                // Unity's object truth test: false for a missing or destroyed controller.
                var epicLevel = gem ? gem.EpicLevel : -1;
                return new SerializedCell
                {
                    CellType = cells[y][x].CellType,
                    EffectType = cells[y][x].EffectType,
                    AdditionalTime = gem ? gem.AdditionalTime : 0,
                    IsEpic = epicLevel >= 0,
                    EpicLevel = epicLevel
                };
            }
        }

        /// <summary>
        /// Local position of a cell under the gem root: column 0 on the left, row 0 on top.
        /// </summary>
        public static Vector3 GetPosition(int x, int y)
        {
            // Examples: (0, 0) → (-280, 280), (7, 7) → (280, -280), and row -1 → y = 360.
            return new Vector3(x * CellSize - HalfBoard, HalfBoard - y * CellSize, 0f);
        }

        /// <summary>
        /// Cell coordinates (x, y) of a local position.
        /// </summary>
        public static Vector3 GetInversePosition(Vector3 position)
        {
            // Not rounded: (-240, 280) gives (0.5, 0). Only a cell centre gives whole numbers.
            return new Vector3((position.x + HalfBoard) / CellSize, (HalfBoard - position.y) / CellSize, 0f);
        }

        /// <summary>
        /// Creates the empty cells.
        /// </summary>
        /// <returns>The cells, cells[y][x]; they are changed in place from now on</returns>
        public CellDescriptor[][] GenerateGrid()
        {
            // A second call makes new arrays, and anything holding the old ones no longer sees the
            // board.
            cells = new CellDescriptor[FieldSize][];
            for (var y = 0; y < FieldSize; y++)
            {
                cells[y] = new CellDescriptor[FieldSize];
            }
            return cells;
        }

        public void OnBusy()
        {
            isBusy = true;
        }

        public void OnReady()
        {
            isBusy = false;
        }

        public void OnGemBusy()
        {
            busyGems++;
        }

        public void OnGemReady()
        {
            busyGems--;
        }

        public void Select(int x, int y)
        {
            SelectedX = x;
            SelectedY = y;
        }

        public void Unselect()
        {
            Select(-1, -1);
        }

        /// <summary>
        /// Removes the selection if it is on this cell.
        /// </summary>
        public void Unselect(int x, int y)
        {
            if (SelectedX == x && SelectedY == y)
            {
                Unselect();
            }
        }

        public CellType SelectedType()
        {
            // Select always sets both coordinates, so testing SelectedX is enough.
            return SelectedX == -1 ? CellType.None : cells[SelectedY][SelectedX].CellType;
        }

        /// <summary>
        /// The selected gem's transform, or the middle's when no gem is selected.
        /// </summary>
        public Transform GetSelectedTransform(GameObject middle)
        {
            return SelectedX != -1 && cells[SelectedY][SelectedX].GemController
                ? cells[SelectedY][SelectedX].CellTransform
                : middle.transform;
        }

        /// <summary>
        /// A random gem type for every cell, without gem objects, so that no line of three stands.
        /// </summary>
        public void PrepareGemCells()
        {
            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    // Every descriptor is reset first, because the check below reads cells not yet
                    // filled, and these must read as None.
                    cells[y][x] = new CellDescriptor();
                }
            }

            var gemTypes = levelModel.GemTypes;
            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    CellType type;
                    // Redraws until the type makes no line with the cells already filled (left and
                    // above). At most two types are ruled out per cell, so with three or more gem
                    // types the loop ends. onlyReady false keeps IsMatching away from
                    // GemController, which is still null here.
                    do
                    {
                        type = gemTypes[RandomHelper.Index(gemTypes.Length, IsSkillzGame)];
                    }
                    while (CheckNeighbors(x, y, type, false, false));
                    cells[y][x].CellType = type;
                }
            }
        }

        /// <summary>
        /// Creates the gems of the cells prepared by PrepareGemCells, one epic gem for every colour of which
        /// the player owns a trophy (its rarest level; not in a Skillz game), then puts the counted effects and
        /// bonus times back on random gems and empties the counts.
        /// </summary>
        public void GenerateGems(Dictionary<EffectType, int> effectCount, Dictionary<int, int> additionalTimeCount)
        {
            // One epic level per cell index (y * FieldSize + x); -1 marks a common gem.
            var epicLevels = new int[FieldSize * FieldSize];
            for (var i = 0; i < epicLevels.Length; i++)
            {
                epicLevels[i] = -1;
            }
            if (!IsSkillzGame)
            {
                foreach (var type in levelModel.GemTypes)
                {
                    var level = RarestTrophyLevel(type);
                    var cellType = type;
                    // A colour with no trophy, or with no cell on the board, gets no epic gem;
                    // there is at most one per colour.
                    var index = level < 0 ? -1 : RandomCell(cell => cell.CellType == cellType);
                    if (index >= 0)
                    {
                        epicLevels[index] = level;
                    }
                }
            }

            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    // WorldVersion is bumped once at the end, not once per gem.
                    CreateGem(cells[y][x].CellType, x, y, GemController.FirstRespawnDuration, epicLevels[y * FieldSize + x], false, true);
                }
            }

            foreach (var effect in effectCount)
            {
                // Prismatic effects may land on any plain gem; the others only on a plain gem of
                // the colour EffectTypeTools.Get gives. An effect that finds no cell is dropped,
                // since the counts are cleared regardless.
                var color = effect.Key == EffectType.Prismatic ? CellType.None : EffectTypeTools.Get(effect.Key);
                for (var i = 0; i < effect.Value; i++)
                {
                    var index = RandomCell(cell => IsPlain(cell) && (color == CellType.None || cell.CellType == color));
                    if (index >= 0)
                    {
                        // Example: index 19 → x = 3, y = 2.
                        SetEffect(index % FieldSize, index / FieldSize, effect.Key);
                    }
                }
            }
            effectCount.Clear();

            foreach (var time in additionalTimeCount)
            {
                for (var i = 0; i < time.Value; i++)
                {
                    // One bonus time per gem. Gems already holding one are skipped, and a time
                    // that finds no such gem is dropped.
                    var index = RandomCell(cell => cell.GemController.AdditionalTime == 0);
                    if (index >= 0)
                    {
                        cells[index / FieldSize][index % FieldSize].GemController.AdditionalTime = time.Key;
                    }
                }
            }
            additionalTimeCount.Clear();

            WorldVersion++;
        }

        /// <summary>
        /// Creates the gems of a saved game (Cells[FieldSize * y + x]); its empty cells stay empty.
        /// </summary>
        public void RestoreGems(GameData gameData)
        {
            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    // Saved cells are laid out FieldSize * y + x, the same order as RandomCell's
                    // indices.
                    var cell = gameData.Cells[FieldSize * y + x];
                    if (!cell.CellType.IsGem())
                    {
                        continue;
                    }

                    // SetEffect writes to the gem, so it must come after CreateGem.
                    CreateGem(cell.CellType, x, y, GemController.FirstRespawnDuration, cell.IsEpic ? cell.EpicLevel : -1, false, true);
                    SetEffect(x, y, cell.EffectType);
                    cells[y][x].GemController.AdditionalTime = cell.AdditionalTime;
                }
            }

            RestoredFlag = true;
            WorldVersion++;
        }

        /// <summary>
        /// Empties every cell; the gems spiral out.
        /// </summary>
        /// <param name="countEffects">Count the effects (by type) and bonus times (by seconds) of the gems</param>
        /// <param name="effectCount">Effect counts</param>
        /// <param name="additionalTimeCount">Bonus time counts</param>
        public void RestartAndCountEffects(bool countEffects, Dictionary<EffectType, int> effectCount, Dictionary<int, int> additionalTimeCount)
        {
            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    var gem = cells[y][x].GemController;
                    if (!gem)
                    {
                        continue;
                    }

                    if (countEffects && cells[y][x].EffectType != EffectType.None)
                    {
                        Increment(effectCount, cells[y][x].EffectType);
                    }
                    if (countEffects && gem.AdditionalTime > 0)
                    {
                        Increment(additionalTimeCount, gem.AdditionalTime);
                    }
                    // The cell is emptied at once while the gem keeps spiralling; the spiral state
                    // keeps the board busy until it finishes.
                    gem.SpiralAndDestroy();
                    cells[y][x] = new CellDescriptor();
                }
            }

            Unselect();
            WorldVersion++;
        }

        /// <summary>
        /// Returns every gem to its pool at once.
        /// </summary>
        public void Destroy()
        {
            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    if (cells[y][x].GemController)
                    {
                        cells[y][x].GemController.Deactivate();
                    }
                    cells[y][x] = new CellDescriptor();
                }
            }

            Unselect();
            WorldVersion++;
        }

        /// <summary>
        /// Turns the movement hints and the power indicators off.
        /// </summary>
        public void HideEffects()
        {
            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    var gem = cells[y][x].GemController;
                    if (gem)
                    {
                        gem.MovementHint = false;
                        gem.PowerActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Does the cell stand in a row or a column of three or more gems of the type. Prismatic gems match nothing.
        /// </summary>
        /// <param name="x">Column</param>
        /// <param name="y">Row</param>
        /// <param name="type">Gem type</param>
        /// <param name="checkCell">true: the cell itself must hold a matching gem; false: the cell is taken
        /// to hold one (would a gem of this type complete a line there)</param>
        /// <param name="onlyReady">true: gems in motion or blocked (swapping) do not count; false: they count
        /// (a swap is checked while both gems are still blocked)</param>
        public bool CheckNeighbors(int x, int y, CellType type, bool checkCell, bool onlyReady)
        {
            // With checkCell false the cell's own content is never read, so an empty cell can be
            // tested.
            if (!type.IsGem() || checkCell && !IsMatching(x, y, type, onlyReady))
            {
                return false;
            }

            var left = x;
            // Walks outward from x; x itself lies between left and right.
            while (left > 0 && IsMatching(left - 1, y, type, onlyReady))
            {
                left--;
            }
            var right = x;
            while (right < FieldSize - 1 && IsMatching(right + 1, y, type, onlyReady))
            {
                right++;
            }
            // right - left >= 2 means three cells, e.g. left 2 and right 4. The column is checked
            // only when the row has no line.
            if (right - left >= 2)
            {
                return true;
            }

            var top = y;
            while (top > 0 && IsMatching(x, top - 1, type, onlyReady))
            {
                top--;
            }
            var bottom = y;
            while (bottom < FieldSize - 1 && IsMatching(x, bottom + 1, type, onlyReady))
            {
                bottom++;
            }
            return bottom - top >= 2;
        }

        /// <summary>
        /// For a cell marked Destroy: a line of four or more (of that colour, marked Destroy) through it turns
        /// this gem into an effect gem of its colour (five or more: prismatic) and merges the other plain gems
        /// of the line into it.
        /// </summary>
        /// <returns>The combo (ComboLevel: the gems merged); ComboLevel 0 when there is none</returns>
        public ComboDescriptor CheckComboCreation(int x, int y)
        {
            // IsInLine needs the Destroy mark, so only gems already marked for removal form a
            // combo line.
            var type = cells[y][x].CellType;
            if (!IsInLine(x, y, type))
            {
                return new ComboDescriptor();
            }

            var left = x;
            while (left > 0 && IsInLine(left - 1, y, type))
            {
                left--;
            }
            var right = x;
            while (right < FieldSize - 1 && IsInLine(right + 1, y, type))
            {
                right++;
            }
            var top = y;
            while (top > 0 && IsInLine(x, top - 1, type))
            {
                top--;
            }
            var bottom = y;
            while (bottom < FieldSize - 1 && IsInLine(x, bottom + 1, type))
            {
                bottom++;
            }

            // The longer of the two lines counts, and a tie goes to the row. Example: left 1,
            // right 4 → length 4, an effect gem; length 5 or more gives a prismatic gem.
            var isHorizontal = right - left >= bottom - top;
            var first = isHorizontal ? left : top;
            var last = isHorizontal ? right : bottom;
            var length = last - first + 1;
            if (length < 4)
            {
                return new ComboDescriptor();
            }

            if (!IsMergeable(x, y, type))
            {
                // an effect or epic gem stands first in the line: the line's first plain gem makes the combo,
                // this gem is destroyed by the caller
                for (var i = first; i <= last; i++)
                {
                    if (IsMergeable(isHorizontal ? i : x, isHorizontal ? y : i, type))
                    {
                        // The recursive call starts at a mergeable cell, so it never recurses
                        // further.
                        return CheckComboCreation(isHorizontal ? i : x, isHorizontal ? y : i);
                    }
                }
                return new ComboDescriptor();
            }

            var position = GetPosition(x, y);
            var merged = 0;
            for (var i = first; i <= last; i++)
            {
                var cx = isHorizontal ? i : x;
                var cy = isHorizontal ? y : i;
                // The combo gem itself stays, as do non-plain, moving or blocked gems of the line.
                if (cx == x && cy == y || !IsMergeable(cx, cy, type))
                {
                    continue;
                }

                var gem = cells[cy][cx].GemController;
                gem.CheckTime(levelModel.PlayerModel.Current);
                gem.MergeAndDestroy(position, GemController.MergeVelocity);
                Unselect(cx, cy);
                // The cell is emptied at once while the merged gem still flies to the position.
                cells[cy][cx] = new CellDescriptor();
                merged++;
            }

            // Clearing Destroy keeps the combo gem on the board.
            cells[y][x].Flags &= ~CellFlags.Destroy;
            SetEffect(x, y, length >= 5 ? EffectType.Prismatic : EffectTypeTools.Get(type));
            WorldVersion++;

            var combo = new ComboDescriptor(isHorizontal, merged, length >= 5) { Position = position };
            if (combo.GenerateTrophy)
            {
                levelModel.GenerateTrophy();
            }
            return combo;
        }

        /// <summary>
        /// When one of the two swapped gems is prismatic: the swap stands, and every resting gem of the other's
        /// colour and the prismatic gem are marked Destroy.
        /// </summary>
        /// <returns>Was there a prismatic gem</returns>
        public bool CheckHyperColorEffect(GemController a, GemController b)
        {
            var isPrismaticA = cells[a.Y][a.X].EffectType == EffectType.Prismatic;
            if (!isPrismaticA && cells[b.Y][b.X].EffectType != EffectType.Prismatic)
            {
                return false;
            }

            var prismatic = isPrismaticA ? a : b;
            var color = (isPrismaticA ? b : a).CellType;
            // The gems are swapped first, so the prismatic gem's X and Y below are its new cell,
            // and the swap is counted.
            SwapGems(a, b, true);
            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    // Only resting gems of the colour are marked. The CellType test comes first,
                    // so empty cells never touch GemController.
                    if (cells[y][x].CellType == color && !cells[y][x].GemController.IsBusy)
                    {
                        cells[y][x].Flags |= CellFlags.Destroy;
                    }
                }
            }
            cells[prismatic.Y][prismatic.X].Flags |= CellFlags.Destroy;
            return true;
        }

        /// <summary>
        /// Exchanges the cells of two gems.
        /// </summary>
        /// <param name="a">First gem</param>
        /// <param name="b">Second gem</param>
        /// <param name="forward">true for a swap, false for taking a swap back</param>
        public void SwapGems(GemController a, GemController b, bool forward)
        {
            // Whole descriptors move, so the type, flags, effect and objects follow the gem.
            var cell = cells[a.Y][a.X];
            cells[a.Y][a.X] = cells[b.Y][b.X];
            cells[b.Y][b.X] = cell;

            var x = a.X;
            var y = a.Y;
            a.X = b.X;
            a.Y = b.Y;
            b.X = x;
            b.Y = y;

            // A taken-back swap (false) cancels the count of its forward swap.
            levelModel.PlayerModel.Current.Swaps += forward ? 1 : -1;
            WorldVersion++;
        }

        /// <summary>
        /// Moves a gem into an empty cell (the selection moves with it).
        /// </summary>
        public void SwapGem(GemController gem, int x, int y)
        {
            if (SelectedX == gem.X && SelectedY == gem.Y)
            {
                Select(x, y);
            }

            // Whatever the target descriptor held is overwritten, so the target must be an empty
            // cell.
            cells[y][x] = cells[gem.Y][gem.X];
            cells[gem.Y][gem.X] = new CellDescriptor();
            gem.X = x;
            gem.Y = y;
            WorldVersion++;
        }

        /// <summary>
        /// Is the cell below empty.
        /// </summary>
        public bool CanFallDown(int x, int y)
        {
            // The bottom row never falls.
            return y < FieldSize - 1 && cells[y + 1][x].CellType == CellType.None;
        }

        /// <summary>
        /// Is the row full of resting gems.
        /// </summary>
        public bool IsRowReady(int y)
        {
            for (var x = 0; x < FieldSize; x++)
            {
                // The None test comes first, so empty cells never touch GemController.
                if (cells[y][x].CellType == CellType.None || cells[y][x].GemController.IsBusy)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Do the column's gems rest at its bottom (none in motion, no empty cell under a gem).
        /// </summary>
        public bool IsColReadyBottom(int x)
        {
            var empty = false;
            // Scans upward from the bottom; a gem above any empty cell fails.
            for (var y = FieldSize - 1; y >= 0; y--)
            {
                if (cells[y][x].CellType == CellType.None)
                {
                    empty = true;
                }
                else if (empty || cells[y][x].GemController.IsBusy)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Is the cell's gem gone or about to go.
        /// </summary>
        public bool IsDestroyed(int x, int y)
        {
            return cells[y][x].CellType == CellType.None || (cells[y][x].Flags & CellFlags.Destroy) == CellFlags.Destroy;
        }

        /// <summary>
        /// The neighbour cell in the direction of a drag once it is past half a cell.
        /// </summary>
        /// <param name="x">Column of the dragged gem</param>
        /// <param name="y">Row of the dragged gem</param>
        /// <param name="offset">The drag, in local coordinates</param>
        /// <returns>The neighbour cell; an empty descriptor when there is none</returns>
        public CellDescriptor GetMoveTarget(int x, int y, Vector2 offset)
        {
            var half = CellSize / 2f;
            var dx = offset.x > half ? 1 : offset.x < -half ? -1 : 0;
            // Rows grow downward while local y grows upward, so a drag up gives row -1. Example:
            // (50, 10) → the right neighbour; (50, 50) is diagonal and gives none; exactly 40 is
            // not past half.
            var dy = offset.y > half ? -1 : offset.y < -half ? 1 : 0;
            x += dx;
            y += dy;
            if (Mathf.Abs(dx) + Mathf.Abs(dy) != 1 || x < 0 || x >= FieldSize || y < 0 || y >= FieldSize)
            {
                return new CellDescriptor();
            }
            return cells[y][x];
        }

        /// <summary>
        /// Marks a gem as taking part in a swap, or clears the mark.
        /// </summary>
        public void BlockGem(int x, int y, bool blocked)
        {
            // blockedGems must balance: every true needs one false. The flag is not tested first,
            // so blocking a gem twice counts twice.
            blockedGems += blocked ? 1 : -1;
            if (blocked)
            {
                cells[y][x].Flags |= CellFlags.Blocked;
            }
            else
            {
                cells[y][x].Flags &= ~CellFlags.Blocked;
            }
            WorldVersion++;
        }

        /// <summary>
        /// Is there an empty cell under a gem.
        /// </summary>
        public bool CheckInternalHoles()
        {
            // Per column, top to bottom: an empty cell after any gem is a hole.
            for (var x = 0; x < FieldSize; x++)
            {
                var gemAbove = false;
                for (var y = 0; y < FieldSize; y++)
                {
                    if (cells[y][x].CellType != CellType.None)
                    {
                        gemAbove = true;
                    }
                    else if (gemAbove)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Puts a gem from the pools into a cell; it falls in from above the board.
        /// </summary>
        /// <param name="type">Gem type</param>
        /// <param name="x">Column</param>
        /// <param name="y">Row</param>
        /// <param name="delay">Respawn delay (see GemRespawnState)</param>
        /// <param name="epicLevel">Epic level, -1 for a common gem</param>
        /// <param name="updateWorldVersion">Count the new gem as a change of the board (the board builders
        /// count all their gems as one)</param>
        /// <param name="fullRespawn">Is the whole board created</param>
        public void CreateGem(CellType type, int x, int y, float delay, int epicLevel, bool updateWorldVersion, bool fullRespawn)
        {
            // The cell's previous descriptor is overwritten without returning its gem.
            var pair = levelModel.GemPools[type].Pop();
            var gem = pair.Controller;
            cells[y][x] = new CellDescriptor
            {
                CellType = type,
                CellObject = pair.Object,
                CellTransform = pair.Object.transform,
                GemController = gem
            };
            gem.X = x;
            gem.Y = y;
            gem.GridModel = this;
            gem.LabelPool = levelModel.TimeLabelPool;
            gem.EpicLevel = epicLevel;
            // This is only the base delay; GemRespawnState adds the row offset.
            gem.RespawnGlobalDelay = delay;
            // Cell, grid and delay are set before Activate, so whatever it starts sees the final
            // cell.
            gem.Activate(fullRespawn);
            if (updateWorldVersion)
            {
                WorldVersion++;
            }
        }

        private static void Increment<T>(Dictionary<T, int> counts, T key)
        {
            int count;
            // A missing key leaves count at 0, so the first call stores 1.
            counts.TryGetValue(key, out count);
            counts[key] = count + 1;
        }

        /// <summary>
        /// Gives a cell's gem an effect (shown by its power indicators) or takes it away.
        /// </summary>
        private void SetEffect(int x, int y, EffectType effectType)
        {
            cells[y][x].EffectType = effectType;
            // Needs a gem in the cell.
            cells[y][x].GemController.PowerActive = effectType != EffectType.None;
        }

        /// <summary>
        /// A common gem without an effect.
        /// </summary>
        private static bool IsPlain(CellDescriptor cell)
        {
            return cell.EffectType == EffectType.None && cell.GemController.EpicLevel < 0;
        }

        /// <summary>
        /// Index (y * FieldSize + x) of a random cell that meets the condition; -1 when there is none.
        /// </summary>
        private int RandomCell(Func<CellDescriptor, bool> condition)
        {
            // The one shared list is refilled on each call, so a condition must not call
            // RandomCell itself.
            candidates.Clear();
            for (var y = 0; y < FieldSize; y++)
            {
                for (var x = 0; x < FieldSize; x++)
                {
                    if (condition(cells[y][x]))
                    {
                        candidates.Add(y * FieldSize + x);
                    }
                }
            }
            return candidates.Count == 0 ? -1 : candidates[RandomHelper.Index(candidates.Count, IsSkillzGame)];
        }

        /// <summary>
        /// The rarest level (0 rarest) of the colour's trophies that the player owns; -1 when none.
        /// </summary>
        private int RarestTrophyLevel(CellType type)
        {
            var playerModel = levelModel.PlayerModel;
            var color = ScoresController.TrophyIndex(type);
            // The matrices hold 7 levels of 7 colours, level-major: level 2, colour 3 → index 17.
            // The lowest level owned is returned.
            for (var level = 0; level < 7; level++)
            {
                if (playerModel.TreasuryMatrix[level * 7 + color] > 0 || playerModel.PaidTreasuryMatrix[level * 7 + color])
                {
                    return level;
                }
            }
            return -1;
        }

        private bool IsMatching(int x, int y, CellType type, bool onlyReady)
        {
            // With onlyReady false GemController is never read, which lets PrepareGemCells check
            // cells that have no gems yet.
            return cells[y][x].CellType == type && cells[y][x].EffectType != EffectType.Prismatic
                && (!onlyReady || !cells[y][x].GemController.IsBusy && (cells[y][x].Flags & CellFlags.Blocked) == CellFlags.None);
        }

        private bool IsInLine(int x, int y, CellType type)
        {
            return cells[y][x].CellType == type && cells[y][x].EffectType != EffectType.Prismatic
                && (cells[y][x].Flags & CellFlags.Destroy) == CellFlags.Destroy;
        }

        /// <summary>
        /// A resting plain gem of the line that can take part in a combo.
        /// </summary>
        private bool IsMergeable(int x, int y, CellType type)
        {
            // IsInLine comes first: its CellType test keeps IsPlain from reading the GemController
            // of an empty cell.
            return IsInLine(x, y, type) && IsPlain(cells[y][x]) && IsMatching(x, y, type, true);
        }
    }
}

/*
 * Holds the saved state of one game as a protobuf contract: id, mode, level, score, swaps,
 * counters, play time and a flat snapshot of the board. PlayerModel creates games through the
 * internal constructor with its next id. SetupCells copies a grid into Cells, and HasInvalidCells
 * reports whether that snapshot can be used.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
    /// <summary>
    /// The ProtoMember numbers are the wire tags, so changing one stops older saved data from
    /// filling that field.
    /// </summary>
    [ProtoContract]
    public class GameData
    {
        [ProtoMember(25)]
        public int GameId;
        [ProtoMember(50)]
        public GameType GameType;
        [ProtoMember(55)]
        public int GameVersionCode;

        [ProtoMember(100)]
        public int Level;
        [ProtoMember(200)]
        public long Score;
        [ProtoMember(300)]
        public int Swaps;
        [ProtoMember(400)]
        public Dictionary<EffectType, int> EffectCount;
        [ProtoMember(450)]
        public Dictionary<int, int> AdditionalTimeCount;
        [ProtoMember(500)]
        public float PlayTime;
        [ProtoMember(700)]
        public SerializedCell[] Cells;

        /// <summary>
        /// Non-null empty collections mean code reading a fresh instance needs no null checks.
        /// </summary>
        public GameData()
        {
            this.EffectCount = new Dictionary<EffectType, int>();
            this.AdditionalTimeCount = new Dictionary<int, int>();
            this.Cells = new SerializedCell[0];
        }
        
        internal GameData(int id, GameType gameType, int gameVersionCode)
        {
            this.GameId = id;
            this.GameType = gameType;
            this.GameVersionCode = gameVersionCode;
            // New games start at level 1.
            this.Level = 1;
            this.Score = 0;
            this.Swaps = 0;
            this.EffectCount = new Dictionary<EffectType, int>();
            this.AdditionalTimeCount = new Dictionary<int, int>();
            this.PlayTime = 0;
            this.Cells = new SerializedCell[0];
        }

        public void SetupCells(IGridModel gridModel)
        {
            // A null grid leaves the previous snapshot in place.
            if (gridModel == null) return;
            var width = gridModel.Width;
            var height = gridModel.Height;
            // The array is rebuilt only when the size changes; otherwise every element is
            // overwritten in place.
            if (this.Cells.Length != width*height)
            {
                this.Cells = new SerializedCell[width * height];
            }

            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    // Row-major layout: on an 8×8 grid, row 2, column 3 goes to index 8*2+3 = 19.
                    ref var destination = ref this.Cells[width * row + column];
                    destination = gridModel[row, column];
                }
            }
        }

        public bool HasInvalidCells()
        {
            // A missing or empty snapshot counts as invalid, the same as one holding a
            // CellType.None cell.
            if (this.Cells == null || this.Cells.Length == 0) return true;
            foreach (var cell in this.Cells)
            {
                if (cell.CellType == CellType.None) return true;
            }
            return false;
        }
    }
}

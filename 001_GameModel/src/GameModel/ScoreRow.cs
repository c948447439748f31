/*
 * Holds one high-score entry copied from a GameData, with a timestamp. RowComparer puts higher
 * game versions first and breaks ties by higher score.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public class ScoreRow
    {
        [ProtoMember(50)]
        public int GameId;
        [ProtoMember(55)]
        public int GameVersionCode;
        [ProtoMember(100)]
        public int Level;
        [ProtoMember(200)]
        public long Score;
        [ProtoMember(300)]
        public int Swaps;
        [ProtoMember(400)]
        public DateTime Date;

        public static readonly IComparer<ScoreRow> RowComparer = new Comparer();

        public ScoreRow()
        {
        }

        /// <summary>
        /// Date is local time at creation, and ScoreData resets it whenever the row's score is
        /// updated.
        /// </summary>
        public ScoreRow(GameData gameData)
        {
            this.GameId = gameData.GameId;
            this.GameVersionCode = gameData.GameVersionCode;
            this.Level = gameData.Level;
            this.Score = gameData.Score;
            this.Swaps = gameData.Swaps;
            this.Date = DateTime.Now;
        }

        private class Comparer : IComparer<ScoreRow>
        {
            /// <summary>
            /// Both comparisons are reversed to sort descending. For example, x with version 1 and
            /// score 300 against y with version 1 and score 500 gives 500.CompareTo(300) = 1, so x
            /// sorts after y.
            /// </summary>
            public int Compare(ScoreRow x, ScoreRow y)
            {
                var versionComparison = y.GameVersionCode.CompareTo(x.GameVersionCode);
                if (versionComparison != 0) return versionComparison;
                return y.Score.CompareTo(x.Score);
            }
        }
    }
}

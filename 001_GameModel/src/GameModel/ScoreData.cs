/*
 * Keeps one mode's high-score list sorted by ScoreRow.RowComparer and capped at ten rows.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public class ScoreData
    {
        [ProtoMember(100)]
        public List<ScoreRow> Rows;

        public ScoreData()
        {
            this.Rows = new List<ScoreRow>();
        }

        public void SetupMax(GameData gameData)
        {
            // A game with score zero never enters the table or updates its row.
            if (gameData.Score == 0) return;

            for (var i = 0; i < this.Rows.Count; i++)
            {
                // A row already holding this game is updated in place, so a game saved repeatedly
                // fills only one row; its GameVersionCode is left unchanged.
                if (this.Rows[i].GameId != gameData.GameId) continue;
                this.Rows[i].Level = gameData.Level;
                this.Rows[i].Score = gameData.Score;
                this.Rows[i].Swaps = gameData.Swaps;
                this.Rows[i].Date = DateTime.Now;
                this.Rows.Sort(ScoreRow.RowComparer);

                return;
            }

            this.Rows.Sort(ScoreRow.RowComparer);

            var row = new ScoreRow(gameData);
            // With ten rows, a new row that ranks after the last is dropped. For example, same
            // version, new score 400 against a lowest of 500 gives a comparison of 1. A tie is
            // added and then trimmed.
            if (this.Rows.Count >= 10 && ScoreRow.RowComparer.Compare(row, this.Rows[this.Rows.Count - 1]) == 1) return;

            this.Rows.Add(row);
            this.Rows.Sort(ScoreRow.RowComparer);
            while (this.Rows.Count > 10)
            {
                this.Rows.RemoveAt(this.Rows.Count - 1);
            }
        }

        /// <summary>
        /// Restores the sorted order that SetupMax relies on.
        /// </summary>
        public void UpdateAfterDeserialization()
        {
            this.Rows.Sort(ScoreRow.RowComparer);
        }
    }
}

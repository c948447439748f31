/*
 * Checks the saved player data as the generated GameModelSerializer stores it: a full PlayerModel
 * round trip, the exact bytes written for enum fields, the best-score table kept by
 * ScoreData.SetupMax, the repair FixVersion applies to an old model, and when a game's cells count
 * as invalid. Every serializer test writes through Write into a byte array and reads it back
 * through Read, so both directions share the one static serializer instance.
 */
using System;
using System.IO;
using System.Linq;
using GameModel;
using GameSerializer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The saved data model: PlayerModel written and read by the precompiled serializer, score tables, repairs.
    /// </summary>
    public class SaveDataTests
    {
        /// <summary>
        /// One serializer instance is shared by all tests; Write and Read both go through it.
        /// </summary>
        private static readonly GameModelSerializer Serializer = new GameModelSerializer();

        /// <summary>
        /// Serializes into a fresh MemoryStream and returns only the written bytes, so the byte
        /// assertions below compare the exact output.
        /// </summary>
        private static byte[] Write(object value)
        {
            using var stream = new MemoryStream();
            Serializer.Serialize(stream, value);
            return stream.ToArray();
        }

        /// <summary>
        /// Reads the whole array back as T, passing null as the existing object, and casts the
        /// result to T.
        /// </summary>
        private static T Read<T>(byte[] data)
        {
            using var stream = new MemoryStream(data);
            return (T)Serializer.Deserialize(stream, null, typeof(T));
        }

        [Fact]
        public void WholePlayerModelSurvivesTheRoundTrip()
        {
            // Almost every field is set away from what the constructor gives, so a field that is
            // dropped or mixed up on the way shows as a difference.
            var model = new PlayerModel(true) { HintsOn = false, MusicOn = false, SoundOn = true, HasVoted = true, AutoLoginGooglePlus = true, ScoresGameType = (int)GameType.Blitz, Code1 = 7, Code2 = 8, Code3 = 2, PlayTimeSeconds = 3601.5, ClassicLevelMax = 12, SwapsAchievement = 40 };
            model.Current = model.NewGame(GameType.Timed);
            model.Current.Score = 123456;
            model.Current.Level = 3;
            model.Current.Swaps = 17;
            model.Current.PlayTime = 42.5f;
            model.Current.EffectCount[EffectType.FireLine] = 2;
            model.Current.EffectCount[EffectType.HyperColor] = 1;
            model.Current.AdditionalTimeCount[5] = 3;
            // Each of the 64 cells cycles through cell types 1 to 7, and cells 3, 4 and 9 carry
            // extra time, the epic flag and level 2, and an effect, so per-cell fields are checked
            // at fixed places.
            model.Current.Cells = Enumerable.Range(0, 64).Select(i => new SerializedCell { CellType = (CellType)(1 + i % 7), EffectType = i == 9 ? EffectType.Prismatic : EffectType.None, AdditionalTime = i == 3 ? 5 : 0, IsEpic = i == 4, EpicLevel = i == 4 ? 2 : 0 }).ToArray();
            // The same game is also placed in SavedGames, so the copy must give the Timed saved
            // game the same cells as Current.
            model.SavedGames[GameType.Timed] = model.Current;
            model.Scores[GameType.Classic].SetupMax(new GameData { GameId = 9, GameVersionCode = 1, Level = 4, Score = 5000, Swaps = 3 });
            model.TreasuryMatrix[10] = 4;
            model.PaidTreasuryMatrix[48] = true;

            var copy = Read<PlayerModel>(Write(model));

            Assert.Equal(model.HintsOn, copy.HintsOn);
            Assert.Equal(model.MusicOn, copy.MusicOn);
            Assert.Equal(model.HasVoted, copy.HasVoted);
            Assert.Equal(model.AutoLoginGooglePlus, copy.AutoLoginGooglePlus);
            Assert.Equal(new[] { 7, 8, 2 }, new[] { copy.Code1, copy.Code2, copy.Code3 });
            Assert.Equal(model.ScoresGameType, copy.ScoresGameType);
            Assert.Equal(model.PlayTimeSeconds, copy.PlayTimeSeconds);
            Assert.Equal(model.ClassicLevelMax, copy.ClassicLevelMax);
            Assert.Equal(model.SwapsAchievement, copy.SwapsAchievement);
            // GameIdCycle is never set here, so this checks that whatever value the constructor
            // gives survives the round trip.
            Assert.Equal(model.GameIdCycle, copy.GameIdCycle);
            Assert.Equal(GameType.Timed, copy.Current.GameType);
            Assert.Equal((123456L, 3, 17, 42.5f), (copy.Current.Score, copy.Current.Level, copy.Current.Swaps, copy.Current.PlayTime));
            Assert.Equal(model.Current.EffectCount, copy.Current.EffectCount);
            Assert.Equal(model.Current.AdditionalTimeCount, copy.Current.AdditionalTimeCount);
            Assert.Equal(model.Current.Cells, copy.Current.Cells);
            Assert.Equal(model.Current.Cells, copy.SavedGames[GameType.Timed].Cells);
            Assert.Equal(5000, copy.Scores[GameType.Classic].Rows.Single().Score);
            // Only the key sets are compared, sorted, so the order in which the dictionary is
            // rebuilt does not matter.
            Assert.Equal(model.Scores.Keys.OrderBy(k => k), copy.Scores.Keys.OrderBy(k => k));
            Assert.Equal(model.TreasuryMatrix, copy.TreasuryMatrix);
            Assert.Equal(model.PaidTreasuryMatrix, copy.PaidTreasuryMatrix);
        }

        [Fact]
        public void EveryEnumValueIsWrittenAsItsOwnNumberAndReadBack()
        {
            // None is skipped because a field left at its default is not expected to produce these
            // bytes.
            foreach (var type in Enum.GetValues<GameType>().Where(t => t != GameType.None))
            {
                var data = Write(new GameData { GameType = type });
                // The output is two fixed bytes followed by the enum's own number as one byte, so
                // renumbering an enum value would change saved data.
                Assert.Equal(new byte[] { 0x90, 0x03, (byte)type }, data);
                Assert.Equal(type, Read<GameData>(data).GameType);
            }

            foreach (var type in Enum.GetValues<CellType>().Where(t => t != CellType.None))
            {
                var data = Write(new SerializedCell { CellType = type });
                // A cell with only its type set writes three bytes, so its other fields at their
                // defaults add nothing to the output.
                Assert.Equal(new byte[] { 0xA0, 0x06, (byte)type }, data);
                Assert.Equal(type, Read<SerializedCell>(data).CellType);
            }

            // Random only marks "pick a random effect" while a gem is destroyed; it is never saved.
            foreach (var type in Enum.GetValues<EffectType>().Where(t => t != EffectType.None && t != EffectType.Random))
            {
                var data = Write(new SerializedCell { CellType = CellType.Red, EffectType = type });
                // Setting an effect adds three more bytes after the same three for a Red cell,
                // ending in the effect's number.
                Assert.Equal(new byte[] { 0xA0, 0x06, 2, 0xC0, 0x0C, (byte)type }, data);
                Assert.Equal(type, Read<SerializedCell>(data).EffectType);
            }
        }

        [Fact]
        public void ScoreTableKeepsTheBestTenUpdatesTheSameGameAndPutsTheNewerVersionFirst()
        {
            var scores = new ScoreData();
            // Games 1 to 12 score 100 to 1200, one more game than fits after the tenth.
            for (var i = 1; i <= 12; i++)
            {
                scores.SetupMax(new GameData { GameId = i, GameVersionCode = 1, Score = i * 100 });
            }

            Assert.Equal(10, scores.Rows.Count);
            // Only the ten best are kept, highest first: 1200 down to 300, so games 1 and 2 drop
            // out.
            Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => i * 100L), scores.Rows.Select(r => r.Score));

            // A score of 50 is below the lowest kept score of 300, so game 1 stays out of the
            // table.
            scores.SetupMax(new GameData { GameId = 1, GameVersionCode = 1, Score = 50 });
            Assert.DoesNotContain(scores.Rows, r => r.GameId == 1);

            // Game 5 is already listed with 500; the new row takes its place at the top instead of
            // being added, so the count stays 10.
            scores.SetupMax(new GameData { GameId = 5, GameVersionCode = 1, Score = 5000, Level = 7 });
            Assert.Equal((5, 5000L, 7), (scores.Rows[0].GameId, scores.Rows[0].Score, scores.Rows[0].Level));
            Assert.Equal(10, scores.Rows.Count);

            // A row with a higher GameVersionCode goes first even with a score of 10.
            scores.SetupMax(new GameData { GameId = 20, GameVersionCode = 2, Score = 10 });
            Assert.Equal(20, scores.Rows[0].GameId);

            // A zero score is not added at all.
            scores.SetupMax(new GameData { GameId = 21, GameVersionCode = 1, Score = 0 });
            Assert.DoesNotContain(scores.Rows, r => r.GameId == 21);
        }

        [Fact]
        public void FixVersionRepairsAnOldModel()
        {
            // A parameterless PlayerModel with version 0, sound off and a three-slot treasury is
            // sent through the serializer so the repair works on a model as it is read from
            // storage.
            var old = Read<PlayerModel>(Write(new PlayerModel { ModelVersionCode = 0, SoundOn = false, TreasuryMatrix = new int[3] }));

            old.FixVersion();

            Assert.True(old.SoundOn);
            Assert.Equal(PlayerModel.VersionCode, old.ModelVersionCode);
            // Both treasury arrays are grown to 49 slots, and the paid array is created even
            // though the old model never set it.
            Assert.Equal(49, old.TreasuryMatrix.Length);
            Assert.Equal(49, old.PaidTreasuryMatrix.Length);
            Assert.NotNull(old.Scores);
            Assert.NotNull(old.SavedGames);

            // A model built with true keeps the SoundOn it was given, so the repair does not
            // switch sound back on for it.
            var current = new PlayerModel(true) { SoundOn = false };
            current.FixVersion();
            Assert.False(current.SoundOn);
        }

        [Fact]
        public void GameDataWithMissingOrEmptyCellsIsInvalid()
        {
            var data = new GameData();
            // A new GameData has no cells, and that alone counts as invalid.
            Assert.True(data.HasInvalidCells());
            data.Cells = Enumerable.Repeat(new SerializedCell { CellType = CellType.Blue }, 64).ToArray();
            Assert.False(data.HasInvalidCells());
            // One empty cell among the 64 is enough to make the game invalid again.
            data.Cells[63].CellType = CellType.None;
            Assert.True(data.HasInvalidCells());
            data.Cells = null;
            Assert.True(data.HasInvalidCells());
        }
    }
}

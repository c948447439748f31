using System;
using System.Linq;
using System.Text.RegularExpressions;
using GameModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The board in play (GridModel as LevelModel, the matching controller and the move detector use it): swaps,
    /// matches, effect and prismatic gems, level-ups, timed modes, boards without moves, hints and trophies, played
    /// on boards drawn into a saved game.
    /// </summary>
    public class BoardTests
    {
        /// <summary>
        /// Two moves: `swipe 2 5 up` lines up W W W in row 4, `swipe 7 5 left` G G G in column 6.
        /// </summary>
        private static readonly string[] TwoMoves = Draw(
            (4, "W W B P Y R B P"), (5, "B P W R B P Y G"), (6, "Y R B P Y R G P"), (7, "B P Y R B P G R"));

        private static string[] Draw(params (int Row, string Text)[] rows)
        {
            // Clones Still, since callers keep and compare the result and the shared array must
            // stay as it is. Each pair replaces a whole row: Draw((4, "W W B P Y R B P")) is Still
            // with only row 4 changed.
            var board = (string[])Game.Still.Clone();
            foreach (var (row, text) in rows)
            {
                board[row] = text;
            }

            return board;
        }

        /// <summary>
        /// A game restored from a save holding the drawn board, its gems landed.
        /// </summary>
        private static Game Start(GameType type, long score, string[] rows, float playTime = 0f)
        {
            var save = Game.SavedGame(type, score, rows);
            save.Current.PlayTime = playTime;
            var game = new Game(save);
            // Three seconds pass the splash; a save whose Current holds a game then shows that
            // game in place of the main menu.
            game.Run("wait 3");
            return game;
        }

        /// <summary>
        /// The board as drawn for Game.SavedGame: a letter and its mark a cell, '.' for an empty cell.
        /// </summary>
        private static string[] Drawn(Game game) => game.Board()
            .Select(r => string.Join(" ", Enumerable.Range(0, 8).Select(x => (r[x * 3 + 1] + r[x * 3 + 2].ToString()).Trim())))
            .ToArray();

        /// <summary>
        /// Takes the first "labels: " line; First throws when the screen has none.
        /// </summary>
        private static string Labels(string screen) => screen.Split('\n').First(l => l.StartsWith("labels: "));

        /// <summary>
        /// The score is shown with a space between thousands, "SCORE: 1 234 |", which gives 1234;
        /// the lazy group stops at the first " |".
        /// </summary>
        private static long Score(Game game) => long.Parse(Regex.Match(game.Screen(), @"SCORE: ([\d ]+?) \|").Groups[1].Value.Replace(" ", ""));

        /// <summary>
        /// The time label of a timed mode: seconds played.
        /// </summary>
        private static int Clock(Game game)
        {
            // Reads the first of the two clocks, the one in front of "| / |": "0:45 | / | 1:00"
            // gives 45.
            var match = Regex.Match(game.Screen(), @"(\d+):(\d\d) \| / \|");
            return int.Parse(match.Groups[1].Value) * 60 + int.Parse(match.Groups[2].Value);
        }

        private static string Background(string screen) => Regex.Match(screen, @"background: (\w+)").Groups[1].Value;

        /// <summary>
        /// The cells of column x from row `from` to row `to`, both included, with their marks: rows
        /// 4 to 7 of column 0 can read "W#BYB".
        /// </summary>
        private static string Column(string[] drawn, int x, int from, int to) =>
            string.Concat(Enumerable.Range(from, to - from + 1).Select(y => drawn[y].Split(' ')[x]));

        /// <summary>
        /// Counts characters, so it counts a letter (gem colour) and a mark ('t', 'e') alike.
        /// </summary>
        private static int Count(string[] drawn, char c) => drawn.Sum(r => r.Count(ch => ch == c));

        [Fact]
        public void SwapBySwipeOrTwoTouchesMatchesScoresAndRefillsOrGoesBack()
        {
            using var game = Start(GameType.Classic, 0, TwoMoves);

            // In Still, swapping the Y and R of row 0 makes no line, so the gems move and come
            // back and the board is unchanged.
            var back = game.Run("swipe 0 0 right", "wait 1");
            Assert.Contains("sound MoveGemForward", back);
            Assert.Contains("sound MoveGemBack", back);
            Assert.Equal(TwoMoves, Drawn(game));

            game.Run("touch 2 5");
            // A touch puts '>', the first character of a cell, in front of the touched gem at x 2.
            Assert.Equal('>', game.Board()[5][6]);
            // A second touch on the cell above swaps as `swipe 2 5 up` does: three gems, 200.
            var match = game.Run("touch 2 4", "wait 3");
            Assert.Contains("sound FirstWipe", match);
            Assert.Contains("sound GemFall", match);
            Assert.Equal(200, Score(game));
            var board = Drawn(game);
            Assert.DoesNotContain('.', string.Concat(board));
            // Columns 0 to 2 lost their gem in row 4, so what lay above fell one row: rows 1 to 4
            // now begin as Still's rows 0 to 3.
            Assert.Equal(new[] { "Y R B", "B P Y", "Y R B", "B P Y" }, board.Skip(1).Take(4).Select(r => r.Substring(0, 5)));
            // The B that was in row 4 went down to x 2 in row 5.
            Assert.Equal("B P B R B P Y G", board[5]);

            Assert.Contains("sound FirstWipe", game.Run("swipe 7 5 left", "wait 1"));
            Assert.Equal(400, Score(game));

            // one swap, two lines: each scores as one
            using var two = Start(GameType.Classic, 0, Draw((6, "P B B P Y R B P"), (7, "P B Y R B P Y R")));
            two.Run("swipe 0 5 right", "wait 0.5");
            Assert.Equal(400, Score(two));
        }

        [Fact]
        public void FourMakeAnEffectGemFiveAPrismaticOneAndEffectsFire()
        {
            using (var game = Start(GameType.Classic, 0, Draw(
                (0, "Y R G P Y R B P"), (1, "G G Y G G P Y R"), (4, "O O B O Y R B P"), (5, "B P O R B P Y G"),
                (6, "Y R B P Y R G P"), (7, "B P Y R B P G R"))))
            {
                // The G comes down into row 1 and makes five in a row; the prismatic gem is left
                // at x 0.
                game.Run("swipe 2 0 down", "wait 0.5");
                Assert.Equal("G#", Drawn(game)[1].Substring(0, 2));
                // Moving the O up makes four in row 4, and the fire line is left at x 0.
                game.Run("wait 3", "swipe 2 5 up", "wait 0.5");
                Assert.Equal("O-", Drawn(game)[4].Substring(0, 2));
            }

            using (var game = Start(GameType.Classic, 0, Draw(
                (4, "O- O B P Y R B P"), (5, "B P O R B P Y G"), (6, "Y R B P Y R G P"), (7, "B P Y R B P G R"))))
            {
                var fire = game.Run("swipe 2 5 up", "wait 3");
                Assert.Contains("sound FireLineSound", fire);
                // 1000: 200 for the line, and 200 more for each of the 8 - 3 - 1 = 4 others that
                // the fire line counts in row 4.
                Assert.Equal(200 + (8 - 3 - 1) * 200, Score(game));
                // The fire line takes all of row 4, so every row above it falls one row.
                Assert.Equal(Game.Still.Take(4), Drawn(game).Skip(1).Take(4));
            }
        }

        [Fact]
        public void ScoreToLevelGivesALevelUpAndANewBoardKeepingTheEffectsInClassicAndBlitz()
        {
            var rows = Draw((4, "W W B P Y R B P"), (5, "B P W R B P Y G"), (6, "Y R B P Y R G P"), (7, "B P Ytb R B P- G R"));
            foreach (var type in new[] { GameType.Classic, GameType.Blitz })
            {
                // 9800 and one line of 200 reach 10000, where level 2 starts.
                using var game = Start(type, 9800, rows, 40f);
                var before = game.Screen();
                Assert.Contains("LEVEL: 1", Labels(before));

                // a swap that goes back is still moving when the board comes to rest at the goal
                var levelUp = game.Run("swipe 2 5 up", "wait 1.6", "swipe 6 0 right", "wait 1.4", "screen");
                Assert.Contains("sound LevelUp", levelUp);
                Assert.Contains("LEVEL: 2", Labels(levelUp));
                Assert.Contains("*** LEVEL UP ***", Labels(levelUp));
                Assert.NotEqual(Background(before), Background(levelUp));

                game.Run("wait 5");
                var board = Drawn(game);
                Assert.DoesNotContain('.', string.Concat(board));
                // The effects are dealt again on the new board but not on their old colours: Yb
                // and P- show up as Rb and O- with this seed.
                Assert.Contains(board, r => r.Split(' ').Contains("Rb"));
                Assert.Contains(board, r => r.Split(' ').Contains("O-"));
                if (type == GameType.Blitz)
                {
                    Assert.Equal(1, Count(board, 't'));
                    // In Blitz the clock starts over on the new level: under 5 seconds, after 40
                    // had been played.
                    Assert.True(Clock(game) < 5);
                }
            }
        }

        [Fact]
        public void TimedModesRunTheClockTakeBonusTimeTickAtTheEndAndRunOut()
        {
            using (var game = Start(GameType.Blitz, 0, Draw((4, "Wt W B P Y R B P"), (5, "B P W R B P Y G"), (6, "Y R B P Y R G P"), (7, "B P Y R B P G R")), 45f))
            {
                var screen = game.Screen();
                Assert.Contains("/ | 1:00", screen);
                // The Wt drawn at x 0, row 4 shows as five bonus seconds on that cell.
                Assert.Contains("bonus times: 5 at 0 4\n", screen);
                var start = Clock(game);
                game.Run("swipe 2 5 up", "wait 1");
                // The bonus gives back 5 seconds while the wait spends 1, so the clock goes back
                // by 3 to 4.
                Assert.InRange(Clock(game), start - 4, start - 3);
                Assert.DoesNotContain("5 at 0 4", game.Screen());

                var ticking = game.Run("wait 4", "screen");
                Assert.DoesNotContain("sound Tick", ticking);
                // No tick while enough time is left; ten seconds later, near the 1:00 limit, Tick
                // and Tack sound and the game is still on.
                ticking = game.Run("wait 10", "screen");
                Assert.Contains("sound Tick", ticking);
                Assert.Contains("sound Tack", ticking);
                Assert.Contains("== Playing ==", ticking);

                var end = game.Run("wait 5", "screen");
                Assert.Contains("== GameOver ==", end);
                Assert.Contains("TIME HAS RUN OUT", Labels(end));
            }

            using (var game = Start(GameType.Timed, 0, TwoMoves, 292f))
            {
                // 292 seconds played and 8 waited pass the 5:00 limit; the clock stops at the
                // limit, not over it.
                var end = game.Run("wait 8", "screen");
                Assert.Contains("sound Tick", end);
                Assert.Contains("== GameOver ==", end);
                Assert.Contains("TIME HAS RUN OUT", Labels(end));
                Assert.Contains("5:00 | / | 5:00", end);
            }
        }

        [Fact]
        public void NoMoreMovesGivesANewBoardInRelaxAndEndsClassic()
        {
            foreach (var type in new[] { GameType.Lazy, GameType.Classic })
            {
                using var game = Start(type, 0, Game.Still);
                var screen = game.Run("wait 1", "screen");
                Assert.Contains("NO MORE MOVES", Labels(screen));
                if (type == GameType.Lazy)
                {
                    Assert.Contains("== Playing ==", screen);
                    // Relax deals a new board; Classic keeps the lost board on screen.
                    Assert.NotEqual(Game.Still, Drawn(game));
                }
                else
                {
                    Assert.Contains("== GameOver ==", screen);
                    Assert.Contains("sound LoseSound", screen);
                    Assert.Equal(Game.Still, Drawn(game));
                }
            }
        }

        [Fact]
        public void AHintShowsAfterTheModesDelay()
        {
            using (var game = Start(GameType.Classic, 0, TwoMoves))
            {
                // The Classic hint comes after 12 seconds but within 16, counted from the restore;
                // it shows the gem of the move `swipe 2 5 up`.
                Assert.EndsWith("hint:", game.Run("wait 12", "screen"));
                Assert.EndsWith("hint: 2 5", game.Run("wait 4", "screen"));
                // A swap clears the hint.
                Assert.EndsWith("hint:", game.Run("swipe 2 5 up", "wait 5", "screen"));
            }

            using (var game = Start(GameType.Timed, 0, TwoMoves))
            {
                // Timed gives its hint sooner: after 8 seconds, within 11.
                Assert.EndsWith("hint:", game.Run("wait 8", "screen"));
                Assert.EndsWith("hint: 2 5", game.Run("wait 3", "screen"));
            }
        }

        [Fact]
        public void AComboOfFiveFindsATrophyThatComesBackAsAnEpicGemWhichFiresMoreEffects()
        {
            using (var game = Start(GameType.Classic, 0, Draw((0, "Y R G P Y R B P"), (1, "G G Y G G P Y R"), (5, "B P Y R B P Y G"), (6, "Y R B P Y R G P"), (7, "B P Y R B P G R"))))
            {
                var found = game.Run("swipe 2 0 down", "wait 0.5", "screen", "pause");
                Assert.EndsWith("| YOU HAVE FOUND AN AMETHYST GEM", Labels(found));
                var treasury = game.Saved().TreasuryMatrix;
                Assert.Equal(1, treasury.Sum());
                // The treasury is indexed level * 7 + colour, with colours in the order YRBPWGO.
                // Index 1 is a red gem of the first level, and index 48 (6 * 7 + 6) is orange at
                // the seventh.
                var colour = "YRBPWGO"[Array.IndexOf(treasury, 1) % 7];

                // Quitting and restarting Classic deals a board holding the trophy as its one epic
                // gem, 'e', of that colour.
                game.Run("tap ButtonPauseQuit", "wait 0.5", "tap ButtonPauseQuitYes", "wait 1", "tap ButtonPlay", "wait 1", "tap ButtonClassic", "wait 1", "tap ButtonLoadGameRestart", "wait 3");
                var epic = Drawn(game).SelectMany(r => r.Split(' ')).Where(c => c.EndsWith("e")).ToArray();
                Assert.Equal(new[] { colour + "e" }, epic);

                // A Skillz game gets no epic gem.
                game.Run("pause", "tap ButtonPauseQuit", "wait 0.5", "tap ButtonPauseQuitYes", "wait 1", "skillz Classic", "wait 3");
                Assert.Equal(0, Count(Drawn(game), 'e'));
            }

            // an orange trophy of the rarest level fires four fire lines: its row and three others
            var save = Game.SavedGame(GameType.Classic, 0, Draw((4, "O O B P Y R B P"), (5, "B P O R B P Y G"), (6, "Y R B P Y R G P"), (7, "B P Y R B P G R")));
            // Cell 32 is x 0 in row 4 (4 * 8 + 0), the first O; EpicLevel is left at 0.
            save.Current.Cells[32].IsEpic = true;
            using (var game = new Game(save))
            {
                game.Run("wait 3");
                Assert.Equal('e', game.Mark(0, 4));
                var fire = game.Run("swipe 2 5 up", "wait 0.7");
                Assert.Single(Regex.Matches(fire, "sound FireLineSound"));
                // 5800: 200 for the line, and 200 for each of the 4 * 8 - 3 - 1 = 28 others taken
                // by the four fire lines.
                Assert.Equal(200 + (4 * 8 - 3 - 1) * 200, Score(game));
            }
        }

        [Fact]
        public void LinesAreFoundUpToTheEdgesAndPrismaticGemsTakeNoPartInThem()
        {
            var rows = Draw(
                (0, "G R B P Y R B P"), (1, "G P Y R B P Y R"), (2, "Y G B P Y R B P"), (4, "W# W B P Y R B P"),
                (5, "B P W R B P Y R"), (6, "Y R B P Y R B O"), (7, "B P Y R B O O R"));
            using var game = Start(GameType.Classic, 0, rows);

            // W# W W is no line, because the prismatic gem does not count as a W, so the swap goes
            // back.
            var back = game.Run("swipe 2 5 up", "wait 1");
            Assert.Contains("sound MoveGemBack", back);
            Assert.Equal(rows, Drawn(game));
            // A swipe off the board edge moves nothing at all, not even a swap that goes back.
            Assert.DoesNotContain("MoveGemForward", game.Run("swipe 7 7 right", "swipe 0 0 up", "wait 1"));

            // The G from x 1 moves to x 0 and makes G G G in rows 0 to 2 of column 0, at the top
            // edge.
            Assert.Contains("sound FirstWipe", game.Run("swipe 1 2 left", "wait 3"));
            Assert.Equal(200, Score(game));
            // Rows below that line are untouched.
            Assert.Equal("W#BYB", Column(Drawn(game), 0, 4, 7));

            // The O moves down to x 7 in row 7 and makes O O O at the right edge of the bottom
            // row.
            Assert.Contains("sound FirstWipe", game.Run("swipe 7 6 down", "wait 3"));
            Assert.Equal(400, Score(game));
            Assert.Equal("RBR", Drawn(game)[7].Replace(" ", "").Substring(5));
        }

        [Fact]
        public void AComboOfFourAtTheEdgeOrWhoseFirstGemHoldsAnEffectMakesAnEffectGemOfItsColour()
        {
            using (var game = Start(GameType.Classic, 0, Draw((0, "Y R B P Y R B Y"), (2, "Y R B P Y R B Y"), (3, "B P Y R B P Y Y"))))
            {
                // The Y moved to x 7 makes four in rows 0 to 3 of column 7. It is paid 200, as a
                // line, and leaves its effect gem in the lowest cell.
                game.Run("swipe 6 1 right", "wait 3");
                Assert.Equal("Y+", Drawn(game)[3].Split(' ')[7]);
                Assert.Equal(200, Score(game));
            }

            // the fire line on top fires, the next orange gem makes the combo, paid as a four
            using (var game = Start(GameType.Classic, 0, Draw((3, "O- P Y R B P Y R"), (4, "O R B P Y R B P"), (5, "B O Y R B P Y R"), (6, "O R B P Y R B P"))))
            {
                Assert.Contains("sound FireLineSound", game.Run("swipe 1 5 left", "wait 3"));
                var board = Drawn(game);
                Assert.Equal(1, board.Sum(r => r.Split(' ').Count(c => c == "O-")));
                Assert.Equal("O-", board[6].Split(' ')[0]);
                Assert.Equal(1800, Score(game));
            }

            // the four's other gems all hold effects: the plain gem takes the effect, unpaid, the three others score as a line
            using (var game = Start(GameType.Classic, 0, Draw((4, "B B- Y B- R R B P"), (5, "Y P B- R B P Y R"))))
            {
                // Only 0.1 second is waited, so the result of the swap alone is seen.
                game.Run("swipe 2 5 up", "wait 0.1");
                Assert.Equal("B|", Drawn(game)[4].Split(' ')[0]);
                Assert.Equal(200, Score(game));
            }
        }

        [Fact]
        public void APrismaticGemSwappedTakesEveryGemOfTheOtherColourEffectGemsIncluded()
        {
            using var game = Start(GameType.Classic, 0, Draw((0, "O- R B P Y R B P"), (3, "B P Y W# O P Y R"), (6, "Y R B P Y R O P")));
            // This touch selects the W# at x 3; the next touch, on the O beside it, swaps them.
            game.Run("touch 3 3");
            var hyper = game.Run("touch 4 3", "wait 0.3");
            Assert.Contains("sound PrismaticSound", hyper);
            Assert.Contains("sound FireLineSound", hyper + game.Run("wait 0.3"));
            // the fire line fired counts as the second match of the move: both scores are doubled
            Assert.Equal((4 - 1) * 200 + (7 - 1) * 200, Score(game));
            // Every orange gem is gone, the O- in row 0 included.
            Assert.Equal(0, Count(Drawn(game), 'O'));
        }

        [Fact]
        public void TheSaveCountsSwapsThatStand()
        {
            var save = Game.SavedGame(GameType.Classic, 0, Draw(
                (4, "W W B P Y R B P"), (5, "B P W R B P Y R"), (7, "B P Y R B P W# R")));
            // The swaps end at 7 from 5. The swap that goes back, the touch that selects and then
            // clears, and the swipe off the edge add none. The line and the prismatic swap add one
            // each.
            save.Current.Swaps = 5;
            using var game = new Game(save);
            game.Run("wait 3", "swipe 0 0 right", "wait 1", "touch 0 1", "touch 0 1", "swipe 7 7 right", "wait 0.5");
            // Pausing writes the save that Saved reads.
            game.Run("swipe 2 5 up", "wait 3", "swipe 6 7 right", "wait 3", "pause");
            Assert.Equal(7, game.Saved().Current.Swaps);
        }

        [Fact]
        public void GemsFallIntoHolesAndNewOnesDropInFromTheTop()
        {
            var rows = Draw((0, "Y . B P Y R B P"), (1, "B . Y R B P Y R"), (3, "B P Y R B P . R"), (4, "Y R B P Y R . P"), (5, "B P Y . B P Y R"));
            var save = Game.SavedGame(GameType.Classic, 0, Game.Still);
            foreach (var (x, y) in new[] { (1, 0), (1, 1), (6, 3), (6, 4), (3, 5) })
            {
                // A default cell is an empty one, shown as '.'; Cells is row-major, y * 8 + x.
                save.Current.Cells[y * 8 + x] = default;
            }

            using var game = new Game(save);
            Assert.Contains("== MainMenu ==", game.Run("wait 3", "screen"));
            // After only 0.2 second the holes are still there.
            game.Run("tap ButtonPlay", "wait 1", "tap ButtonClassic", "wait 1", "tap ButtonLoadGamePlay", "wait 0.2");
            Assert.Equal(rows, Drawn(game));

            Assert.Contains("sound GemFall", game.Run("wait 3"));
            var board = Drawn(game);
            Assert.DoesNotContain('.', string.Concat(board));
            // Column 3 fell one row into its hole at row 5, and column 6 fell two rows into rows 3
            // and 4.
            Assert.Equal("PRPRP", Column(board, 3, 1, 5));
            Assert.Equal("BYB", Column(board, 6, 2, 4));
            Assert.Equal(Game.Still.Skip(6), board.Skip(6));
        }

        [Fact]
        public void AReshuffleWithoutMovesKeepsTheEffectsAndBonusTimes()
        {
            var rows = Draw((2, "Y R Bt P Y R B P"), (4, "Y R B P Yb R B P"), (6, "Y R B P- Y R B P"), (7, "B P Y R B P Yt R"));
            // Timed deals a new board when there is no move, as Relax does.
            using var game = Start(GameType.Timed, 0, rows, 100f);
            Assert.Contains("NO MORE MOVES", Labels(game.Run("wait 1", "screen")));
            Assert.NotEqual(rows, Drawn(game));
            game.Run("pause");
            var saved = game.Saved().Current;
            Assert.Equal(GameType.Timed, saved.GameType);
            // The reshuffle keeps the two effects and the two bonus times, though they are now on
            // other colours. The effect and bonus-time counts stay empty.
            Assert.Equal(new[] { (CellType.Red, EffectType.Blast9), (CellType.Orange, EffectType.FireLine) },
                saved.Cells.Where(c => c.EffectType != EffectType.None).Select(c => (c.CellType, c.EffectType)).OrderBy(c => c.EffectType));
            Assert.Equal(new[] { 5, 5 }, saved.Cells.Where(c => c.AdditionalTime > 0).Select(c => c.AdditionalTime));
            Assert.Empty(saved.EffectCount);
            Assert.Empty(saved.AdditionalTimeCount);
            Assert.InRange(saved.PlayTime, 101f, 103f);
        }

        [Fact]
        public void ARestoredBoardIsTheSavedOne()
        {
            var rows = Draw((2, "Y R Bt P Y R B P"), (4, "Y R B P Yb R B P"), (6, "Y R B P- Y R W# P"), (7, "B P Y R B P Yt R"));
            var save = Game.SavedGame(GameType.Classic, 1234, rows);
            // Cell 28 is x 4 in row 3; an epic gem is drawn with the mark 'e'.
            save.Current.Cells[3 * 8 + 4].IsEpic = true;
            save.Current.Cells[3 * 8 + 4].EpicLevel = 2;
            save.Current.Swaps = 9;
            using var game = new Game(save);
            game.Run("wait 3");
            rows[3] = "B P Y R Be P Y R";
            Assert.Equal(rows, Drawn(game));
            Assert.Equal(1234, Score(game));

            game.Run("pause");
            var saved = game.Saved().Current;
            Assert.Equal(9, saved.Swaps);
            // EpicLevel is compared only where IsEpic is set.
            Assert.Equal(save.Current.Cells.Select(c => (c.CellType, c.EffectType, c.AdditionalTime, c.IsEpic, c.IsEpic ? c.EpicLevel : -1)),
                saved.Cells.Select(c => (c.CellType, c.EffectType, c.AdditionalTime, c.IsEpic, c.IsEpic ? c.EpicLevel : -1)));
        }
    }
}

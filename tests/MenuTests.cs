/*
 * Tests that play the game through the Game harness by typed commands (tap, wait, screen, back,
 * pause, resume, skillz, swipe) and check both the printed screens and the save file read back
 * with Game.Saved. Each test builds its own Game inside a using, so its temporary save folder is
 * deleted at the end. Some tests start from a save made by Game.SavedGame, or by SavedOnly, which
 * drops the current game. The helpers State, Clock and Letters pull the screen header, the timer
 * text and the board letters out of the output, so that printed boards and saved cells can be
 * compared letter for letter.
 */
using System.Linq;
using System.Text.RegularExpressions;
using GameModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The menus: start, options, new games, pause, saved games, game over, scores, the back key, Skillz games.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// A board with many moves.
        /// </summary>
        private static readonly string[] Playable =
            {
                "B O Y G P R P B", "Y O Y P G G B Y", "R Y G R P O O W", "Y Y W O G P G R",
                "R O W O W G W R", "W B G Y P Y Y G", "R Y G W W G O R", "Y P Y O B B R B"
            };

        [Fact]
        public void StartShowsTheSplashThenTheMainMenu()
        {
            using var game = new Game();

            // The waits add up: the splash is still shown after 1.9 s and the main menu after 3.0
            // s in total, the same 3 s that ToMainMenu waits.
            Assert.Equal("== Splash ==", State(game.Run("wait 1.9", "screen")));
            var menu = game.Run("wait 1.1", "screen");
            Assert.Contains("music Music", menu);
            Assert.Contains("== MainMenu ==", menu);
            Assert.Contains("| JEWELIFE | RATE | NO MUSIC | NO SOUND | HINTS", menu);
            Assert.Contains("ButtonPlay ButtonScores ButtonBilling ButtonRateMainMenu", menu);
            Assert.Contains("toggles: OptionMusic [ ] OptionSound [ ] OptionHints [x]", menu);
        }

        [Fact]
        public void StartRestoresAnUnfinishedGameInsteadOfTheMenu()
        {
            // SavedGame sets Current, so the start goes straight into that game; the score 1234 is
            // printed as "1 234".
            using var game = new Game(Game.SavedGame(GameType.Blitz, 1234, Playable));

            var screen = game.ToMainMenu();

            Assert.Equal("== Playing ==", State(screen));
            Assert.Contains("SCORE: 1 234 | MODE: BLITZ", screen);
            Assert.Equal(Letters(Playable), Letters(game.Board()));
        }

        [Fact]
        public void OptionsAreSavedAndTakeEffect()
        {
            using var game = new Game();
            game.ToMainMenu();

            // The options start as the first test shows (music and sound unchecked, hints
            // checked), so one tap each flips all three; the save's false flags show that a
            // checked music or sound box means off.
            var toggled = game.Run("tap OptionMusic", "tap OptionSound", "tap OptionHints", "screen");

            Assert.Contains("music stopped", toggled);
            Assert.Contains("toggles: OptionMusic [x] OptionSound [x] OptionHints [ ]", toggled);
            var saved = game.Saved();
            Assert.Equal((false, false, false), (saved.MusicOn, saved.SoundOn, saved.HintsOn));
            // The two outputs are joined so that one assertion can check for "sound " lines across
            // both; EndsWith("hint:") requires the last line printed by "screen" to be an empty
            // hint.
            var played = game.NewGame("ButtonClassic") + game.Run("wait 20", "screen");
            Assert.DoesNotContain("sound ", played);
            Assert.Contains("music: off", played);
            Assert.EndsWith("hint:", played);
        }

        [Fact]
        public void NewGameOfEachModeAndBackToTheMenu()
        {
            using var game = new Game();
            game.ToMainMenu();

            Assert.Equal("== MainMenu ==", State(game.Run("tap ButtonPlay", "wait 1", "tap ButtonGameTypeBack", "wait 1", "screen")));
            foreach (var (button, mode) in new[] { ("ButtonRelax", "RELAXING"), ("ButtonClassic", "CLASSIC"), ("ButtonBlitz", "BLITZ"), ("ButtonTimed", "TIMED") })
            {
                var screen = game.NewGame(button);
                Assert.Equal("== Playing ==", State(screen));
                Assert.Contains("SCORE: 0 | MODE: " + mode, screen);
                // Clock returns "" when no timer text matches, so only Blitz and Timed may show a
                // clock.
                Assert.Equal(mode == "BLITZ" || mode == "TIMED", Clock(screen) != "");
                Assert.Contains("board:", screen);
                // Each round is quit through the pause menu with confirmation, so afterwards the
                // save holds one game per mode, with Relax stored as GameType.Lazy.
                Assert.Equal("== MainMenu ==", State(game.Run("tap ButtonPause", "tap ButtonPauseQuit", "tap ButtonPauseQuitYes", "wait 1", "screen")));
            }

            var saved = game.Saved();
            // Both sides are ordered so that the dictionary's key order does not matter.
            Assert.Equal(new[] { GameType.Classic, GameType.Timed, GameType.Blitz, GameType.Lazy }.OrderBy(t => t), saved.SavedGames.Keys.OrderBy(t => t));
        }

        [Fact]
        public void PauseResumeAndQuitWithConfirmKeepTheGame()
        {
            using var game = new Game(Game.SavedGame(GameType.Blitz, 1234, Playable));

            // After 5 s of waiting, the save read after the pause must hold only 2.5 to 3.5 s of
            // play time, so not all of the first seconds count as play.
            var paused = game.Run("wait 5", "pause", "screen");
            Assert.Equal("== Paused ==", State(paused));
            Assert.DoesNotContain("board:", paused);
            Assert.InRange(game.Saved().SavedGames[GameType.Blitz].PlayTime, 2.5f, 3.5f);
            Assert.Matches(@"^0:0\d \| / \| 1:00$", Clock(paused));
            // The "resume" command alone leaves the clock unchanged over 2 s; play goes on only
            // after the ButtonPauseResume tap on the next line.
            Assert.Equal(Clock(paused), Clock(game.Run("resume", "wait 2", "screen")));
            Assert.Equal("== Playing ==", State(game.Run("tap ButtonPauseResume", "wait 1", "screen")));
            // The rate button is still offered because nothing has been rated yet (compare
            // AfterARateThePauseMenuHasNoRateButton).
            Assert.Contains("buttons: ButtonPauseResume ButtonPauseQuit ButtonRatePause", game.Run("tap ButtonPause", "screen"));
            var confirm = game.Run("tap ButtonPauseQuit", "wait 0.5", "screen");
            Assert.Contains("QUIT THE GAME? | * Your progress will be saved.", confirm);
            Assert.Contains("buttons: ButtonPauseQuitYes ButtonPauseQuitNo", confirm);
            Assert.Equal("== Paused ==", State(game.Run("tap ButtonPauseQuitNo", "screen")));
            Assert.Equal("== MainMenu ==", State(game.Run("tap ButtonPauseQuit", "tap ButtonPauseQuitYes", "wait 1", "screen")));

            var saved = game.Saved();
            Assert.Equal(GameType.None, saved.Current.GameType);
            var blitz = saved.SavedGames[GameType.Blitz];
            Assert.Equal(1234, blitz.Score);
            // One more second than at the pause: the "wait 1" after ButtonPauseResume counted as
            // play.
            Assert.InRange(blitz.PlayTime, 3.5f, 4.5f);
            Assert.Equal(Letters(Playable), Letters(blitz.Cells));
        }

        [Fact]
        public void SavedGameOfAModeCanBeContinuedRestartedOrLeft()
        {
            // SavedOnly clears Current, so the start shows the menu and the saved game turns up
            // only when its mode is picked.
            using var game = new Game(SavedOnly(GameType.Timed, 1234, Playable));
            game.ToMainMenu();

            var found = game.NewGame("ButtonTimed");
            Assert.Equal("== LoadGame ==", State(found));
            Assert.Contains("SAVED GAME FOUND | MODE: TIMED", found);
            Assert.Contains("buttons: ButtonLoadGamePlay ButtonLoadGameRestart ButtonLoadGameBack", found);
            Assert.Equal("== SelectGameType ==", State(game.Run("tap ButtonLoadGameBack", "wait 1", "screen")));

            Assert.Contains("SCORE: 1 234 | MODE: TIMED", game.Run("tap ButtonTimed", "wait 1", "tap ButtonLoadGamePlay", "wait 1", "screen"));
            Assert.Equal(Letters(Playable), Letters(game.Board()));

            game.Run("tap ButtonPause", "tap ButtonPauseQuit", "tap ButtonPauseQuitYes", "wait 1");
            var restarted = game.Run("tap ButtonPlay", "wait 1", "tap ButtonTimed", "wait 1", "tap ButtonLoadGameRestart", "wait 1", "screen");
            Assert.Contains("SCORE: 0 | MODE: TIMED", restarted);
            // A restart deals a different board and writes a score of 0 over the saved Timed game.
            Assert.NotEqual(Letters(Playable), Letters(game.Board()));
            Assert.Equal(0, game.Saved().SavedGames[GameType.Timed].Score);
        }

        /// <summary>
        /// The game over screen has no Facebook button (OnLose hides it).
        /// </summary>
        [Fact]
        public void GameOverKeepsTheScoreAndOffersRetry()
        {
            // Game.Still has no moves, so the loaded Classic game ends within the 5 s wait and its
            // 5000 points go into the Classic score table.
            using var game = new Game(SavedOnly(GameType.Classic, 5000, Game.Still));
            game.ToMainMenu();

            var over = game.Run("tap ButtonPlay", "wait 1", "tap ButtonClassic", "wait 1", "tap ButtonLoadGamePlay", "wait 5", "screen");

            Assert.Equal("== GameOver ==", State(over));
            Assert.Contains("SCORE: 5 000 | MODE: CLASSIC", over);
            Assert.Contains("GAME OVER | NO MORE MOVES", over);
            // The trailing "\n" requires the button list to end after ButtonGameOverMenu, with no
            // further button on that line.
            Assert.Contains("buttons: ButtonGameOverRetry ButtonGameOverMenu\n", over);
            // Single() fails unless the table holds exactly one row.
            Assert.Equal(5000, game.Saved().Scores[GameType.Classic].Rows.Single().Score);

            // Retry writes a fresh game with score 0 over the saved Classic game, while the score
            // row stays.
            var retry = game.Run("tap ButtonGameOverRetry", "wait 1", "screen");
            Assert.Equal("== Playing ==", State(retry));
            Assert.Contains("SCORE: 0 | MODE: CLASSIC", retry);
            var saved = game.Saved();
            Assert.Equal(0, saved.SavedGames[GameType.Classic].Score);
            Assert.Equal(5000, saved.Scores[GameType.Classic].Rows.Single().Score);
        }

        [Fact]
        public void ScoresScreenShowsTheTopTenOfEachModeAndTheTreasury()
        {
            var save = new PlayerModel(true);
            for (var i = 1; i <= 11; i++)
            {
                // Eleven games scoring 1000 to 11000 go through SetupMax; the Classic list shows
                // ten, from 11 000 down to 2 000, so the 1 000 game drops out.
                save.Scores[GameType.Classic].SetupMax(new GameData { GameId = i, GameVersionCode = 1, Score = i * 1000, Level = i });
            }

            save.Scores[GameType.Timed].SetupMax(new GameData { GameId = 20, GameVersionCode = 1, Score = 700, Swaps = 12 });
            // The assertions pair index 1 with "RED 2" in the Diamond row, and paid index 48 with
            // the "*" after ORA in the Quartz row.
            save.TreasuryMatrix[1] = 2;
            save.PaidTreasuryMatrix[48] = true;
            using var game = new Game(save);
            game.ToMainMenu();

            var scores = game.Run("tap ButtonScores", "wait 1", "screen");
            Assert.Equal("== Scores ==", State(scores));
            Assert.Contains("buttons: ButtonScoresLazy ButtonScoresClassic ButtonScoresTimed ButtonScoresBlitz ButtonScoresBack", scores);
            Assert.Contains("MODE: RELAXING | DIAMOND   YEL 0  RED 2  BLU 0", scores);
            Assert.Contains("QUARTZ    YEL 0  RED 0  BLU 0  PUR 0  GRY 0  GRN 0  ORA 0*", scores);
            var classic = game.Run("tap ButtonScoresClassic", "screen");
            Assert.Contains("MODE: CLASSIC | 1. 11 000  LEVEL 11 | 2. 10 000  LEVEL 10 |", classic);
            Assert.Contains("| 10. 2 000  LEVEL 2 | DIAMOND", classic);
            Assert.Contains("MODE: TIMED | 1. 700  12 SWAPS | DIAMOND", game.Run("tap ButtonScoresTimed", "screen"));
            Assert.Contains("MODE: BLITZ | DIAMOND", game.Run("tap ButtonScoresBlitz", "screen"));

            Assert.Equal("== MainMenu ==", State(game.Run("tap ButtonScoresBack", "wait 1", "screen")));
            // The mode last viewed is saved as ScoresGameType, so reopening the scores shows Blitz
            // again.
            Assert.Equal((int)GameType.Blitz, game.Saved().ScoresGameType);
            Assert.Contains("MODE: BLITZ", game.Run("tap ButtonScores", "wait 1", "screen"));
        }

        [Fact]
        public void BackKeyLeavesEveryScreenAndQuitsFromTheMainMenu()
        {
            using var game = new Game(SavedOnly(GameType.Classic, 5000, Game.Still));

            // Back on the splash does nothing, and the splash still ends on time.
            Assert.Equal("== Splash ==", State(game.Run("back", "screen")));
            game.Run("wait 3");
            foreach (var screen in new[] { "ButtonScores", "ButtonBilling", "ButtonPlay" })
            {
                Assert.Equal("== MainMenu ==", State(game.Run("tap " + screen, "wait 1", "back", "wait 1", "screen")));
            }

            // Back from LoadGame returns to the mode choice, not to the main menu.
            Assert.Equal("== SelectGameType ==", State(game.Run("tap ButtonPlay", "wait 1", "tap ButtonClassic", "wait 1", "back", "wait 1", "screen")));
            // Back during play pauses the game; a second back opens the quit confirmation.
            Assert.Equal("== Paused ==", State(game.Run("tap ButtonClassic", "wait 1", "tap ButtonLoadGamePlay", "back", "screen")));
            Assert.Equal("== PausedQuitConfirm ==", State(game.Run("back", "screen")));
            // No, then Resume, brings play back on the Still board, which ends within 5 s.
            Assert.Equal("== GameOver ==", State(game.Run("tap ButtonPauseQuitNo", "tap ButtonPauseResume", "wait 5", "screen")));
            Assert.Equal("== MainMenu ==", State(game.Run("back", "wait 1", "screen")));
            // Back on the main menu quits, which is printed as "application quit".
            Assert.Contains("application quit", game.Run("back"));
        }

        [Fact]
        public void SkillzGameIsNotSavedHasNoRetryAndShowsTheSkillzLabel()
        {
            using var game = new Game();
            game.ToMainMenu();
            game.Run("tap OptionMusic");

            // "skillz Classic" starts a Skillz game straight from the menu; with the fixed seed 7,
            // one swipe scores 200.
            Assert.Contains("SCORE: 200 | MODE: CLASSIC", game.Run("skillz Classic", "wait 1", "swipe 4 1 down", "wait 2", "screen"));
            Assert.Contains("QUIT THE GAME? | You will lose your SKILLZ game!", game.Run("tap ButtonPause", "tap ButtonPauseQuit", "screen"));
            Assert.Equal("== MainMenu ==", State(game.Run("tap ButtonPauseQuitYes", "wait 1", "screen")));

            // Blitz lasts 1:00 (see the clock in the pause test), so 62 s ends it on time.
            var over = game.Run("skillz Blitz", "wait 62", "screen");
            Assert.Equal("== GameOver ==", State(over));
            Assert.Contains("GAME OVER | TIME HAS RUN OUT | SKILLZ TOURNAMENT GAME SUBMITTED", over);
            Assert.Contains("buttons: ButtonGameOverMenu\n", over);
            Assert.DoesNotContain("google play:", over);
            Assert.Equal("== MainMenu ==", State(game.Run("tap ButtonGameOverMenu", "wait 1", "screen")));

            var saved = game.Saved();
            // Skillz games leave neither a saved game nor any score row.
            Assert.Empty(saved.SavedGames);
            Assert.All(saved.Scores.Values, s => Assert.Empty(s.Rows));
        }

        [Fact]
        public void OptionsAreReadBackFromTheSaveOnTheNextStart()
        {
            using var first = new Game();
            first.ToMainMenu();
            first.Run("tap OptionMusic", "tap OptionSound", "tap OptionHints");

            // The first run's save is handed to a second Game, which writes it into its own folder
            // before starting.
            using var next = new Game(first.Saved());
            var menu = next.ToMainMenu();

            Assert.Contains("toggles: OptionMusic [x] OptionSound [x] OptionHints [ ]", menu);
            // With music off in the save, the "music Music" line of a normal start never appears.
            Assert.DoesNotContain("music Music", menu);
            Assert.DoesNotContain("sound ", menu);
            Assert.Contains("music: off", menu);
        }

        [Fact]
        public void TapsInTheWrongStateAreIgnored()
        {
            using var game = new Game();
            game.ToMainMenu();

            Assert.Equal("== MainMenu ==", State(game.Run("pause", "screen")));
            // Once ButtonPlay starts the slide to the mode choice, the Scores and Billing taps
            // made before the wait have no effect.
            var sliding = game.Run("tap ButtonPlay", "tap ButtonScores", "tap ButtonBilling", "wait 1", "screen");
            Assert.Equal("== SelectGameType ==", State(sliding));
            Assert.DoesNotContain("billing: requestItems", sliding);
            game.Run("tap ButtonClassic", "wait 2");
            var board = Letters(game.Board());

            // A skillz command during play is ignored: the mode stays Classic and the board is
            // unchanged.
            Assert.Contains("MODE: CLASSIC", game.Run("skillz Blitz", "wait 1", "screen"));
            Assert.Equal(board, Letters(game.Board()));
        }

        [Fact]
        public void GameOverStaysInTheBackgroundAndItsMenuRemovesTheSavedGame()
        {
            using var game = new Game(Game.SavedGame(GameType.Classic, 5000, Game.Still));

            // SavedGame keeps Current, so the Classic game on the Still board is restored at start
            // and lost within 6 s; pause and resume leave the game-over screen in place.
            Assert.Equal("== GameOver ==", State(game.Run("wait 6", "screen")));
            Assert.Equal("== GameOver ==", State(game.Run("pause", "resume", "screen")));
            Assert.Equal("== MainMenu ==", State(game.Run("tap ButtonGameOverMenu", "wait 1", "screen")));

            var saved = game.Saved();
            // The game-over menu button deletes the saved Classic game and clears Current, so the
            // next Classic game starts new without the LoadGame screen.
            Assert.False(saved.SavedGames.ContainsKey(GameType.Classic));
            Assert.Equal(GameType.None, saved.Current.GameType);
            Assert.Contains("SCORE: 0 | MODE: CLASSIC", game.NewGame("ButtonClassic"));
        }

        [Fact]
        public void AfterARateThePauseMenuHasNoRateButton()
        {
            using var game = new Game();
            game.ToMainMenu();

            game.Run("tap ButtonRateMainMenu");
            game.NewGame("ButtonClassic");
            // After a rate from the main menu, the trailing "\n" requires the pause buttons to end
            // at ButtonPauseQuit.
            Assert.Contains("buttons: ButtonPauseResume ButtonPauseQuit\n", game.Run("tap ButtonPause", "screen"));
        }

        private static PlayerModel SavedOnly(GameType type, long score, params string[] rows)
        {
            var model = Game.SavedGame(type, score, rows);
            model.Current = null;
            return model;
        }

        /// <summary>
        /// The last "== " header wins, so output holding several screens reports the newest one.
        /// </summary>
        private static string State(string output) => output.Split('\n').Last(l => l.StartsWith("== "));

        /// <summary>
        /// Matches "m:ss | / | m:ss" and returns "" when the screen has no clock.
        /// </summary>
        private static string Clock(string screen) => Regex.Match(screen, @"\d+:\d\d \| / \| \d+:\d\d").Value;

        /// <summary>
        /// A 24-character row is a screen row (three characters per cell, letter at x*3+1, next to
        /// the mark that Game.Mark reads at x*3+2); any other row is a template row with its spaces
        /// removed.
        /// </summary>
        private static string Letters(string[] rows) => string.Concat(rows.Select(r => r.Length == 24 ? string.Concat(Enumerable.Range(0, 8).Select(x => r[x * 3 + 1])) : r.Replace(" ", "")));

        /// <summary>
        /// Indexes the string by the CellType value, so value 0 gives '?' and value 1 gives 'Y',
        /// matching the screen letters.
        /// </summary>
        private static string Letters(SerializedCell[] cells) => string.Concat(cells.Select(c => "?YRBPWGO"[(int)c.CellType]));
    }
}

/*
 * Drives the whole game through the Game test host, using tap, wait, swipe and screen commands,
 * and checks what it reports to rating, billing, the ad banner, Google Play and Facebook, plus the
 * menu background, falling gems and FPS counter. The assertions read the text output: a screen
 * dump begins with "== Name ==", and each service writes its own prefixed lines. Saves are built
 * beforehand, mostly with Waiting, and read back with Saved() so that a second Game started from
 * them tests what carries over to the next start.
 */
using System.Linq;
using GameModel;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The online services and the menu's surroundings: rating, billing, the ad banner, Google Play, Facebook,
    /// the background, the falling gems and the FPS counter.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// A board whose only move is `swipe 2 4 up` (three gray gems in row 3).
        /// </summary>
        private static readonly string[] OneMoveBoard =
            {
                "Y R B P Y R B P", "B P Y R B P Y R", "Y R B P Y R B P", "W W Y P W R B P",
                "B P W R B P Y R", "B P Y R B P Y R", "Y R B P Y R B P", "B P Y R B P Y R"
            };

        /// <summary>
        /// A save whose unfinished game waits in the saved games (the game offers it on its mode's button) while the
        /// game starts in the main menu.
        /// </summary>
        private static PlayerModel Waiting(GameType type, long score, string[] rows, PlayerModel model = null)
        {
            // The save comes from Game.SavedGame; when no model is passed, that save becomes the
            // model itself.
            var save = Game.SavedGame(type, score, rows);
            model ??= save;
            // The unfinished game is filed under its type, and Current is replaced by a game of
            // type None so that the start is the main menu and not the game.
            model.SavedGames[type] = save.Current;
            model.Current = model.NewGame(GameType.None);
            return model;
        }

        /// <summary>
        /// From the main menu, the saved game of the mode behind the button played on until it is lost.
        /// </summary>
        private static string PlaySavedGameToTheEnd(Game game, string button)
        {
            // Opens the mode list, picks the mode, loads its saved game and waits 2.5 seconds,
            // then dumps the screen to check how the game ended.
            return game.Run("tap ButtonPlay", "wait 1", "tap " + button, "wait 0.6", "tap ButtonLoadGamePlay", "wait 2.5", "screen");
        }

        /// <summary>
        /// Cuts the output at the start of the last screen dump; with no "== " in it, LastIndexOf
        /// gives -1 and Substring throws.
        /// </summary>
        private static string LastScreen(string output) => output.Substring(output.LastIndexOf("== "));

        /// <summary>
        /// Takes the single background line of the last screen and keeps only the part before the
        /// first ';' as the value to compare.
        /// </summary>
        private static string Background(string output) => LastScreen(output).Split('\n').Single(l => l.StartsWith("background:")).Split(';')[0];

        /// <summary>
        /// Keeps only the Google Play lines in order; with none it returns an empty string, which
        /// some assertions expect.
        /// </summary>
        private static string GoogleLines(string output) => string.Join("\n", output.Split('\n').Where(l => l.StartsWith("google play:")));

        [Fact]
        public void RateOpensTheStorePageSavesTheVoteAndUnlocksTheAchievement()
        {
            using var game = new Game();
            // Signs in to Google Play first, so that rating can also send the achievement.
            game.Run("wait 3", "tap ButtonLoginGoogle", "wait 0.5");

            var output = game.Run("tap ButtonRateMainMenu");

            Assert.Contains("url market://details?id=com.RalmeNo.JeweLife", output);
            Assert.Contains("google play: unlockAchievement ACHIEVEMENT_ID_RATE", output);
            Assert.True(game.Saved().HasVoted);
        }

        [Fact]
        public void BillingScreenShowsUnpaidItemsRefusesPurchasesAndFillsTheTreasuryWhenOwned()
        {
            using var game = new Game();
            game.ToMainMenu();

            // Opening the billing screen asks for both items, and both show a price while neither
            // is owned.
            var screen = game.Run("tap ButtonBilling", "wait 0.6", "screen");
            Assert.Contains("billing: requestItems turn_off_ads,fill_treasury", screen);
            Assert.Contains("TURN OFF ADS | BUY 0.99$ | FILL THE TREASURY | BUY 3.99$", screen);

            // Both purchases are refused, so the banner stays and both prices are still shown.
            var refused = game.Run("tap ButtonBuyAds", "tap ButtonBuyTreasury", "wait 0.1", "screen");
            Assert.Contains("billing: buyItem turn_off_ads -> not paid", refused);
            Assert.Contains("billing: buyItem fill_treasury -> not paid", refused);
            Assert.Contains("[ advertisement ] | TURN OFF ADS | BUY 0.99$ | FILL THE TREASURY | BUY 3.99$", refused);
            Assert.StartsWith("== MainMenu ==", LastScreen(game.Run("tap ButtonBillingBack", "wait 0.6", "screen")));
            var saved = game.Saved();
            Assert.DoesNotContain(true, saved.PaidTreasuryMatrix);
            // Nothing bought leaves the paid treasury slots false and Code1 to Code3 at zero.
            Assert.Equal(new[] { 0, 0, 0 }, new[] { saved.Code1, saved.Code2, saved.Code3 });

            // Once the treasury item is marked as owned, reopening the billing screen shows it
            // complete and sets every paid treasury slot.
            JavaBillingController.MarkOwnedForTest("fill_treasury");
            screen = game.Run("tap ButtonBilling", "wait 0.6", "screen", "tap ButtonBillingBack", "wait 0.6");
            Assert.Contains("BUY 0.99$ | FILL THE TREASURY | COMPLETE", screen);
            Assert.All(game.Saved().PaidTreasuryMatrix, Assert.True);
        }

        [Fact]
        public void AdBannerIsShownUntilAdsAreBoughtAndStaysHiddenAtTheNextStart()
        {
            PlayerModel saved;
            using (var game = new Game())
            {
                Assert.Contains("[ advertisement ]", game.ToMainMenu());
                // The ads item is marked as owned while the game runs, and opening the billing
                // screen applies it at once.
                JavaBillingController.MarkOwnedForTest("turn_off_ads");
                var screen = game.Run("tap ButtonBilling", "wait 0.6", "screen", "tap ButtonBillingBack", "wait 0.6", "screen");
                Assert.Contains("TURN OFF ADS | COMPLETE", screen);
                Assert.DoesNotContain("[ advertisement ]", screen);
                saved = game.Saved();
            }

            // After the ads purchase the save holds 7, 8 and 2 in Code1 to Code3, and a Game
            // started from it shows no banner in the menu or in a classic game.
            Assert.Equal(new[] { 7, 8, 2 }, new[] { saved.Code1, saved.Code2, saved.Code3 });
            using var next = new Game(saved);
            Assert.DoesNotContain("[ advertisement ]", next.ToMainMenu());
            Assert.DoesNotContain("[ advertisement ]", next.NewGame("ButtonClassic"));
        }

        [Fact]
        public void GooglePlaySignsInShowsAchievementsAndLeaderboardsAndSignsInByItselfAtTheNextStartUntilSignedOut()
        {
            PlayerModel saved;
            using (var game = new Game())
            {
                game.ToMainMenu();
                var screen = game.Run("tap ButtonLoginGoogle", "wait 0.5", "screen");
                Assert.Contains("google play: connectUser", screen);
                Assert.Contains("| SIGN OUT |", screen);
                // After sign-in the achievements and leaderboards buttons appear right after the
                // sign-in button.
                Assert.Contains("buttons: ButtonLoginGoogle ButtonAchievementsGoogle ButtonLeaderboardsGoogle ", screen);
                var shown = game.Run("tap ButtonAchievementsGoogle", "tap ButtonLeaderboardsGoogle");
                // Nothing has been sent yet, so both lists are shown empty.
                Assert.Equal("google play: showAchievements: none\ngoogle play: showLeaderboards: none", shown);
                saved = game.Saved();
            }

            Assert.True(saved.AutoLoginGooglePlus);
            using var next = new Game(saved);
            // The next start signs in without a tap once 4.5 seconds have passed, because
            // AutoLoginGooglePlus was saved as true.
            var signedIn = next.Run("wait 4.5", "screen");
            Assert.Contains("google play: connectUser", signedIn);
            Assert.Contains("SIGN OUT", signedIn);
            Assert.Contains("ButtonAchievementsGoogle", signedIn);

            // Signing out hides the extra buttons and clears AutoLoginGooglePlus for later starts.
            var signedOut = next.Run("tap ButtonLoginGoogle", "screen");
            Assert.Contains("google play: disconnectUser", signedOut);
            Assert.Contains("SIGN IN", signedOut);
            Assert.DoesNotContain("ButtonAchievementsGoogle", signedOut);
            Assert.False(next.Saved().AutoLoginGooglePlus);
        }

        [Fact]
        public void GooglePlayGetsTheScoresAndAchievementsOfThePlayerGames()
        {
            // The inner Waiting builds a Lazy save on the one-move board, and the outer one adds a
            // Classic saved game worth 1234 to it, so one model holds both saved games.
            var save = Waiting(GameType.Classic, 1234, Game.Still, Waiting(GameType.Lazy, 0, OneMoveBoard));
            using var game = new Game(save);
            // The Lazy saved game is loaded through ButtonRelax, with Google Play already signed
            // in.
            game.Run("wait 3", "tap ButtonLoginGoogle", "wait 0.5", "tap ButtonPlay", "wait 1", "tap ButtonRelax", "wait 0.6", "tap ButtonLoadGamePlay", "wait 1");

            // The only move is made; nothing is sent to Google Play in the 55 seconds that follow.
            Assert.Equal("", GoogleLines(game.Run("swipe 2 4 up", "wait 55")));
            // Within the next 5 seconds the game checks the sign-in and sends the score of 200 to
            // the Relax leaderboard as the new best.
            Assert.Equal("google play: isSignedIn true\ngoogle play: saveScore LEADERBOARD_ID_RELAX_V1 200 (best 200)", GoogleLines(game.Run("wait 5")));

            // Quitting to the menu sends the swap made as +1 on the first swaps achievement and
            // sends the Relax score again.
            var menu = game.Run("tap ButtonPause", "tap ButtonPauseQuit", "tap ButtonPauseQuitYes", "wait 1");
            Assert.Contains("google play: incrementAchievement ACHIEVEMENT_ID_SWAPS_1 +1 (total 1)", menu);
            Assert.Contains("google play: saveScore LEADERBOARD_ID_RELAX_V1 200", menu);

            // The Classic saved game then ends with its 1234, which is sent as that leaderboard's
            // best.
            var over = PlaySavedGameToTheEnd(game, "ButtonClassic");
            Assert.Contains("google play: isSignedIn true\ngoogle play: saveScore LEADERBOARD_ID_CLASSIC_V1 1234 (best 1234)", over);
            Assert.Contains("== GameOver ==", over);
        }

        [Fact]
        public void FacebookLogsInShowsTheFirstNamePostsTheScoreAtGameOverAndLogsOut()
        {
            // The Facebook name given to the Game is the one shown after login.
            using var game = new Game(Waiting(GameType.Classic, 1234, Game.Still), facebookName: "Ann");
            game.ToMainMenu();

            // The login is reported once 5.5 seconds have passed, and AutoLoginFacebook is saved.
            var screen = game.Run("tap ButtonLoginFacebook", "wait 5.5", "screen");
            Assert.Contains("facebook: login Ann", screen);
            Assert.Contains("| Ann (tap to logout) |", screen);
            Assert.True(game.Saved().AutoLoginFacebook);

            // When the saved classic game ends, its score is posted to Facebook.
            var over = PlaySavedGameToTheEnd(game, "ButtonClassic");
            Assert.Contains("facebook: score posted 1234", over);
            Assert.Contains("== GameOver ==", over);

            // The screen back in the menu still shows the name; the tap then logs out, and the
            // last screen offers the login button again.
            screen = game.Run("tap ButtonGameOverMenu", "wait 1", "screen", "tap ButtonLoginFacebook", "screen");
            Assert.Contains("| Ann (tap to logout) |", screen);
            Assert.Contains("facebook: logout", screen);
            Assert.Contains("| Login with Facebook |", LastScreen(screen));
            Assert.False(game.Saved().AutoLoginFacebook);
        }

        [Fact]
        public void BackgroundChangesWithEachGameAndGemsFallOnlyBehindTheMenuUnderTheFpsCounter()
        {
            using var game = new Game();
            // After 4 seconds in the menu the FPS counter reads 60 and at least one gem is
            // falling.
            var menu = game.Run("wait 4", "screen");
            Assert.Contains("labels: FPS: 60 |", menu);
            Assert.Matches("falling gems: [1-9]", menu);

            var playing = game.NewGame("ButtonClassic");
            // No gems fall while a game is played, and the background differs from the menu's.
            Assert.Contains("falling gems: 0", playing);
            Assert.NotEqual(Background(menu), Background(playing));

            // Quitting by the back key and the pause buttons returns to the menu with yet another
            // background and gems falling again.
            var back = game.Run("back", "tap ButtonPauseQuit", "tap ButtonPauseQuitYes", "wait 3", "screen");
            Assert.StartsWith("== MainMenu ==", LastScreen(back));
            Assert.NotEqual(Background(playing), Background(back));
            Assert.Matches("falling gems: [1-9]", back);
        }

        [Fact]
        public void NothingIsSentToServicesThatRefusedTheLogin()
        {
            // The waiting classic game and three unsent swaps give the game something it could
            // send if a login had worked.
            var save = Waiting(GameType.Classic, 1234, Game.Still);
            save.SwapsAchievement = 3;
            // Google Play refuses the login; this Game is built without a Facebook name, and its
            // Facebook login is refused too.
            using var game = new Game(save, refuseGoogle: true);
            game.ToMainMenu();

            var screen = game.Run("tap ButtonLoginGoogle", "tap ButtonLoginFacebook", "wait 0.5", "screen");
            Assert.Contains("google play: connectUser refused", screen);
            Assert.Contains("facebook: login refused", screen);
            Assert.Contains("| SIGN IN | Login with Facebook |", screen);
            Assert.DoesNotContain("ButtonAchievementsGoogle", screen);

            // Rating, playing the saved game to its end and going back to the menu would each
            // normally talk to the services.
            var output = game.Run("tap ButtonRateMainMenu") + PlaySavedGameToTheEnd(game, "ButtonClassic") + game.Run("tap ButtonGameOverMenu", "wait 1");
            Assert.Contains("== GameOver ==", output);
            // The whole run holds just two Google Play lines: the refused connection and one
            // signed-in check that answers false.
            Assert.Equal("google play: connectUser refused\ngoogle play: isSignedIn false", GoogleLines(game.Output));
            Assert.DoesNotContain("facebook: score", output);
            var saved = game.Saved();
            // None of the auto-login flags is set, and rating while signed out does not set
            // VoteAchievement.
            Assert.False(saved.AutoLoginGooglePlus || saved.AutoLoginFacebook || saved.VoteAchievement);
        }

        [Fact]
        public void AchievementsAreSentOnceAndLeaderboardsOnEveryReturnToTheMenu()
        {
            // Classic level 20, 60 blasted gems, 5 swaps and a vote are already saved but have
            // never been sent, and a classic best of 7000 is in the score table.
            var save = new PlayerModel(true) { ClassicLevelMax = 20, MaxBlastedGems = 60, SwapsAchievement = 5, HasVoted = true };
            save.Scores[GameType.Classic].SetupMax(new GameData { GameId = 3, GameVersionCode = 1, Score = 7000, Level = 20 });
            using var game = new Game(save);
            game.ToMainMenu();

            // The first sign-in sends everything at once in this order: the 5 swaps to each of the
            // three swaps achievements, the classic, rate and blasted-gems unlocks, then the
            // classic best.
            var first = game.Run("tap ButtonLoginGoogle", "wait 0.5");
            Assert.Equal(
                "google play: connectUser\n"
                + "google play: incrementAchievement ACHIEVEMENT_ID_SWAPS_1 +5 (total 5)\n"
                + "google play: incrementAchievement ACHIEVEMENT_ID_SWAPS_2 +5 (total 5)\n"
                + "google play: incrementAchievement ACHIEVEMENT_ID_SWAPS_3 +5 (total 5)\n"
                + "google play: unlockAchievement ACHIEVEMENT_ID_CLASSIC_1\n"
                + "google play: unlockAchievement ACHIEVEMENT_ID_CLASSIC_2\n"
                + "google play: unlockAchievement ACHIEVEMENT_ID_RATE\n"
                + "google play: unlockAchievement ACHIEVEMENT_ID_BLASTED_GEMS\n"
                + "google play: saveScore LEADERBOARD_ID_CLASSIC_V1 7000 (best 7000)",
                GoogleLines(first));

            // Rating again and going to the mode list and back sends no achievement a second time,
            // but the classic leaderboard is sent again on the return to the menu.
            var again = game.Run("tap ButtonRateMainMenu", "tap ButtonPlay", "wait 1", "tap ButtonGameTypeBack", "wait 1");
            Assert.Equal("google play: saveScore LEADERBOARD_ID_CLASSIC_V1 7000 (best 7000)", GoogleLines(again));
        }
    }
}

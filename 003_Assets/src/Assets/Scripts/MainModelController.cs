/*
 * Drives the game's menu flow and screen transitions as a state machine over GameState, where
 * every click handler first checks that the current state is the one it belongs to and otherwise
 * does nothing. Start hides all panels, binds the NGUI buttons through BindButtons, then either
 * resumes the saved current game or slides in the main menu. Panels move by tweening their
 * containers to and from off-screen positions about 1000 units away, and a coroutine deactivates
 * each panel after the tween unless the state has returned to that panel in the meantime. Game
 * runs are started and stopped through LevelModel, and player settings and saves go through the
 * shared SerializationHelper.PlayerModel.
 */
namespace Assets.Scripts
{
    #region Using Directives

    using System.Collections;
    using System.Collections.Generic;

    using GameModel;

    using UnityEngine;

    #endregion

    public class MainModelController : MonoBehaviour, IMainModel
    {
        #region Constants and Fields

        /// <summary>
        /// Length in seconds of every menu slide tween; PlaySlideIn plays its sound halfway
        /// through, so 0.5 gives a sound at 0.25 seconds.
        /// </summary>
        public const float SlideDuration = 0.5f;

        public BackgroundManager BackgroundManager;

        public UnityEngine.GameObject ButtonBilling;

        public UnityEngine.GameObject ButtonBillingBack;

        public UnityEngine.GameObject ButtonLoadGameBack;

        public UnityEngine.GameObject ButtonLoadGamePlay;

        public UnityEngine.GameObject ButtonLoadGameRestart;

        public UnityEngine.GameObject ButtonPlay;

        public UnityEngine.GameObject ButtonRateMainMenu;

        public UnityEngine.GameObject ButtonRatePause;

        public UnityEngine.GameObject ButtonScores;

        public UnityEngine.GameObject ButtonScoresBack;

        public UnityEngine.GameObject ButtonSkillz;

        public AndroidGameServices AndroidGameServices;

        public BillingController BillingController;

        /// <summary>
        /// Objects switched on each time Play is clicked on the main menu.
        /// </summary>
        public UnityEngine.GameObject[] FacebookHints;

        public FacebookController FacebookController;

        /// <summary>
        /// Objects shown together while a level is running and hidden in menus, toggled only
        /// through SetGameContentVisible.
        /// </summary>
        public UnityEngine.GameObject[] GameContent;

        public UnityEngine.GameObject GameOverButtonFacebook;

        public UnityEngine.GameObject GameOverButtonMenu;

        public UnityEngine.GameObject GameOverButtonRetry;

        public UnityEngine.GameObject GameOverLabelSkillz;

        public UnityEngine.GameObject GameOverMenuContainer;

        public UnityEngine.GameObject GameOverMenuPanel;

        public UnityEngine.GameObject GameTypeMenuContainer;

        public UnityEngine.GameObject GameTypeMenuPanel;

        /// <summary>
        /// Each binding pairs a button with the GameType that BindButtons passes to OnGameTypeClick
        /// when it is clicked.
        /// </summary>
        public GameTypeButtonBinding[] GameTypeButtons;

        public UnityEngine.GameObject LabelBottomInfo;

        public UILabel LabelLoadGameType;

        public UILabel LabelRateMainMenu;

        public UILabel LabelRatePause;

        public LevelModel LevelModel;

        public UnityEngine.GameObject LoadGameContainer;

        public UnityEngine.GameObject LoadGamePanel;

        public UnityEngine.GameObject LoadingWebLabel;

        public UnityEngine.GameObject MainMenuContainer;

        public UnityEngine.GameObject MainMenuPanel;

        public UIToggle OptionHints;

        public UIToggle OptionMusic;

        public UIToggle OptionSound;

        public UnityEngine.GameObject PauseButton;

        public UnityEngine.GameObject PauseMenuContainer;

        public UnityEngine.GameObject PauseQuitButton;

        public UnityEngine.GameObject PauseQuitButtonNo;

        public UnityEngine.GameObject PauseQuitButtonYes;

        public UnityEngine.GameObject PauseQuitMenuContainer;

        public UILabel PauseQuitLabelInfo;

        public UnityEngine.GameObject PauseResumeButton;

        public PhysicalGemPool PhysicalGemPool;

        public ScoresController ScoresController;

        /// <summary>
        /// Deactivated once in Start and not touched again here.
        /// </summary>
        public UnityEngine.GameObject[] SkillzContent;

        public SoundSetup SoundSetup;

        /// <summary>
        /// Set by CheckLoadGame when a valid save exists and read later by PlayFromLoadGame, so it
        /// holds the mode chosen before the load-game dialog opened.
        /// </summary>
        private GameModel.GameType loadGameType;

        #endregion

        #region Properties

        /// <summary>
        /// Single source of truth for which screen is active; the handlers compare against it
        /// before acting, so stray clicks, the Escape key and delayed hide coroutines cannot act on
        /// the wrong screen.
        /// </summary>
        public GameState GameState { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Entry point for a lost game; it is ignored unless a game is running, so a second call
        /// after GameOver is set has no effect.
        /// </summary>
        public void OnLose(bool isSkillzGame)
        {
            if (this.GameState != GameState.Playing)
            {
                return;
            }

            // Time scale is reset in case the loss arrives while it is not 1.
            Time.timeScale = 1f;
            NGUITools.PlaySound(this.SoundSetup.LoseSound);

            // The game-over box starts at a tenth of its size and grows to full size over 0.25
            // seconds.
            this.GameOverMenuContainer.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
            TweenScale.Begin(this.GameOverMenuContainer, 0.25f, new Vector3(1, 1, 1));

            NGUITools.SetActive(this.GameOverMenuPanel, true);
            NGUITools.SetActive(this.PauseButton, false);
            // For the IsSkillzGame case, retry is replaced by the label, and OnGameOverRetryClick
            // also refuses to restart such a game.
            NGUITools.SetActive(this.GameOverButtonRetry, !isSkillzGame);
            NGUITools.SetActive(this.GameOverLabelSkillz, isSkillzGame);
                
            this.LevelModel.HideEffects();
            NGUITools.SetActive(this.GameOverButtonFacebook, false);

            // Resets the button positions that OnGameOverFacebookClick tweens to (0, 40) and (0,
            // -80), so each game-over box opens in the same layout.
            this.GameOverButtonRetry.transform.localPosition = new Vector3(0, 20, -1);
            this.GameOverButtonMenu.transform.localPosition = new Vector3(0, -100, -1);

            this.GameState = GameState.GameOver;
            // -2 is Unity's SleepTimeout.SystemSetting, which hands screen dimming back to the
            // device; running states use -1, NeverSleep.
            Screen.sleepTimeout = -2;
        }

        /// <summary>
        /// Starts a game straight from the main menu with the last StartGame flag set, sliding the
        /// menu up to y = 1000 instead of going through the game-type screen.
        /// </summary>
        public void OnSkillzTournament(GameType gameType)
        {
            if (this.GameState != GameState.MainMenu)
            {
                return;
            }

            TweenPosition.Begin(this.MainMenuContainer, SlideDuration, new Vector3(0, 1000));
            this.StartCoroutine(this.HideMainMenu(SlideDuration));

            this.PhysicalGemPool.Disable();
            this.BackgroundManager.ChangeBackground();
            this.LevelModel.StartGame(gameType, this, false, true);
            NGUITools.SetActive(this.LevelModel.GemRoot, true);
            this.SetGameContentVisible(true);
            NGUITools.SetActive(this.PauseButton, true);
            this.AndroidGameServices.SetEnabled(false);
            this.FacebookController.SetEnabled(false);
            this.GameState = GameState.Playing;
            Screen.sleepTimeout = -1;
        }

        /// <summary>
        /// Returns to the main menu from any other state; the guard makes repeat calls harmless,
        /// which is why Start first sets GameState to None.
        /// </summary>
        public void ToMainMenu()
        {
            if (this.GameState == GameState.MainMenu)
            {
                return;
            }

            this.PhysicalGemPool.Enable();
            NGUITools.SetActive(this.PauseButton, false);
            Time.timeScale = 1f;

            NGUITools.SetActive(this.MainMenuPanel, true);
            // Only a container resting near the centre is parked above the screen before sliding
            // in; one parked off to a side stays there. After the scores screen it sits at (-1000,
            // 0), where |x| = 1000 fails the test, so it slides back in from the left.
            if (Mathf.Abs(this.MainMenuContainer.transform.localPosition.x) < 900 && Mathf.Abs(this.MainMenuContainer.transform.localPosition.y) < 900)
            {
                this.MainMenuContainer.transform.localPosition = new Vector3(0, 1000);
            }

            // The scale is reset to full size before the slide starts.
            this.MainMenuContainer.transform.localScale = new Vector3(1f, 1f, 1f);
            NGUITools.SetActive(this.MainMenuContainer, true);
            TweenPosition.Begin(this.MainMenuContainer, SlideDuration, new Vector3(0, 0));

            this.StartCoroutine(this.PlaySlideIn(SlideDuration));

            this.AndroidGameServices.SetEnabled(true);
            this.FacebookController.SetEnabled(true);

            // The state is set before ProcessGameServices runs, so any callback it makes already
            // sees MainMenu.
            this.GameState = GameState.MainMenu;
            this.AndroidGameServices.ProcessGameServices();

            // Once the stored play time exceeds 3600 and the player has not voted, the rate button
            // pulses between scale 1 and 1.15, with each leg lasting one second.
            if (SerializationHelper.PlayerModel.PlayTimeSeconds > 3600 && !SerializationHelper.PlayerModel.HasVoted)
            {
                var sc = TweenScale.Begin(this.ButtonRateMainMenu, 1f, new Vector3(1.15f, 1.15f, 1f));
                sc.style = UITweener.Style.PingPong;
            }
        }

        /// <summary>
        /// Unity calls this when the app loses focus; sending it to OnPauseClick saves and pauses a
        /// running game, and the Playing guard there ignores every other state.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                this.OnPauseClick(null);
            }
        }

        /// <summary>
        /// Wires every clickable object to its handler; Start calls it once before any menu is
        /// shown.
        /// </summary>
        private void BindButtons()
        {
            UIEventListener.Get(this.ButtonPlay).onClick = this.OnPlayClick;
            UIEventListener.Get(this.ButtonSkillz).onClick = this.OnSkillzClick;

            foreach (var gameTypeButton in this.GameTypeButtons)
            {
                // Copying the type into a local gives each lambda its own button's value.
                var type = gameTypeButton.GameType;
                UIEventListener.Get(gameTypeButton.Button).onClick = go => this.OnGameTypeClick(type);
            }

            UIEventListener.Get(this.PauseButton).onClick = this.OnPauseClick;
            UIEventListener.Get(this.PauseResumeButton).onClick = this.OnPauseResumeClick;
            UIEventListener.Get(this.PauseQuitButton).onClick = this.OnPauseQuitClick;
            UIEventListener.Get(this.PauseQuitButtonYes).onClick = this.OnPauseQuitYesClick;
            UIEventListener.Get(this.PauseQuitButtonNo).onClick = this.OnPauseQuitNoClick;

            UIEventListener.Get(this.GameOverButtonRetry).onClick = this.OnGameOverRetryClick;
            UIEventListener.Get(this.GameOverButtonMenu).onClick = this.OnGameOverMenuClick;
            UIEventListener.Get(this.GameOverButtonFacebook).onClick = this.OnGameOverFacebookClick;

            UIEventListener.Get(this.OptionMusic.gameObject).onClick = this.OnOptionChanged;
            UIEventListener.Get(this.OptionSound.gameObject).onClick = this.OnOptionChanged;
            UIEventListener.Get(this.OptionHints.gameObject).onClick = this.OnOptionChanged;

            UIEventListener.Get(this.ButtonScores).onClick = this.OnScoresClick;
            UIEventListener.Get(this.ButtonScoresBack).onClick = this.OnScoresBackClick;

            UIEventListener.Get(this.ButtonRateMainMenu).onClick = this.OnRateClick;
            UIEventListener.Get(this.ButtonRatePause).onClick = this.OnRateClick;

            UIEventListener.Get(this.ButtonBilling).onClick = this.OnBillingClick;
            UIEventListener.Get(this.ButtonBillingBack).onClick = this.OnBillingBackClick;

            UIEventListener.Get(this.ButtonLoadGameBack).onClick = this.OnLoadGameBack;
            UIEventListener.Get(this.ButtonLoadGamePlay).onClick = this.OnLoadGamePlay;
            UIEventListener.Get(this.ButtonLoadGameRestart).onClick = this.OnLoadGameRestart;
        }

        /// <summary>
        /// Opens the store page, marks the vote as done on the player model and saves, which also
        /// stops the rate-button pulse and hides the pause rate button on later checks.
        /// </summary>
        private void OnRateClick(GameObject go)
        {
            Application.OpenURL("market://details?id=com.RalmeNo.JeweLife");
            var playerModel = SerializationHelper.PlayerModel;
            playerModel.VoteComplete = true;
            playerModel.HasVoted = true;
            // The Unity object test skips the achievement when the services component is missing
            // or destroyed.
            if (this.AndroidGameServices)
            {
                this.AndroidGameServices.UnlockRateAchievement(playerModel);
            }

            SerializationHelper.SaveGame();
        }

        /// <summary>
        /// Leaves the scores screen, saving the player model first, then slides the main menu back
        /// in.
        /// </summary>
        private void OnScoresBackClick(GameObject go)
        {
            if (this.GameState != GameState.Scores)
            {
                return;
            }

            this.ScoresController.Disable();
            SerializationHelper.SaveGame();
            this.ToMainMenu();
        }

        private void OnScoresClick(GameObject go)
        {
            if (this.GameState != GameState.MainMenu)
            {
                return;
            }

            // The main menu slides out to the left, so ToMainMenu later brings it back from
            // (-1000, 0).
            TweenPosition.Begin(this.MainMenuContainer, SlideDuration, new Vector3(-1000, 0));
            this.StartCoroutine(this.HideMainMenu(SlideDuration));
            this.StartCoroutine(this.PlaySlideIn(SlideDuration));

            this.ScoresController.Enable();
            this.AndroidGameServices.SetEnabled(false);
            this.FacebookController.SetEnabled(false);

            this.GameState = GameState.Scores;
        }

        /// <summary>
        /// Swaps the pause box for the quit confirmation: the confirmation grows from 0.1 to full
        /// size while the pause box shrinks, and HidePauseMenu deactivates the pause box after 0.25
        /// real seconds, leaving the confirmation panel active.
        /// </summary>
        private void OnPauseQuitClick(GameObject go)
        {
            if (this.GameState != GameState.Paused)
            {
                return;
            }

            this.StartCoroutine(this.PlaySlideIn(0.25f));

            this.PauseQuitMenuContainer.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
            TweenScale.Begin(this.PauseQuitMenuContainer, 0.25f, new Vector3(1, 1, 1));
            TweenScale.Begin(this.PauseMenuContainer, 0.25f, new Vector3(0.1f, 0.1f, 1f));

            NGUITools.SetActive(this.PauseQuitMenuContainer, true);
            this.StartCoroutine(this.HidePauseMenu(0.25f, false));
            this.GameState = GameState.PausedQuitConfirm;

            // The NGUI colour markup picks a red warning for a game with IsSkillzGame set and a
            // blue note that progress is kept otherwise.
            this.PauseQuitLabelInfo.text = this.LevelModel.IsSkillzGame
                                               ? @"[ff0000]You will lose your [222b32]SKILL[-][2a66b1]Z[-] game![-]"
                                               : @"[1d81c4]* Your progress will be saved.[-]";
        }

        /// <summary>
        /// Reverses OnPauseQuitClick by growing the pause box back and hiding the confirmation
        /// after the tween.
        /// </summary>
        private void OnPauseQuitNoClick(GameObject go)
        {
            if (this.GameState != GameState.PausedQuitConfirm)
            {
                return;
            }

            this.StartCoroutine(this.PlaySlideIn(0.25f));

            TweenScale.Begin(this.PauseQuitMenuContainer, 0.25f, new Vector3(0.1f, 0.1f, 1f));
            TweenScale.Begin(this.PauseMenuContainer, 0.25f, new Vector3(1, 1, 1));

            NGUITools.SetActive(this.PauseMenuContainer, true);
            this.StartCoroutine(this.HidePauseQuitMenu(0.25f));
            this.GameState = GameState.Paused;
        }

        /// <summary>
        /// Confirms quitting: both pause boxes shrink, the level is stopped and hidden, the
        /// background changes and the main menu slides in.
        /// </summary>
        private void OnPauseQuitYesClick(GameObject go)
        {
            if (this.GameState != GameState.PausedQuitConfirm)
            {
                return;
            }

            NGUITools.SetActive(this.LevelModel.GemRoot, true);

            TweenScale.Begin(this.PauseQuitMenuContainer, 0.25f, new Vector3(0.1f, 0.1f, 1f));
            this.StartCoroutine(this.HidePauseQuitMenu(0.25f));

            TweenScale.Begin(this.PauseMenuContainer, 0.25f, new Vector3(0.1f, 0.1f, 1f));
            // Passing true also hides the confirmation panel; by the time this runs the state is
            // MainMenu, so the Paused check does not stop it.
            this.StartCoroutine(this.HidePauseMenu(0.25f, true));

            this.LevelModel.StopGame(false);
            this.SetGameContentVisible(false);
            this.BackgroundManager.ChangeBackground();
            this.ToMainMenu();
        }

        /// <summary>
        /// Waits in real time because Time.timeScale is 0 while paused, so WaitForSeconds would not
        /// finish until the game resumed.
        /// </summary>
        private IEnumerator HidePauseQuitMenu(float time)
        {
            var realTime = Time.realtimeSinceStartup + time;
            while (realTime > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            // If the player has reopened the confirmation within the 0.25 seconds, it is left
            // visible.
            if (this.GameState == GameState.PausedQuitConfirm)
            {
                yield break;
            }

            NGUITools.SetActive(this.PauseQuitMenuContainer, false);
        }

        /// <summary>
        /// Saves the running game, then freezes it behind the pause box by setting Time.timeScale
        /// to 0 and hiding the gems.
        /// </summary>
        private void OnPauseClick(GameObject go)
        {
            if (this.GameState != GameState.Playing)
            {
                return;
            }

            this.LevelModel.SaveGame();
            
            // Only the Timed mode reports its score when paused.
            if (this.LevelModel.GameType == GameType.Timed)
            {
                this.LevelModel.ReportScoreFromGame();
            }
            
            // PlaySlideIn counts real time, so its sound still plays at 0.125 seconds even though
            // time is about to be frozen.
            this.StartCoroutine(this.PlaySlideIn(0.25f));

            this.PauseMenuContainer.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
            TweenScale.Begin(this.PauseMenuContainer, 0.25f, new Vector3(1, 1, 1));

            NGUITools.SetActive(this.PauseMenuContainer, true);
            NGUITools.SetActive(this.PauseButton, false);
            // The confirmation panel is deactivated so each pause opens on the main pause box.
            NGUITools.SetActive(this.PauseQuitMenuContainer, false);
            NGUITools.SetActive(this.LevelModel.GemRoot, false);
            this.GameState = GameState.Paused;
            Time.timeScale = 0;
            Screen.sleepTimeout = -2;

            var playerModel = SerializationHelper.PlayerModel;
            if (playerModel.PlayTimeSeconds > 3600 && !playerModel.HasVoted)
            {
                var sc = TweenScale.Begin(this.ButtonRatePause, 1f, new Vector3(1.15f, 1.15f, 1f));
                sc.style = UITweener.Style.PingPong;
            }

            // The pause rate button is shown only while the player has not voted, whatever the
            // play time.
            NGUITools.SetActive(this.ButtonRatePause, !playerModel.HasVoted);
        }

        /// <summary>
        /// Resumes play: the gems are shown again, the pause box shrinks, and time and screen-sleep
        /// settings go back to their running values.
        /// </summary>
        private void OnPauseResumeClick(GameObject go)
        {
            if (this.GameState != GameState.Paused)
            {
                return;
            }

            NGUITools.SetActive(this.LevelModel.GemRoot, true);

            TweenScale.Begin(this.PauseMenuContainer, 0.25f, new Vector3(0.1f, 0.1f, 1f));
            this.StartCoroutine(this.HidePauseMenu(0.25f, true));

            Time.timeScale = 1;
            this.GameState = GameState.Playing;
            Screen.sleepTimeout = -1;
        }

        /// <summary>
        /// Deactivates the pause box after a real-time delay unless the state has gone back to
        /// Paused. The pause button is shown again only when play has resumed, so it stays hidden
        /// when the delay ends on the quit confirmation or the main menu.
        /// </summary>
        private IEnumerator HidePauseMenu(float time, bool hideQuitPanel)
        {
            var realTime = Time.realtimeSinceStartup + time;
            while (realTime > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            if (this.GameState == GameState.Paused)
            {
                yield break;
            }

            if (hideQuitPanel)
            {
                NGUITools.SetActive(this.PauseQuitMenuContainer, false);
            }

            NGUITools.SetActive(this.PauseMenuContainer, false);
            NGUITools.SetActive(this.PauseButton, this.GameState == GameState.Playing);
        }

        /// <summary>
        /// Slides the main menu out to the right and the game-type menu in from (-1000, 0).
        /// </summary>
        private void OnPlayClick(GameObject go)
        {
            if (this.GameState != GameState.MainMenu)
            {
                return;
            }

            foreach (var hint in this.FacebookHints)
            {
                NGUITools.SetActive(hint, true);
            }

            TweenPosition.Begin(this.MainMenuContainer, SlideDuration, new Vector3(1000, 0));
            this.StartCoroutine(this.HideMainMenu(SlideDuration));
            this.GameTypeMenuContainer.transform.localPosition = new Vector3(-1000, 0);
            NGUITools.SetActive(this.GameTypeMenuPanel, true);
            TweenPosition.Begin(this.GameTypeMenuContainer, SlideDuration, Vector3.zero);

            this.StartCoroutine(this.PlaySlideIn(SlideDuration));

            this.AndroidGameServices.SetEnabled(false);
            this.FacebookController.SetEnabled(false);

            this.GameState = GameState.SelectGameType;
        }

        private void OnSkillzClick(GameObject go)
        {
        }

        /// <summary>
        /// Uses scaled time, which is 1 in every state that starts it; the panel stays active if
        /// the player is back on the main menu before the delay ends.
        /// </summary>
        private IEnumerator HideMainMenu(float time)
        {
            yield return new WaitForSeconds(time);
            if (this.GameState != GameState.MainMenu)
            {
                NGUITools.SetActive(this.MainMenuPanel, false);
            }
        }

        /// <summary>
        /// Handles a game-type choice, and GameType.None means going back, as the Escape key does.
        /// The game-type menu slides out first in every case.
        /// </summary>
        private void OnGameTypeClick(GameType gameType)
        {
            if (this.GameState != GameState.SelectGameType)
            {
                return;
            }

            TweenPosition.Begin(this.GameTypeMenuContainer, SlideDuration, new Vector3(-1000, 0));
            this.StartCoroutine(this.HideGameTypeMenu(SlideDuration));

            if (gameType == GameType.None)
            {
                this.ToMainMenu();
                return;
            }

            // With a usable save for this mode, the load-game dialog takes over and the game is
            // not started here.
            if (this.CheckLoadGame(gameType))
            {
                return;
            }

            this.PhysicalGemPool.Disable();
            this.BackgroundManager.ChangeBackground();
            this.LevelModel.StartGame(gameType, this, false, false);
            NGUITools.SetActive(this.LevelModel.GemRoot, true);
            this.SetGameContentVisible(true);
            NGUITools.SetActive(this.PauseButton, true);

            this.GameState = GameState.Playing;
            Screen.sleepTimeout = -1;
        }

        /// <summary>
        /// Keeps the game-type panel active if the state has returned to SelectGameType, as
        /// OnLoadGameBack does, before the delay ends.
        /// </summary>
        private IEnumerator HideGameTypeMenu(float time)
        {
            yield return new WaitForSeconds(time);
            if (this.GameState != GameState.SelectGameType)
            {
                NGUITools.SetActive(this.GameTypeMenuPanel, false);
            }
        }

        /// <summary>
        /// Returns false, so the game starts fresh, when there is no save for the mode, its Cells
        /// are null or it does not hold exactly 64 entries. Otherwise it remembers the mode, slides
        /// the load-game dialog in from the right and returns true.
        /// </summary>
        private bool CheckLoadGame(GameType gameType)
        {
            GameData save;
            if (!SerializationHelper.PlayerModel.SavedGames.TryGetValue(gameType, out save) || save.Cells == null || save.Cells.Length != 64)
            {
                return false;
            }

            this.loadGameType = gameType;

            NGUITools.SetActive(this.LoadGamePanel, true);
            this.LoadGameContainer.transform.localPosition = new Vector3(1000, 0, 0);
            TweenPosition.Begin(this.LoadGameContainer, SlideDuration, Vector3.zero);
            this.StartCoroutine(this.PlaySlideIn(SlideDuration));
            // The dialog label shows the mode name given by ScoreController.GetMode.
            this.LabelLoadGameType.text = ScoreController.GetMode(gameType);
            this.GameState = GameState.LoadGame;
            return true;
        }

        private IEnumerator HideLoadGameMenu(float time)
        {
            yield return new WaitForSeconds(time);
            if (this.GameState != GameState.LoadGame)
            {
                NGUITools.SetActive(this.LoadGamePanel, false);
            }
        }

        /// <summary>
        /// Shared by the play and restart choices of the load-game dialog; the only difference is
        /// whether the saved game is restored.
        /// </summary>
        private void PlayFromLoadGame(bool restore)
        {
            this.PhysicalGemPool.Disable();
            TweenPosition.Begin(this.LoadGameContainer, SlideDuration, new Vector3(1000, 0));
            this.StartCoroutine(this.HideLoadGameMenu(SlideDuration));
            this.BackgroundManager.ChangeBackground();
            if (restore)
            {
                // The saved game is cloned into Current before StartGame runs with restore set, so
                // play on the current game does not change the stored save.
                SerializationHelper.PlayerModel.Current = SerializationHelper.Clone(SerializationHelper.PlayerModel.SavedGames[this.loadGameType]);
            }

            this.LevelModel.StartGame(this.loadGameType, this, restore, false);
            
            NGUITools.SetActive(this.LevelModel.GemRoot, true);

            this.SetGameContentVisible(true);
            NGUITools.SetActive(this.PauseButton, true);

            this.GameState = GameState.Playing;
            Screen.sleepTimeout = -1;
        }

        private void OnLoadGameRestart(GameObject go)
        {
            if (this.GameState != GameState.LoadGame)
            {
                return;
            }

            this.PlayFromLoadGame(false);
        }

        private void OnLoadGamePlay(GameObject go)
        {
            if (this.GameState != GameState.LoadGame)
            {
                return;
            }

            this.PlayFromLoadGame(true);
        }

        /// <summary>
        /// Goes back from the load-game dialog to the game-type menu, using the same slide-in as
        /// OnPlayClick.
        /// </summary>
        private void OnLoadGameBack(GameObject go)
        {
            if (this.GameState != GameState.LoadGame)
            {
                return;
            }

            TweenPosition.Begin(this.LoadGameContainer, SlideDuration, new Vector3(1000, 0));
            this.StartCoroutine(this.HideLoadGameMenu(SlideDuration));
            this.GameTypeMenuContainer.transform.localPosition = new Vector3(-1000, 0);
            NGUITools.SetActive(this.GameTypeMenuPanel, true);
            TweenPosition.Begin(this.GameTypeMenuContainer, SlideDuration, Vector3.zero);

            this.StartCoroutine(this.PlaySlideIn(SlideDuration));

            this.GameState = GameState.SelectGameType;
        }

        /// <summary>
        /// Plays the slide sound halfway through a transition of the given length, counting real
        /// time so it also works while Time.timeScale is 0.
        /// </summary>
        private IEnumerator PlaySlideIn(float doubleDelay)
        {
            var realTime = Time.realtimeSinceStartup + (doubleDelay / 2f);
            while (realTime > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            NGUITools.PlaySound(this.SoundSetup.SlideIn);
        }

        /// <summary>
        /// Leaves the game-over box for the main menu, stopping the level and hiding its content on
        /// the way.
        /// </summary>
        private void OnGameOverMenuClick(GameObject go)
        {
            if (this.GameState != GameState.GameOver)
            {
                return;
            }

            NGUITools.SetActive(this.LevelModel.GemRoot, false);
            TweenScale.Begin(this.GameOverMenuContainer, 0.25f, new Vector3(0.1f, 0.1f, 1f));
            this.StartCoroutine(this.HideGameOverMenu(0.25f));

            this.LevelModel.StopGame(true);
            this.SetGameContentVisible(false);
            this.BackgroundManager.ChangeBackground();
            this.ToMainMenu();
        }

        /// <summary>
        /// Retry is refused for a game with IsSkillzGame set, even though that button is already
        /// hidden in that case.
        /// </summary>
        private void OnGameOverRetryClick(GameObject go)
        {
            if (this.GameState != GameState.GameOver || this.LevelModel.IsSkillzGame)
            {
                return;
            }

            TweenScale.Begin(this.GameOverMenuContainer, 0.25f, new Vector3(0.1f, 0.1f, 1f));
            this.StartCoroutine(this.HideGameOverMenu(0.25f));
            // StopGame returns the mode that was played, and the new game starts in that same
            // mode.
            var type = this.LevelModel.StopGame(true);
            this.LevelModel.StartGame(type, this, false, false);
            this.BackgroundManager.ChangeBackground();
            this.SetGameContentVisible(true);
            NGUITools.SetActive(this.PauseButton, true);
            NGUITools.SetActive(this.LevelModel.GemRoot, true);
            this.GameState = GameState.Playing;
            Screen.sleepTimeout = -1;
        }

        /// <summary>
        /// Hides the share button and moves the other two buttons into its space before sharing the
        /// current score.
        /// </summary>
        private void OnGameOverFacebookClick(GameObject go)
        {
            NGUITools.SetActive(this.GameOverButtonFacebook, false);
            TweenPosition.Begin(this.GameOverButtonRetry, 0.5f, new Vector3(0, 40, -1));
            TweenPosition.Begin(this.GameOverButtonMenu, 0.5f, new Vector3(0, -80, -1));
            ScoresIntegrationHelper.ShareScore(this.LevelModel.GameType, this.LevelModel.PlayerModel.Current.Score);
        }

        private IEnumerator HideGameOverMenu(float time)
        {
            yield return new WaitForSeconds(time);
            if (this.GameState != GameState.GameOver)
            {
                NGUITools.SetActive(this.GameOverMenuPanel, false);
            }
        }

        /// <summary>
        /// Unity runs this as a coroutine on the first frame. The effect pools initialise in their
        /// own coroutines, which are not waited for before the first screen is chosen.
        /// </summary>
        private IEnumerator Start()
        {
            foreach (var o in this.SkillzContent)
            {
                NGUITools.SetActive(o, false);
            }

            this.StartCoroutine(this.LevelModel.DestroyGemEffectPool.Initialize(this.LevelModel.GemRoot));
            this.StartCoroutine(this.LevelModel.EffectsModel.Explosion9Pool.Initialize(this.LevelModel.GemRoot));
            this.StartCoroutine(this.LevelModel.EffectsModel.LightningPool.Initialize(this.LevelModel.GemRoot));
            this.StartCoroutine(this.LevelModel.EffectsModel.FireLinePool.Initialize(this.LevelModel.GemRoot));
            this.StartCoroutine(this.LevelModel.EffectsModel.YellowSpiralPool.Initialize(this.LevelModel.GemRoot));
            this.StartCoroutine(this.LevelModel.EffectsModel.GreenSplashPool.Initialize(this.LevelModel.GemRoot));
            this.StartCoroutine(this.LevelModel.EffectsModel.PurpleSplashPool.Initialize(this.LevelModel.GemRoot));
            Application.targetFrameRate = 60;
            NGUITools.SetActive(this.ButtonRateMainMenu, true);
            NGUITools.SetActive(this.ButtonRatePause, true);
            NGUITools.SetActive(this.ButtonBilling, true);

            this.BackgroundManager.ChangeBackground();
            this.BindButtons();
            // None is set so that the guard in ToMainMenu, which returns early on MainMenu, lets
            // the first call through.
            this.GameState = GameState.None;

            NGUITools.SetActive(this.MainMenuPanel, false);
            this.SetGameContentVisible(false);
            NGUITools.SetActive(this.GameOverMenuPanel, false);
            NGUITools.SetActive(this.GameTypeMenuPanel, false);
            NGUITools.SetActive(this.PauseMenuContainer, false);
            NGUITools.SetActive(this.PauseQuitMenuContainer, false);
            NGUITools.SetActive(this.LoadGamePanel, false);
            NGUITools.SetActive(this.PauseButton, false);
            NGUITools.SetActive(this.LabelBottomInfo, false);
            this.LabelRatePause.text = "RATE";
            this.LabelRateMainMenu.text = "RATE";

            var playerModel = SerializationHelper.PlayerModel;

            this.UpdateOptions(playerModel);
            // A current game that is missing, has no mode or has invalid cells sends the player to
            // the main menu; any other current game is resumed directly.
            if (playerModel.Current == null || playerModel.Current.GameType == GameType.None || playerModel.Current.HasInvalidCells())
            {
                this.ToMainMenu();
            }
            else
            {
                this.RestoreGame();
            }

            yield break;
        }

        /// <summary>
        /// Resumes the stored current game without any menu slide, for a game left running when the
        /// app was last closed.
        /// </summary>
        private void RestoreGame()
        {
            this.PhysicalGemPool.Disable();
            this.LevelModel.StartGame(SerializationHelper.PlayerModel.Current.GameType, this, true, false);

            NGUITools.SetActive(this.MainMenuPanel, false);
            this.SetGameContentVisible(true);
            NGUITools.SetActive(this.PauseButton, true);
            NGUITools.SetActive(this.LevelModel.GemRoot, true);

            this.AndroidGameServices.SetEnabled(false);
            this.FacebookController.SetEnabled(false);

            this.GameState = GameState.Playing;
            Screen.sleepTimeout = -1;
        }

        /// <summary>
        /// Maps the Escape key to the back action of each screen, and on the main menu it quits the
        /// app. None and PausedQuitConfirm have no case, so Escape does nothing there.
        /// </summary>
        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Escape))
            {
                return;
            }

            switch (this.GameState)
            {
                case GameState.MainMenu:
                    Application.Quit();
                    break;
                case GameState.GameOver:
                    this.OnGameOverMenuClick(null);
                    break;
                case GameState.Paused:
                    this.OnPauseQuitClick(null);
                    break;
                case GameState.SelectGameType:
                    // GameType.None makes OnGameTypeClick return to the main menu.
                    this.OnGameTypeClick(GameType.None);
                    break;
                case GameState.Playing:
                    this.OnPauseClick(null);
                    break;
                case GameState.Scores:
                    this.OnScoresBackClick(null);
                    break;

                case GameState.LoadGame:
                    this.OnLoadGameBack(null);
                    break;

                case GameState.Billing:
                    this.OnBillingBackClick(null);
                    break;
            }
        }

        /// <summary>
        /// The music and sound toggles are stored inverted, so a checked toggle means off; the
        /// hints toggle is stored directly. OnOptionChanged writes them back with the same
        /// inversion.
        /// </summary>
        private void UpdateOptions(PlayerModel playerModel)
        {
            this.OptionMusic.value = !playerModel.MusicOn;
            this.OptionSound.value = !playerModel.SoundOn;
            this.OptionHints.value = playerModel.HintsOn;
        }

        /// <summary>
        /// Options are saved only from the main menu, and every toggle is written on each click.
        /// </summary>
        private void OnOptionChanged(GameObject go)
        {
            if (this.GameState != GameState.MainMenu)
            {
                return;
            }

            SerializationHelper.PlayerModel.MusicOn = !this.OptionMusic.value;
            SerializationHelper.PlayerModel.SoundOn = !this.OptionSound.value;
            SerializationHelper.PlayerModel.HintsOn = this.OptionHints.value;
            SerializationHelper.SaveGame();
        }

        /// <summary>
        /// Opens the billing screen from the main menu, sliding the menu out to the right and
        /// enabling BillingController.
        /// </summary>
        private void OnBillingClick(GameObject go)
        {
            if (this.GameState != GameState.MainMenu)
            {
                return;
            }

            this.PhysicalGemPool.Disable();
            TweenPosition.Begin(this.MainMenuContainer, SlideDuration, new Vector3(1000, 0));
            this.StartCoroutine(this.HideMainMenu(SlideDuration));
            this.StartCoroutine(this.PlaySlideIn(SlideDuration));

            this.BillingController.Enable();
            this.AndroidGameServices.SetEnabled(false);
            this.FacebookController.SetEnabled(false);

            this.GameState = GameState.Billing;
        }

        private void OnBillingBackClick(GameObject go)
        {
            if (this.GameState != GameState.Billing)
            {
                return;
            }

            this.BillingController.Disable();
            SerializationHelper.SaveGame();
            this.ToMainMenu();
        }

        private void GameServicesSignInFailed(string arg)
        {
            this.AndroidGameServices.OnConnectionFailed();
        }

        private void GameServicesSignInSucceeded(string arg)
        {
            this.AndroidGameServices.OnConnectionSuccess();
        }

        private void OnBillingItemsResult(string result)
        {
            this.BillingController.OnItemsResult(result);
        }

        private void OnBillingBuyResult(string result)
        {
            this.BillingController.OnBuyResult(result);
        }

        private void OnBillingConsumeResult(string arg)
        {
        }

        /// <summary>
        /// Setting GameContent to an empty array makes this do nothing; a null array throws.
        /// </summary>
        private void SetGameContentVisible(bool show)
        {
            foreach (var o in this.GameContent)
            {
                o.SetActive(show);
            }
        }

        #endregion
    }
}

// Stand-in for the Unity player's scene files: builds the game's two scenes ("Splash" and "Main") in code, with every
// object, component, prefab and field that the scripts' public fields name, wired as the scripts use them.
// Nothing is drawn: sprites, textures and sounds are named placeholders.
using System;
using System.Linq;
using Assets.Scripts;
using GameModel;
using UnityEngine;

namespace UnityPlayer
{
    public static class Scenes
    {
        private static readonly string[] GemNames = { "yellow", "red", "blue", "purple", "gray", "green", "orange" };

        public static void Build(string name)
        {
            Host.Loading = true;
            if (name == "Splash")
            {
                var splash = Node("Splash", null);
                Label("LabelSplash", splash, "JEWELIFE");
                splash.AddComponent<LoadLevelNow>().LevelName = "Main";
            }
            else if (name == "Main")
            {
                BuildMain();
            }
            else
            {
                // An unknown scene name throws ArgumentException, where Unity's
                // Application.LoadLevel only logs an error. When the load happens during a
                // command, Player.Run reports this as a command it cannot read.
                throw new ArgumentException("no scene " + name);
            }

            Host.FinishLoading();
        }

        private static void BuildMain()
        {
            // MainModel first, so that GameObject.Find and the Java side's messages find it; its controller is added last,
            // so that the pools, LevelModel and the services have started before MainModelController.Start uses them.
            var mainModel = Node("MainModel", null);
            var uiRoot = Node("UI Root", null);
            var root = uiRoot.AddComponent<UIRoot>();
            root.activeHeight = 1136;
            uiRoot.AddComponent<AdjustHeight>();
            UICamera.currentCamera = Node("Camera", uiRoot).AddComponent<Camera>();

            var sound = Node("SoundSetup", null);
            var soundSetup = sound.AddComponent<SoundSetup>();
            var music = sound.AddComponent<AudioSource>();
            music.clip = Clip("Music");
            music.loop = true;
            foreach (var field in typeof(SoundSetup).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            {
                field.SetValue(soundSetup, Clip(field.Name));
            }

            soundSetup.TickTackTime = 0.5f;

            // background
            var background = Node("Background", uiRoot);
            var backgroundManager = background.AddComponent<BackgroundManager>();
            backgroundManager.GuiRoot = root;
            backgroundManager.RootAdjustment = uiRoot.GetComponent<AdjustHeight>();
            backgroundManager.BackgroundImages = Enumerable.Range(1, 5).Select(i => new Texture2D(640, 1136) { name = "background" + i }).ToArray();
            backgroundManager.BackgroundSizes = Enumerable.Repeat(new Vector2(640, 1136), 5).ToArray();
            backgroundManager.SimpleShaderMaterial = new Material("Simple");
            backgroundManager.FadeShaderMaterialFirst = new Material("FadeFirst");
            backgroundManager.FadeShaderMaterialLast = new Material("FadeLast");
            backgroundManager.Top1 = Texture("Top1", background);
            backgroundManager.Top2 = Texture("Top2", background);
            backgroundManager.Mid1 = Texture("Mid1", background);
            backgroundManager.Mid2 = Texture("Mid2", background);
            backgroundManager.Bot1 = Texture("Bot1", background);
            backgroundManager.Bot2 = Texture("Bot2", background);

            // physical gems falling behind the main menu
            var physical = Node("PhysicalGems", uiRoot);
            var physicalGem = Prefab("PhysicalGem");
            var physicalController = physicalGem.AddComponent<PhysicalGemController>();
            physicalController.Torque = 50f;
            physicalController.Sprite = physicalGem.AddComponent<tk2dSprite>();
            physicalGem.AddComponent<Rigidbody2D>();
            var physicalGemPool = physical.AddComponent<PhysicalGemPool>();
            physicalGemPool.Sprites = GemNames.Select(n => "gem_" + n).ToArray();
            physicalGemPool.GemController = physicalGem;
            physicalGemPool.InstanceCount = 10;
            physicalGemPool.Root = physical;
            physicalGemPool.EmissionRate = 2f;
            physicalGemPool.PhysicalObjects = new[] { Node("PhysicalFloor", physical, new Vector3(0, -600)) };

            // the board
            var game = Node("Game", uiRoot);
            var gemRoot = Node("GemRoot", game, new Vector3(0, -40));
            var middle = Node("Middle", gemRoot);
            var levelObject = Node("LevelModel", game);
            var levelModel = levelObject.AddComponent<LevelModel>();
            levelModel.GemRoot = gemRoot;
            levelModel.Middle = middle;
            levelModel.SelectedIndicator = Node("SelectedIndicator", gemRoot);
            levelModel.SelectedEffect = Node("SelectedEffect", levelModel.SelectedIndicator).AddComponent<ParticleSystem>();
            levelModel.SelectionCircle = Node("SelectionCircle", gemRoot).AddComponent<tk2dSprite>();
            levelModel.SelectionCircle.SetSprite("selection");
            levelModel.Gems = Enumerable.Range(0, 7).Select(i => GemPrefab((CellType)(i + 1), GemNames[i])).ToArray();
            levelModel.BackgroundManager = backgroundManager;
            levelModel.Sounds = soundSetup;

            var effects = Node("Effects", game);
            levelModel.DestroyGemEffectPool = SpritePool("DestroyGemEffectPool", effects, "destroy");
            var effectsModel = effects.AddComponent<EffectsModel>();
            levelModel.EffectsModel = effectsModel;
            effectsModel.Explosion9Pool = SpritePool("Explosion9Pool", effects, "explosion9");
            effectsModel.FireLinePool = SpritePool("FireLinePool", effects, "fireline");
            effectsModel.YellowSpiralPool = SpritePool("YellowSpiralPool", effects, "yellowspiral");
            effectsModel.LightningPool = SpritePool("LightningPool", effects, "lightning");
            effectsModel.GreenSplashPool = SpritePool("GreenSplashPool", effects, "greensplash");
            effectsModel.PurpleSplashPool = SpritePool("PurpleSplashPool", effects, "purplesplash");
            effectsModel.Explosion9Sound = Clip("Explosion9Sound");
            effectsModel.FireLineSound = Clip("FireLineSound");
            effectsModel.CrossStarsSound = Clip("CrossStarsSound");
            effectsModel.LightningSound = Clip("LightningSound");
            effectsModel.GreenPuffSound = Clip("GreenPuffSound");
            effectsModel.PurpleSplashSound = Clip("PurpleSplashSound");
            effectsModel.PrismaticSound = Clip("PrismaticSound");

            var labels = Node("Labels", game, gemRoot.transform.localPosition);
            var scoreLabelPool = labels.AddComponent<ScoreLabelPool>();
            levelModel.ScoreLabelPool = scoreLabelPool;
            scoreLabelPool.Anchor = labels;
            scoreLabelPool.Label = Prefab("MessageLabel");
            scoreLabelPool.Label.AddComponent<UILabel>().depth = 10;
            scoreLabelPool.TextMesh = Prefab("ScoreText");
            scoreLabelPool.TextMesh.AddComponent<tk2dTextMesh>();
            scoreLabelPool.InstanceCount = 64;
            scoreLabelPool.HalfDuration = 0.75f;
            scoreLabelPool.TrophySprite = Prefab("Trophy");
            Node("TrophySprite", scoreLabelPool.TrophySprite).AddComponent<tk2dSprite>();
            scoreLabelPool.TrophySpriteCount = 4;

            var timeLabels = Node("TimeLabels", gemRoot);
            var timeLabelPool = timeLabels.AddComponent<TimeLabelPool>();
            levelModel.TimeLabelPool = timeLabelPool;
            timeLabelPool.Anchor = timeLabels;
            timeLabelPool.Label = Prefab("TimeLabel");
            timeLabelPool.Label.AddComponent<UILabel>();
            timeLabelPool.Label.AddComponent<TweenColor>().enabled = false;
            timeLabelPool.InstanceCount = 64;

            // the game's head-up display
            var hud = Node("Hud", game);
            var scoreController = hud.AddComponent<ScoreController>();
            levelModel.ScoreController = scoreController;
            scoreController.LabelScore = Label("LabelScore", hud, "SCORE:\n0");
            scoreController.LabelMode = Label("LabelMode", hud, "");
            scoreController.LabelLevel = Label("LabelLevel", hud, "");
            scoreController.ProgressBarRoot = Node("ProgressBar", hud);
            Sprite("ProgressFrame", scoreController.ProgressBarRoot);
            scoreController.TimeLabel = Label("TimeLabel", scoreController.ProgressBarRoot, "");
            scoreController.TimeMiddleLabel = Label("TimeMiddleLabel", scoreController.ProgressBarRoot, "/");
            scoreController.TimeToLoseLabel = Label("TimeToLoseLabel", scoreController.ProgressBarRoot, "");
            scoreController.TimeProgressSprite = Sprite("TimeProgress", scoreController.ProgressBarRoot);
            scoreController.LevelProgressSprite = Sprite("LevelProgress", scoreController.ProgressBarRoot);

            var fps = Node("FpsCounter", uiRoot, new Vector3(-250, 540));
            var fpsCounter = fps.AddComponent<FpsCounter>();
            fpsCounter.Frequency = 1f;
            fpsCounter.Label = Label("LabelFps", fps, "");

            // services
            var services = Node("Services", uiRoot, new Vector3(0, -420));
            var gameServices = Node("AndroidGameServices", services).AddComponent<AndroidGameServices>();
            levelModel.GameServices = gameServices;
            gameServices.ButtonLoginGoogle = Button("ButtonLoginGoogle", services);
            gameServices.ButtonLoginLabel = Label("LabelLoginGoogle", gameServices.ButtonLoginGoogle, "SIGN IN");
            gameServices.ButtonAchievementsGoogle = Button("ButtonAchievementsGoogle", services);
            gameServices.ButtonLeaderboardsGoogle = Button("ButtonLeaderboardsGoogle", services);
            gameServices.LabelHintGoogle = Label("LabelHintGoogle", services, "Sign in to Google Play").gameObject;
            var facebook = Node("FacebookController", services).AddComponent<FacebookController>();
            facebook.ButtonLogin = Button("ButtonLoginFacebook", services);
            facebook.LabelLogin = Label("LabelLoginFacebook", facebook.ButtonLogin, "Login with Facebook");
            facebook.AndroidGameServices = gameServices;
            gameServices.FacebookController = facebook;

            var banner = Node("AdMobBanner", uiRoot, new Vector3(0, -520));
            var adMobBanner = banner.AddComponent<AdMobBanner>();
            adMobBanner.Banner = Node("Banner", banner);
            Label("LabelAdvertisement", adMobBanner.Banner, "[ advertisement ]");

            // menus
            var main = mainModel.AddComponent<MainModelController>();
            main.BackgroundManager = backgroundManager;
            main.LevelModel = levelModel;
            main.SoundSetup = soundSetup;
            main.PhysicalGemPool = physicalGemPool;
            main.AndroidGameServices = gameServices;
            main.FacebookController = facebook;
            main.GameContent = new[] { hud };
            main.LabelBottomInfo = Label("LabelBottomInfo", uiRoot, "JeweLife").gameObject;
            main.LoadingWebLabel = Label("LoadingWebLabel", uiRoot, "LOADING...").gameObject;
            main.LoadingWebLabel.SetActive(false);
            main.PauseButton = Button("ButtonPause", hud);

            main.MainMenuPanel = Node("MainMenuPanel", uiRoot);
            main.MainMenuContainer = Node("MainMenuContainer", main.MainMenuPanel);
            Label("LabelTitle", main.MainMenuContainer, "JEWELIFE");
            main.ButtonPlay = Button("ButtonPlay", main.MainMenuContainer);
            main.ButtonScores = Button("ButtonScores", main.MainMenuContainer);
            main.ButtonBilling = Button("ButtonBilling", main.MainMenuContainer);
            main.ButtonRateMainMenu = Button("ButtonRateMainMenu", main.MainMenuContainer);
            main.LabelRateMainMenu = Label("LabelRateMainMenu", main.ButtonRateMainMenu, "");
            main.ButtonSkillz = Button("ButtonSkillz", main.MainMenuContainer);
            main.SkillzContent = new[] { main.ButtonSkillz };
            main.OptionMusic = Toggle("OptionMusic", main.MainMenuContainer, "NO MUSIC");
            main.OptionSound = Toggle("OptionSound", main.MainMenuContainer, "NO SOUND");
            main.OptionHints = Toggle("OptionHints", main.MainMenuContainer, "HINTS");

            main.GameTypeMenuPanel = Node("GameTypeMenuPanel", uiRoot);
            main.GameTypeMenuContainer = Node("GameTypeMenuContainer", main.GameTypeMenuPanel);
            main.GameTypeButtons = new[]
                {
                    Binding("ButtonClassic", main.GameTypeMenuContainer, GameType.Classic),
                    Binding("ButtonBlitz", main.GameTypeMenuContainer, GameType.Blitz),
                    Binding("ButtonTimed", main.GameTypeMenuContainer, GameType.Timed),
                    Binding("ButtonRelax", main.GameTypeMenuContainer, GameType.Lazy),
                    Binding("ButtonGameTypeBack", main.GameTypeMenuContainer, GameType.None)
                };
            main.FacebookHints = new[] { Label("LabelFacebookHint", main.GameTypeMenuContainer, "Log in with Facebook to share your scores").gameObject };

            main.LoadGamePanel = Node("LoadGamePanel", uiRoot);
            main.LoadGameContainer = Node("LoadGameContainer", main.LoadGamePanel);
            Label("LabelLoadGame", main.LoadGameContainer, "SAVED GAME FOUND");
            main.LabelLoadGameType = Label("LabelLoadGameType", main.LoadGameContainer, "");
            main.ButtonLoadGamePlay = Button("ButtonLoadGamePlay", main.LoadGameContainer);
            main.ButtonLoadGameRestart = Button("ButtonLoadGameRestart", main.LoadGameContainer);
            main.ButtonLoadGameBack = Button("ButtonLoadGameBack", main.LoadGameContainer);

            main.PauseMenuContainer = Node("PauseMenuContainer", uiRoot);
            Label("LabelPaused", main.PauseMenuContainer, "PAUSED");
            main.PauseResumeButton = Button("ButtonPauseResume", main.PauseMenuContainer);
            main.PauseQuitButton = Button("ButtonPauseQuit", main.PauseMenuContainer);
            main.ButtonRatePause = Button("ButtonRatePause", main.PauseMenuContainer);
            main.LabelRatePause = Label("LabelRatePause", main.ButtonRatePause, "");
            main.PauseQuitMenuContainer = Node("PauseQuitMenuContainer", uiRoot);
            Label("LabelPauseQuit", main.PauseQuitMenuContainer, "QUIT THE GAME?");
            main.PauseQuitLabelInfo = Label("PauseQuitLabelInfo", main.PauseQuitMenuContainer, "");
            main.PauseQuitButtonYes = Button("ButtonPauseQuitYes", main.PauseQuitMenuContainer);
            main.PauseQuitButtonNo = Button("ButtonPauseQuitNo", main.PauseQuitMenuContainer);

            main.GameOverMenuPanel = Node("GameOverMenuPanel", uiRoot);
            main.GameOverMenuContainer = Node("GameOverMenuContainer", main.GameOverMenuPanel);
            Label("LabelGameOver", main.GameOverMenuContainer, "GAME OVER");
            scoreController.LabelReason = Label("LabelReason", main.GameOverMenuContainer, "");
            scoreController.LabelScoreGameOver = Label("LabelScoreGameOver", main.GameOverMenuContainer, "");
            scoreController.LabelLevelGameOver = Label("LabelLevelGameOver", main.GameOverMenuContainer, "");
            main.GameOverButtonRetry = Button("ButtonGameOverRetry", main.GameOverMenuContainer);
            main.GameOverButtonMenu = Button("ButtonGameOverMenu", main.GameOverMenuContainer);
            main.GameOverButtonFacebook = Button("ButtonGameOverFacebook", main.GameOverMenuContainer);
            main.GameOverLabelSkillz = Label("LabelGameOverSkillz", main.GameOverMenuContainer, "SKILLZ TOURNAMENT GAME SUBMITTED").gameObject;

            // billing screen
            var billingPanel = Node("BillingPanel", uiRoot);
            var billingContainer = Node("BillingContainer", billingPanel);
            var billing = billingPanel.AddComponent<BillingController>();
            main.BillingController = billing;
            billing.MenuPanel = billingPanel;
            billing.MenuContainer = billingContainer;
            Label("LabelBillingAds", billingContainer, "TURN OFF ADS");
            billing.ButtonBuyAds = Button("ButtonBuyAds", billingContainer);
            billing.ButtonBuyAdsLabel = Label("LabelBuyAds", billing.ButtonBuyAds, "");
            billing.LabelLoadingAds = Label("LabelLoadingAds", billingContainer, "LOADING...");
            Label("LabelBillingTreasury", billingContainer, "FILL THE TREASURY");
            billing.ButtonBuyTreasury = Button("ButtonBuyTreasury", billingContainer);
            billing.ButtonBuyTreasuryLabel = Label("LabelBuyTreasury", billing.ButtonBuyTreasury, "");
            billing.LabelLoadingTreasury = Label("LabelLoadingTreasury", billingContainer, "LOADING...");
            billing.ButtonBillingRestore = Button("ButtonBillingRestore", billingContainer);
            billing.AdMobBanner = adMobBanner;
            main.ButtonBillingBack = Button("ButtonBillingBack", billingContainer);

            // scores screen
            var scoresPanel = Node("ScoresPanel", uiRoot);
            var scoresContainer = Node("ScoresContainer", scoresPanel);
            var scores = scoresPanel.AddComponent<ScoresController>();
            main.ScoresController = scores;
            scores.MenuPanel = scoresPanel;
            scores.MenuContainer = scoresContainer;
            scores.LabelMode = Label("LabelScoresMode", scoresContainer, "");
            scores.Rows = Enumerable.Range(1, 10).Select(i => Label("LabelScoresRow" + i, scoresContainer, "")).ToArray();
            scores.GameTypeButtons = GameTypeTools.Implemented.Select(t => Binding("ButtonScores" + t, scoresContainer, t)).ToArray();
            scores.TreasuryRows = Enumerable.Range(0, 7).Select(i => Label("LabelTreasury" + i, scoresContainer, "")).ToArray();
            main.ButtonScoresBack = Button("ButtonScoresBack", scoresContainer);
        }

        private static GameObject GemPrefab(CellType type, string name)
        {
            var gem = Prefab("Gem" + type);
            var controller = gem.AddComponent<GemController>();
            controller.CellType = type;
            controller.Sprite = gem.AddComponent<tk2dSprite>();
            controller.Sprite.SetSprite("gem_" + name);
            gem.AddComponent<MeshRenderer>();
            gem.AddComponent<Collider2D>();
            controller.Glitter = Node("Glitter", gem).AddComponent<ParticleSystem>();
            controller.Hint = Node("Hint", gem).AddComponent<ParticleSystem>();
            controller.PowerIndicators = new[] { Node("PowerIndicator", gem) };
            return gem;
        }

        private static AnimatedSpritePool SpritePool(string name, GameObject parent, string clip)
        {
            var prefab = Prefab(clip);
            prefab.AddComponent<tk2dSprite>().SetSprite(clip);
            var animator = prefab.AddComponent<tk2dSpriteAnimator>();
            // Fifteen frames at 30 fps make a half-second clip, but every entry is null. A real
            // tk2d frame names its sprite, and this tk2d stub's animator never reads the frames.
            animator.DefaultClip = new tk2dSpriteAnimationClip { name = clip, fps = 30f, frames = new tk2dSpriteAnimationFrame[15] };
            var pool = Node(name, parent).AddComponent<AnimatedSpritePool>();
            pool.Sprite = prefab;
            pool.InstanceCount = 64;
            return pool;
        }

        private static GameTypeButtonBinding Binding(string name, GameObject parent, GameType type)
        {
            return new GameTypeButtonBinding { Button = Button(name, parent), GameType = type };
        }

        private static GameObject Node(string name, GameObject parent, Vector3 position = default)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.parent = parent.transform;
            }

            go.transform.localPosition = position;
            return go;
        }

        private static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            Host.MakePrefab(go);
            return go;
        }

        private static GameObject Button(string name, GameObject parent)
        {
            var go = Node(name, parent);
            // A button is only a named node with a Collider2D, which is all Player checks to list
            // it and tap it; no NGUI UIButton is added.
            go.AddComponent<Collider2D>();
            return go;
        }

        private static UILabel Label(string name, GameObject parent, string text)
        {
            var label = Node(name, parent).AddComponent<UILabel>();
            label.text = text;
            return label;
        }

        private static UIToggle Toggle(string name, GameObject parent, string caption)
        {
            var go = Button(name, parent);
            Label("Label" + name, go, caption);
            return go.AddComponent<UIToggle>();
        }

        private static UISprite Sprite(string name, GameObject parent)
        {
            return Node(name, parent).AddComponent<UISprite>();
        }

        private static UITexture Texture(string name, GameObject parent)
        {
            return Node(name, parent).AddComponent<UITexture>();
        }

        private static AudioClip Clip(string name)
        {
            return new AudioClip { name = name };
        }
    }
}

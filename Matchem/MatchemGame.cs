/*
 * Sets up the game's managers and screens and tracks how far content loading has gone. The
 * constructor sets the working directory, creates the Renderer and adds the gamer-services,
 * virtual gamepad and storage components. Initialize then creates the asset, object, AI,
 * controller and state-manager singletons, runs base.Initialize and starts the first two states.
 * LoadAllContent builds every remaining state and moves loadingState forward after each group, so
 * GetLoadingState can report progress while it runs. When a storage device is chosen, the options
 * and high-score managers are rebuilt on that device's container.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using GameplayLib;
using RenderLib;
using AssetLib;
using ControllerLib;
using ComponentLib.ComponentSystem;
using Matchem.Logic;
using Matchem.Settings;
using Matchem.States;
using Matchem.Helper;

namespace Matchem
{
    /// <summary>
    /// The game: creates the systems in the order the states need them, holds every state,
    /// and loads the content screen by screen (ContentLoadingState).
    /// </summary>
    public sealed class MatchemGame : Game
    {
        /// <summary>
        /// Starts at Unloaded and only LoadAllContent assigns it, always forward, ending at
        /// AllLoaded.
        /// </summary>
        ContentLoadingState loadingState = ContentLoadingState.Unloaded;

        public OptionsManager optionsManager;
        public HighScoreManager HighScoreManager;
        public SoundManager SoundManager;
        public StorageDeviceManager StorageDeviceManager;
        public GamePlayState GameScene;

        internal SplashScreenBackgroundState StateSplashScreenBackground;
        internal TitleIntroState StateTitleIntro;
        internal SplashScreenState StateSplashScreen;
        internal MainMenuBackgroundState StateMainMenuBackground;
        internal MainMenuState StateMainMenu;
        internal GameModeSelection StateGameModeSelection;
        internal StageSelection StateStageSelection;
        internal OptionsMenuState StateOptionsMenu;
        internal CreditsScreenState StateCreditsScreen;
        internal GamePlayState StateGamePlay;
        internal ChapterTransition StateChapterTransition;
        internal ActLoadingState StateActLoading;
        internal LostState StateLost;
        internal EndGameTransition StateEndTransition;
        internal InGameMenuState StateInGameMenu;
        internal ConfirmScreenState StateConfirmScreen;

        public MatchemGame()
        {
            // Content, game.xml and the stage packs are found beside the program.
            System.IO.Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Renderer.Create(this);
            Content.RootDirectory = "Content";

            Components.Add(new GamerServicesComponent(this));
            Components.Add(new Stubs.VirtualGamePad(this));

            StorageDeviceManager = new StorageDeviceManager(this);
            StorageDeviceManager.DeviceSelected += new EventHandler(StorageDeviceSelected);
            Components.Add(StorageDeviceManager);

            // With a null container both managers exist before any device is chosen;
            // StorageDeviceSelected replaces them.
            optionsManager = new OptionsManager(null);
            HighScoreManager = new HighScoreManager(null, 0);
        }

        protected override void Initialize()
        {
            // GraphicsDevice is passed here because the device is available by the time Initialize
            // runs.
            Renderer.Instance.Init(1, GraphicsDevice);

            AssetManager.Create(Content);
            AssetManager.Instance.MapPath = "";
            GameObjectManager.Create();
            AIManager.Create(this);

            // The controller manager is sized by GameAction.Count and starts with the main-menu
            // pad mapping.
            ControllerManager.Create(this, (int)GameAction.Count);
            ControllerManager.Instance.GamePadMap = GameControllerActions.GamePadMapMainMenu;
            // The instance is not kept in a field; it is fetched back from Services after
            // base.Initialize.
            new GameStateManager(this);

            SoundManager = new SoundManager(this);
            BlueFlameAnimation.Create(this);

            // Initializes the components added so far, so the states below are created after them.
            base.Initialize();

            IGameStateManager stateManager = (IGameStateManager)Services.GetService(typeof(IGameStateManager));
            StateSplashScreenBackground = new SplashScreenBackgroundState(this);
            // The background is switched to at once, and the title intro is then passed to
            // ChangeState with false.
            stateManager.ChangeStateImmediate(StateSplashScreenBackground);
            StateTitleIntro = new TitleIntroState(this);
            stateManager.ChangeState(StateTitleIntro, false);
        }

        /// <summary>Opens this game's container on the chosen device: options and high scores are read from it.</summary>
        void StorageDeviceSelected(object sender, EventArgs args)
        {
            StorageContainer container = StorageDeviceManager.Device.OpenContainer("Matchem");
            optionsManager = new OptionsManager(container);
            // Reads StateStageSelection, which LoadAllContent builds, so the high-score table is
            // sized by the loaded stage descriptions; that state has to exist before a device is
            // selected.
            HighScoreManager = new HighScoreManager(container, StateStageSelection.StageDescriptions.Count);
        }

        public ContentLoadingState GetLoadingState()
        {
            return loadingState;
        }

        /// <summary>Builds every screen, loading its content, in the order of ContentLoadingState.</summary>
        public void LoadAllContent()
        {
            // Each later assignment marks a group as finished, so a caller of GetLoadingState sees
            // StageSelectionLoaded only once StateStageSelection is built; each sound load comes
            // before the states listed after it.
            loadingState = ContentLoadingState.Loading;
            SoundManager.LoadMenuSounds();
            StateSplashScreen = new SplashScreenState(this);
            StateMainMenuBackground = new MainMenuBackgroundState(this);
            StateMainMenu = new MainMenuState(this);
            loadingState = ContentLoadingState.MainMenuLoaded;
            StateGameModeSelection = new GameModeSelection(this);
            loadingState = ContentLoadingState.GameModeSelectionLoaded;
            StateStageSelection = new StageSelection(this);
            loadingState = ContentLoadingState.StageSelectionLoaded;
            StateOptionsMenu = new OptionsMenuState(this);
            loadingState = ContentLoadingState.OptionLoaded;
            SoundManager.LoadCreditSounds();
            StateCreditsScreen = new CreditsScreenState(this);
            loadingState = ContentLoadingState.CreditsLoaded;
            SoundManager.LoadInGameSounds();
            StateGamePlay = new GamePlayState(this);
            StateGamePlay.LoadAssets();
            StateChapterTransition = new ChapterTransition(this);
            StateActLoading = new ActLoadingState(this);
            StateLost = new LostState(this);
            StateEndTransition = new EndGameTransition(this);
            loadingState = ContentLoadingState.GameLoaded;
            StateInGameMenu = new InGameMenuState(this);
            StateConfirmScreen = new ConfirmScreenState(this);
            loadingState = ContentLoadingState.InGameMenuLoaded;
            SoundManager.LoadMatchingSounds();
            loadingState = ContentLoadingState.MatchingSoundLoaded;
            SoundManager.LoadUnmatchingSounds();
            loadingState = ContentLoadingState.UnmatchingSoundLoaded;
            SoundManager.LoadAmbientVoices();
            loadingState = ContentLoadingState.AllLoaded;
        }

        protected override void Draw(GameTime gameTime)
        {
            // base.Draw runs the drawable components first, and the Renderer draws after them.
            base.Draw(gameTime);
            Renderer.Instance.Draw();
        }
    }
}

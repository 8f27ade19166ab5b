/*
 * Runs one session of a pair-matching game. A grid of curtained cells hides pairs of identical
 * avatars, the player opens two cells at a time, matched pairs stay open, and a mismatch closes
 * again after a short wait. Update reads input, advances the curtain, teddy, combo and score-count
 * animations, counts down time or tries, and drives a GameStatus state machine toward either the
 * next chapter or game over. Draw renders the layered background, lightning, the board and the
 * HUD, and also advances clouds, lightning and the chapter intro fade once per frame. Setup order
 * matters: the constructor binds the avatar components, LoadAssets loads content and emitters,
 * then CurrentStage, LoadStageData and CacheValidAvatars must be in place before Initialize calls
 * StartNewGame, which lays out chapter 0. Cells live in CellInfos at row * MaxColumn + column, and
 * the static avatar arrays use the same indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using ControllerLib;
using GameplayLib;
using AssetLib;
using SystemLib;
using RenderLib;
using Node2D = RenderLib.Node2D;
using RenderLib.FXSystem;
using ComponentLib.ComponentSystem;
using ComponentLib.Components;
using MatchemRuntimeData;
using Matchem.Logic;
using Matchem.Settings;

namespace Matchem.States
{
    public sealed class GamePlayState : GameState
    {
        #region Fields

        #region Static field
        /// <summary>
        /// Row stride for every cell index in this class. Cell (row, column) is stored at row * 6 +
        /// column whatever the current grid width is, so narrower grids leave gaps in the flat
        /// arrays.
        /// </summary>
        static readonly Int32 MaxColumn = 6;
        /// <summary>
        /// Largest row count of any grid layout. With MaxColumn it sizes CellInfos and the avatar
        /// arrays to 24 slots.
        /// </summary>
        static readonly Int32 MaxRow = 4;
        /// <summary>
        /// A guess holds two open cells. The same count drives pair placement in
        /// AssignValuesToCells, which puts each avatar into exactly this many cells.
        /// </summary>
        private const Int32 MaxSelectableCells = 2;
        /// <summary>
        /// Size of the pool of distinct match keys built by InitRandomNumberPool.
        /// AssignValuesToCells reads the pool cyclically.
        /// </summary>
        private const Int32 MaxRandomNumbers = 256;
        private const Int32 MaxParticleSystems = 4;
        /// <summary>
        /// Length in milliseconds of each combo-popup phase (pop-in, then fly to the HUD). It is
        /// also the divisor for the fade ratio of a broken combo.
        /// </summary>
        private const Single MultiplierTime = 600.0f;
        /// <summary>
        /// Time Attack warning threshold of 60 s. Crossing it plays one warning sound and flashes
        /// the timer for 2 s.
        /// </summary>
        private const Int32 FirstAlertTime = 60 * 1000;
        /// <summary>
        /// Final Time Attack threshold of 10 s, which starts the looping heartbeat. It is also
        /// reused as the 10 s of time granted per bonus unit on long combos.
        /// </summary>
        private const Int32 LastAlertTime = 10 * 1000;
        /// <summary>
        /// Tries-mode counterparts of the two time thresholds: warn at 10 tries left, heartbeat and
        /// continuous flashing at 5.
        /// </summary>
        private const Int32 FirstAlertTries = 10;
        private const Int32 LastAlertTries = 5;
        private const Int32 MaxClouds = 8;
        private const Int32 FadeTimeSpeed = 600;
        private const Int32 MaxChapterIntroTime = 3000;
        private const Int32 LIGHTNING_STRIKE_LOW = 3;
        /// <summary>
        /// Evaluates to 30. Random.Next excludes its upper bound, so the wait between lightning
        /// strikes is 3 to 29 whole seconds.
        /// </summary>
        private const Int32 LIGHTNING_STRIKE_HIGH = ((60 * 1) / 2);
        private const Int32 LIGHTNING_POSITIONX_LOW = 10;
        private const Int32 LIGHTNING_POSITIONX_HIGH = 700;
        /// <summary>
        /// Milliseconds a mismatched pair stays open before EvaluateMatch closes it.
        /// </summary>
        private const Int32 CurtainDuration = 700;
        #endregion

        #region Game type stage data
        internal GameMode GameType;
        #endregion

        #region Camera
        private Camera camera;
        #endregion

        #region Time left
        internal Int32 TimeLeft;
        #endregion
        /// <summary>
        /// Tries left in the non-time mode. A mismatch decrements it in either mode, but only this
        /// mode ends the game when it reaches 0.
        /// </summary>
        internal Int32 NumMissesLeft;

        #region Score & Gamestatus
        /// <summary>
        /// Displayed score. It grows gradually as ScoreCalc drains its reserve, except for the flat
        /// first-try bonus, which is added directly.
        /// </summary>
        public UInt32 TotalScore;
        /// <summary>
        /// Final score computed by AssignHighScore: TotalScore plus the leftover time or tries
        /// bonus. It is the value submitted to the high-score table.
        /// </summary>
        public UInt32 TrueScore;
        internal String EndScore;
        #endregion

        #region Pre grid
        /// <summary>
        /// Grid size per chapter as (columns, rows). Every layout has an even cell count (6, 12,
        /// 16, 20, 24, 24), which the pairing in AssignValuesToCells relies on because it removes
        /// two cells per pass. Chapters past the last entry reuse the last layout.
        /// </summary>
        private static readonly Point[] Grids = { new Point(3, 2), new Point(4, 3), new Point(4, 4), new Point(5, 4), new Point(6, 4), new Point(6, 4) };

        /// <summary>
        /// Cursor cells. While the two differ, UpdateSpriteIndicator slides the indicator from
        /// PreviousCell to CurrentCell, then sets them equal again.
        /// </summary>
        private Int32 PreviousCell;
        private Int32 CurrentCell;
        #endregion

        #region Audio
        private Song BGMusic;
        #endregion

        #region Grid state
        /// <summary>
        /// Number of currently open, unresolved cells (0 to 2). It is reset when a pair resolves or
        /// when a third pick replaces a failed pair.
        /// </summary>
        private Int32 NumSelectedCells;

        /// <summary>
        /// Per-cell state, match key, curtain frame and screen rectangle. Only slots inside the
        /// current grid are updated or drawn.
        /// </summary>
        private CellInfo[] CellInfos = new CellInfo[MaxColumn * MaxRow];
        #endregion

        #region Rectangle for combo_frame
        private Rectangle SpriteIndicatorRect = Rectangle.Empty;
        #endregion

        #region Chapter
        public Int32 ChapterCount;
        #endregion

        #region Selected Cell Index
        /// <summary>
        /// Flat indices of the open cells of the current guess. -1 marks an empty slot, and slot 0
        /// is filled first.
        /// </summary>
        private Int32[] SelectedCells = new Int32[MaxSelectableCells];
        #endregion

        #region Particle & Flash Animation
        private Int32[] NumParticleIncrements = { 0, 10, 50, 100, 200 };
        #endregion

        #region Random number
        /// <summary>
        /// Pool of distinct values from 1 to 1000 used as match keys. RandomNumberIndex walks it
        /// and wraps at MaxRandomNumbers.
        /// </summary>
        private Int32[] RandomNumberPool;
        private Int32 RandomNumberIndex;
        #endregion

        #region Font
        private SpriteFont Font;
        /// <summary>
        /// Used for Score and Timer display. React with increase in text-size by x.8 , which is why we use a seperate Font.
        /// </summary>
        public SpriteFont ScoreFont;
        #endregion

        private Stage<Texture2D, SoundEffect> StageData;

        private StageManager stageManager;
        private Texture2D Flash;

        internal StageDescription<Texture2D> CurrentStage;

        #region Screen defination
        private Rectangle ScreenDimensions = new Rectangle(0, 0, 1280, 720);
        #endregion

        #region Avatar light related
        private readonly Vector3 DefaultAvatarAmbientColor = new Vector3(0.45f, 0.45f, 0.45f);
        #endregion

        #region Background texture sprite
        private struct Cloud
        {
            public Texture2D Sprite;
            public Vector2 Position;
            public Rectangle DestRect;
            public Boolean bFlipped;
            public Single Speed;
        }
        internal struct CloudSprite
        {
            internal Texture2D Sprite;
        }
        #endregion

        private Cloud[] Clouds = new Cloud[MaxClouds];
        /// <summary>
        /// CloudNames is static, so it is initialized before any instance field initializer runs.
        /// That is why its length can size this array even though it is declared below.
        /// </summary>
        private CloudSprite[] CloudSprites = new CloudSprite[CloudNames.Length];
        private static readonly String[] CloudNames = new String[3] {
            "sprites\\GamePlay\\cloud2",
            "sprites\\GamePlay\\cloud2",
            "sprites\\GamePlay\\cloud3"
         };

        #region Lightning

        /// <summary>
        /// Bolt textures. UpdateLightning picks one with StrikeCount after decrementing it, so a
        /// 3-flash strike draws indices 2, 1, 0 in that order.
        /// </summary>
        private Texture2D[] Lightning = new Texture2D[3] { null, null, null };
        /// <summary>
        /// One board-area flash overlay per chapter index 0 to 4, selected by CurrentChapterFlash.
        /// </summary>
        private Texture2D[] GameAreaFlash = new Texture2D[5] { null, null, null, null, null };
        /// <summary>
        /// Starts at -1 so that the first StartNewChapter increments it to 0. It stops increasing
        /// at 4, so the sixth chapter reuses the last overlay.
        /// </summary>
        private Int32 CurrentChapterFlash = -1;
        private readonly String[] LightningNames = new String[3]
        {
			 "sprites\\Thunder01",
			 "sprites\\Thunder03",
			 "sprites\\Thunder02"
        };
        private readonly String[] GameFlashNames = new String[5]
        {
            "sprites\\GameAreaFlash1",
            "sprites\\GameAreaFlash2",
            "sprites\\GameAreaFlash3",
            "sprites\\GameAreaFlash4",
            "sprites\\GameAreaFlash5"
        };
        #endregion

        #region Teddie sprites

        /// <summary>
        /// Indices into Sprites and SpriteNames, so the enum order must match the name array.
        /// TeddyFlash1 to TeddyFlash3 sit exactly 13 above TeddyIdle, TeddyPull0 and TeddyPull1,
        /// and Draw relies on that to find each frame's flash overlay.
        /// </summary>
        internal enum Sprite
        {
            TeddyIdle = 0,
            TeddyPull0 = 1,
            TeddyPull1 = 2,
            Indicator = 3,
            Stand = 4,
            StandFlash = 5,
            Sky = 6,
            Moon = 7,
            MoonGlow = 8,
            BGLayerCombined = 9,
            GroundFlash = 10,
            Grass = 11,
            TintAfterGround = 12,
            TeddyFlash1 = 13,
            TeddyFlash2 = 14,
            TeddyFlash3 = 15,
            Fog = 16,
            BushLeft = 17,
            BushLeftFlash = 18,
            BushRight = 19,
            BushRightFlash = 20,
            IdenticalAvatars = 21,
            Count = 22
        }

        #endregion

        private Texture2D[] Sprites = new Texture2D[(int)Sprite.Count];

        private readonly String[] SpriteNames = new String[(int)Sprite.Count] 
        {
            "sprites\\TeddyFrame1", //Idle
            "sprites\\TeddyFrame2", //Pull
            "sprites\\TeddyFrame3", //Pull Back
            "sprites\\indicator", //sprite indicater
            "sprites\\FGStand", //The stand with the isle on it for the teddie
            "sprites\\FGstandFlash", //when a match is active this shows which part of the stand they are in.
            //Background only past this point
            "sprites\\GamePlay\\sky", //The sky
            "sprites\\GamePlay\\moon", //The moon
            "sprites\\GamePlay\\moonglow", //This is laid over the moon to mimic an actual glow
            "sprites\\GamePlay\\BGLayerCombined", //This is the hills and clouds right next to the hills in the first two levels
            "sprites\\GamePlay\\GroundFlash", // This is laid over the ground to create the flash effect
            "sprites\\GamePlay\\grass", // The grass that lays over the tinted background
            "sprites\\GamePlay\\TintAfterGround", //This tint the background after the ground and grass, its also shares the same color as the church tint
            "sprites\\TeddyFlash1", //Teddy flash shows when teddy idle comes on and when match occurs. 
            "sprites\\TeddyFlash2",
            "sprites\\TeddyFlash3",
            "sprites\\GamePlay\\fog", // front layer
            "sprites\\GamePlay\\bushleft", //Goes behind the fog in the front, as well as on top.
            "sprites\\GamePlay\\bushleftflash",//This flashes when lightening occurs.
            "sprites\\GamePlay\\bushright",
            "sprites\\GamePlay\\bushrightflash",
            "sprites\\TEXT\\Identicalavatars", // when the screen recieves bonuses, this appears
        };


        internal enum ParticleSprite
        {
            GreenStar = 0,
            PurpleStar = 1,
            WhiteStar = 2,
            YellowStar = 3,
            Count = 4
        }

        /// <summary>
        /// One star texture per emitter. LoadAssets builds Particles[i] from ParticleSprites[i].
        /// </summary>
        private Texture2D[] ParticleSprites = new Texture2D[(Int32)ParticleSprite.Count];
        private readonly String[] ParticleSpriteNames = new String[(Int32)ParticleSprite.Count] 
        {
            "sprites\\StarParticalgreen",
            "sprites\\StarParticalPurple",
            "sprites\\StarParticalwhite",
            "sprites\\StarParticalYellow",
        };

        /// <summary>
        /// Four spray emitters, one per star colour. A match feeds the same particle count to every
        /// emitter at both avatar positions.
        /// </summary>
        FXEmitter[] Particles = new FXEmitter[MaxParticleSystems];

        /// <summary>
        /// Milliseconds per curtain animation frame: the configured total curtain time divided by
        /// the number of frame steps between closed and open.
        /// </summary>
        private Int32 CurtainAnimationSpeedPerFrame;

        #region Positions
        private Vector2 TeddyPosition;
        private Vector2 StandPosition;
        #endregion

        #region Warning/Alert
        /// <summary>
        /// True means the alert is armed and will fire when its threshold is crossed. They re-arm
        /// if a bonus lifts the time or tries back above the threshold.
        /// </summary>
        Boolean FirstAlert = true, LastAlert = true;
        private Color AlertColor = Color.White;
        #endregion

        #region Game End/Loose state
        /// <summary>
        /// Pause in milliseconds between the end condition and the curtains starting to close.
        /// StartNewGame copies it into gameEndingDelayLeft.
        /// </summary>
        private Int32 gameEndingDelayMilli = 300;
        private Int32 gameEndingDelayLeft;
        #endregion

        #region Bonus related

        /// <summary>
        /// Combo text shown in the HUD. It changes only when a combo popup lands on it, or when a
        /// mismatch or new game resets it to "X1".
        /// </summary>
        public String drawComboStr;
        private Boolean FadeOutCombo;
        /// <summary>
        /// Copy of the combo text being blown up and faded out after a broken combo, with its
        /// remaining time, scale, centering offset and alpha.
        /// </summary>
        private String FadingStr;
        private Int32 FadeTimeLeft;
        private Single FadeScale;
        private Vector2 FadePos;
        private Byte FadeAlpha;
        private Byte BonusAddAlpha = 255;
        /// <summary>
        /// Bonus time or tries display. BonusAmount accumulates while the 1000 ms window is active
        /// and fades with BonusAddAlpha.
        /// </summary>
        private Boolean BonusAdd;
        private Int32 BonusAddTime;
        private Int32 BonusAmount;
        #endregion

        #region Bonus Anim Info
        /// <summary>
        /// One flying combo popup. It first scales and fades in at its cell during mPauseTime, then
        /// moves toward the HUD during mLerpTime, drawing MultText at multiplier_position.
        /// </summary>
        public struct MultiplierInfo
        {
            public bool inUse;
            public float Scale;
            public byte alpha;
            public float mPauseTime;
            public float mLerpTime;
            public Vector2 multiplier_position;
            public Vector2 Cell;
            public String MultText;
        }
        /// <summary>
        /// Four popup slots. A new combo popup takes the first free slot and is simply not shown if
        /// all four are busy.
        /// </summary>
        MultiplierInfo[] bonusInfo = new MultiplierInfo[4];
        #endregion

        /// <summary>
        /// Counts a match's points into TotalScore over time. PointReserve holds the points still
        /// to add and CountAmount is the step added every UpdateTrigger ms. Restart marks a short
        /// red pulse during which nothing is drained, and FinishedCalc gates chapter advance.
        /// </summary>
        private struct ScoreCalculator
        {
            public const Int32 UpdateTrigger = 15;
            public const Int32 StartAnim = 500;
            public Int32 PointReserve;
            public Int32 CountAmount;
            public Int32 ElapsedTime;
            public Byte Fade;
            public Byte Color;
            public Boolean Restart;
            public Boolean FinishedCalc;
        }

        private ScoreCalculator ScoreCalc;

        /// <summary>
        /// In trial mode, stages that are not free content get only 30 s.
        /// </summary>
        private readonly Int32 TrialTimeMilli = 30 * 1000;
        /// <summary>
        /// Ambient avatar chatter waits 8 to 12 s after the previous clip ends.
        /// </summary>
        private readonly Int32 AvatarVoiceMinimumDelay = 8 * 1000;
        private readonly Int32 AvatarVoiceMaximumDelay = 12 * 1000;
        private Int32 VoicePlayTimeLeft;
        private Int32 AvatarVoiceDelayUntilNext;

        //Currently the Time Left not Time Taken stuff
        public Int32 LastHour =-1;
        /// <summary>
        /// Minute and second last produced by CalculateTimeStrings. The -1 start forces the first
        /// call to compute them.
        /// </summary>
        public Int32 LastMin = -1;
        public Int32 LastSec = -1;
        #endregion

        #region Chapter Intro
        /// <summary>
        /// Counts down 3000 ms of chapter intro. Draw shows the banner from 2800 ms down and fades
        /// it out below 1000 ms.
        /// </summary>
        private Int32 ChapterIntroTimer = MaxChapterIntroTime;
        private bool ChapterIntro = true;
        #endregion

        #region Background Animation related
        private readonly float BushRotationSpeed = 1.5f; //This is slow so we can have smooth rotational roll in and roll back.
        private readonly float BushRotationMax = 4.0f; //This creates a max roll back and forth so we wont have bushes rolling over themselves.
        private readonly float FogMovementSpeed = 0.8f; //Speed at which the fog will roll back and forward
        private readonly float FogGrowSpeed = 2.0f; //Speed at which the fog will become smaller and larger to create a growing effect.


        private Color IntroColor = Color.White;
        #endregion

        #region Lightning
        /// <summary>
        /// Bolt draw position. Only X is randomized, so Y stays 0 and bolts hang from the top edge.
        /// </summary>
        private Vector2 StrikeLocations = Vector2.Zero;
        /// <summary>
        /// A bolt is drawn for 200 ms, then the next flash of the same strike waits another 100 ms.
        /// </summary>
        private Int32 FlashDuration = 200;
        private Int32 TimeBetweenFlash = 100;
        private Color Fading = Color.White;
        private Color ScreenFading = Color.White;
        #endregion

        #region Indicator Animation
        private Boolean IndicatorFade = true;
        private Color IndicatorBlend = new Color(255, 255, 255, 255);
        /// <summary>
        /// Milliseconds left in the indicator's 100 ms slide between cells.
        /// </summary>
        private Int32 cell_indicator_anim = 100;
        #endregion

        /// <summary>
        /// Index into Grids, set by StartNewChapter. Update, Draw and input all index Grids with
        /// it, so a chapter must be started before they run.
        /// </summary>
        private Int32 CurrentGridIndex = -1;
        /// <summary>
        /// Size of the board area, split into cells by StartNewChapter after subtracting the gaps
        /// between cells.
        /// </summary>
        private Vector2 GameRegionSize = Settings.GamePlayScreen.GameAreaRightBottom - Settings.GamePlayScreen.GameAreaLeftTop;
        private Vector2 CellSpacing = Settings.GamePlayScreen.CellSpacing;
        private Vector2 GameAreaLeftTop = Settings.GamePlayScreen.GameAreaLeftTop;
        private System.Random RandomNumberGenerator = new Random();

        /// <summary>
        /// Static, so shared by every instance. Slots follow the same row * MaxColumn + column
        /// layout as CellInfos and are filled once by the constructor.
        /// </summary>
        private static readonly CmpRenderableAvatar[] AvatarVisuals = new CmpRenderableAvatar[MaxRow * MaxColumn];
        private static readonly CmpEntity[] AvatarEntities = new CmpEntity[MaxRow * MaxColumn];

        #region Misc
        private Vector2 zero = Vector2.Zero;
        private Vector2 MultiplierCellCache;

        private Color flash = new Color(255, 255, 255, 50);
        private Color notint = Color.White;

        private float IndicatorGrowTimer;

        private Color flashColor;
        private int flashtime;

        /// <summary>
        /// Parallel arrays built by CacheValidAvatars: renderer k draws description k.
        /// TempAvatarShuffler holds the sort keys that shuffle both arrays in step.
        /// </summary>
        private AvatarRenderer[] AvatarRendererCache;
        private AvatarDescription[] AvatarDescriptionsCache;
        private Int32[] TempAvatarShuffler;

        /// <summary>
        /// Set by input when a completed pair matches or fails. EvaluateMatch consumes the flags to
        /// mark winners or to close the pair later.
        /// </summary>
        private Boolean SuccessfulMatch;
        private Int32 SuccessfulMatches;
        private Boolean UnsuccessfulMatch;
        /// <summary>
        /// Milliseconds a failed pair has stayed open. Compared with CurtainDuration.
        /// </summary>
        private int hack_curtain_time;

        internal String LevelName = "game.xml";
        private Vector2 ScoreFontDigitSize;

        public Int32 NumConsecutiveMatches;
        /// <summary>
        /// Guesses completed this chapter. A match while it is still 0 earns the flat 500-point
        /// bonus.
        /// </summary>
        private UInt32 NumTriedMatches;

        #region Heartbeat
        /// <summary>
        /// AlertFlash counts toward the 40 ms red/white toggle of the timer colour. AlertTime is
        /// the remaining flash window, and flashing continues while it is not negative.
        /// </summary>
        private Int32 AlertFlash;
        private Int32 AlertTime;
        private Boolean IntroFadeOut;
        /// <summary>
        /// Lightning timing: LightningElapsed counts up to NextLightStrike. Then StrikeCount
        /// flashes play, each with DrawBolt and FlashTimer tracking the current bolt.
        /// </summary>
        private Int32 NextLightStrike;
        private Int32 StrikeCount;
        private Int32 FlashTimer;
        private Boolean DrawBolt;
        private Int32 LightningElapsed;
        /// <summary>
        /// Looping warning clip instance while the heartbeat plays, otherwise null. StartHeartSound
        /// and StopHeartSound use the null check to avoid duplicates.
        /// </summary>
        public SoundEffectInstance HeartBeat;
        #endregion

        #region Background animations vars
        private Rectangle BushLeftPosition;
        private Vector2 BushLeftOrigin;
        private Vector2 BushRightOrigin;
        private float BushRotation;
        private Rectangle BushRightPosition;
        private Vector2 MoonPosition;
        private Rectangle FogPosition;
        private Int32 FogMoveRange;
        private Vector2 GroundFlashPosition;
        private Vector2 ClausPosition;
        private Vector2 GlowPosition;
        #endregion

        internal String ExistingScore;
        internal String PlayerGamerTag;
        internal String ExistingGamerTag;
        #endregion


        /// <summary>
        /// Puts the broken-combo text back to its idle values: not fading, scale 0.5 and full
        /// alpha.
        /// </summary>
        public void ResetFadeCombo()
        {
            FadeOutCombo = false;
            FadeTimeLeft = 0;
            FadeScale = 500 / 1000f;
            FadeAlpha = 255;
        }


        #region Game Status
        GameStatus GameStatus;
        /// <summary>
        /// Hides the score, combo and counters when false.
        /// </summary>
        internal Boolean DrawScore;
        /// <summary>
        /// Alpha applied to curtains and the indicator. It stays 255 during play and drops by 3 per
        /// Update in EndingCurtainFading, so the fade takes 85 updates.
        /// </summary>
        private Byte CurtainFadeAlpha;

        #endregion

        #region Game playing sounds
        /// <summary>
        /// True while the last ambient avatar clip is still within its measured duration.
        /// </summary>
        private Boolean IsStillPlayingVoice()
        {
            return (VoicePlayTimeLeft > 0);
        }
        #endregion

        /// <summary>
        /// Index of the teddy flash overlay, recomputed every Draw from the current teddy frame.
        /// </summary>
        private Int32 CurrentTeddyFlash;

        private Boolean LightningEnabled;

        /// <summary>
        /// Loads the level's game objects and caches the renderable avatar component and entity for
        /// each of the 24 grid slots.
        /// </summary>
        public GamePlayState(Game game)
            : base(game)
        {
            Flash = Renderer.Instance.WhiteImage;

            CurtainAnimationSpeedPerFrame = Settings.GamePlayScreen.CurtainAnimationSpeed / ((int)Curtain.CurtainOpen - (int)Curtain.CurtainClosed);
            TeddyPosition = Settings.GamePlayScreen.TeddyPosition;
            StandPosition = Settings.GamePlayScreen.StandPosition;

            ComponentLib.ComponentSystem.GameObjectManager manager = ComponentLib.ComponentSystem.GameObjectManager.Instance;
            manager.LoadObjectsFromFile(System.IO.Path.Combine(AssetManager.Instance.MapPath, LevelName));

            HashStringRegistry registry = HashStringRegistry.Instance;

            // Get references to all of the avatars.
            for (int i = 0; i < MaxRow; ++i)
            {
                for (int j = 0; j < MaxColumn; ++j)
                {
                    // Objects are looked up by the row and column digits concatenated: row 2,
                    // column 5 is "avatar_25", stored at index 2 * 6 + 5 = 17.
                    int index = i * MaxColumn + j;
                    AvatarVisuals[index] = (CmpRenderableAvatar)manager.QueryInterface(registry.Register("avatar_" + i + j), InterfaceID.Renderable);
                    AvatarEntities[index] = (CmpEntity)AvatarVisuals[index].Entity;
                }
            }
        }

        /// <summary>
        /// Loads every texture, font, song and effect the state uses, builds the four particle
        /// emitters, and sets the fixed background layout. It must run before Initialize, because
        /// StartNewGame clears these emitters and the layout reads sprite sizes.
        /// </summary>
        public void LoadAssets()
        {
            // Set the scene reference in MatchemGame so that the pausing screen can access important game variables.
            ((MatchemGame)game).GameScene = this;

            stageManager = new StageManager(game.Services);

            Font = game.Content.Load<SpriteFont>(@"fonts\MenuItem");
            ScoreFont = game.Content.Load<SpriteFont>(@"fonts\font");

            // Builds the match-key pool once per load. Chapters keep reading it cyclically after
            // that.
            InitRandomNumberPool();

            BGMusic = game.Content.Load<Song>(@"sound\Neo Western");

            for (int i = 0; i < SpriteNames.Length; ++i)
                Sprites[i] = game.Content.Load<Texture2D>(SpriteNames[i]);

            for (int i = 0; i < LightningNames.Length; ++i)
                Lightning[i] = game.Content.Load<Texture2D>(LightningNames[i]);

            for (int i = 0; i < GameFlashNames.Length; i++)
                GameAreaFlash[i] = game.Content.Load<Texture2D>(GameFlashNames[i]);

            for (int i = 0; i < (int)ParticleSprite.Count; ++i)
                ParticleSprites[i] = game.Content.Load<Texture2D>(ParticleSpriteNames[i]);

            // The effect is shared by all four emitters. Each emitter gets the star texture at its
            // own index.
            Effect emitterEffect = game.Content.Load<Effect>("ParticleEffect");

            for (int i = 0; i < (int)ParticleSprite.Count; ++i)
                Particles[i] = new FXEmitter(FXType.Spray, ref emitterEffect, ref ParticleSprites[i]);

            // Width of one rendered digit, used as the fixed advance by every numeric HUD drawing
            // method.
            ScoreFontDigitSize = ScoreFont.MeasureString(Settings.Strings.ONEDIGIT[0]);

            ResetFadeCombo();
            GroundFlashPosition.X = 0.0f;
            GroundFlashPosition.Y = 400.0f;

            // The bushes sit just past the bottom screen corners. Their origins are at their
            // bottom-left and bottom-right corners, so the sway rotation in DrawBackground pivots
            // around those corners.
            BushLeftPosition.X = -20;
            BushLeftPosition.Y = (Int32)Global.ScreenDimension.Y + 20;
            BushLeftPosition.Height = Sprites[(Int32)Sprite.BushLeft].Height;
            BushLeftPosition.Width = Sprites[(Int32)Sprite.BushLeft].Width;
            BushLeftOrigin.Y = Sprites[(Int32)Sprite.BushLeft].Height;

            BushRightPosition.X = (Int32)Global.ScreenDimension.X + 10;
            BushRightPosition.Y = (Int32)Global.ScreenDimension.Y + 10;
            BushRightPosition.Height = Sprites[(Int32)Sprite.BushRight].Height;
            BushRightPosition.Width = Sprites[(Int32)Sprite.BushRight].Width;
            BushRightOrigin.X = Sprites[(Int32)Sprite.BushRight].Width;
            BushRightOrigin.Y = Sprites[(Int32)Sprite.BushRight].Height;

            MoonPosition.X = 806.0f;
            MoonPosition.Y = 0.0f;

            GlowPosition.X = 806.0f;
            GlowPosition.Y = 0.0f;

            ClausPosition.X = 850.0f;
            ClausPosition.Y = 65.0f;

            // How far the fog can slide. Draw moves its left edge between 0 and -FogMoveRange, so
            // the wider fog layer always spans the screen width.
            FogMoveRange = Sprites[(int)Sprite.Fog].Width - (int)Global.ScreenDimension.X;

            FogPosition.Width = Sprites[(int)Sprite.Fog].Width;

            // The intro banner starts fading in from alpha 50. Draw changes alpha in steps of 5,
            // so it reaches 255 and 0 exactly.
            IntroColor.A = 50;

            for (int i = 0; i < CloudNames.Length; i++)
                CloudSprites[i].Sprite = game.Content.Load<Texture2D>(CloudNames[i]);
        }

        /// <summary>
        /// Gives each of the eight clouds a random texture, direction, speed of 0.01 or 0.02 px per
        /// ms, and 70 to 99 percent scale. Clouds are spread 110 px apart horizontally at heights
        /// that are multiples of 15 up to 135. Flipped clouds move left and are drawn mirrored.
        /// </summary>
        private void RandomizeClouds()
        {
            for (int i = 0; i < MaxClouds; i++)
            {
                Clouds[i].Sprite = CloudSprites[RandomNumberGenerator.Next(CloudNames.Length)].Sprite;
                Clouds[i].bFlipped = (RandomNumberGenerator.Next(2) == 0);
                Clouds[i].Speed = RandomNumberGenerator.Next(1, 3) * .01f;

                if (Clouds[i].bFlipped)
                    Clouds[i].Speed *= -1;

                float zoomMod = RandomNumberGenerator.Next(70, 100) / 100.0f;

                Clouds[i].Position.X = 110 * i;
                Clouds[i].Position.Y = 15 * RandomNumberGenerator.Next(10);
                Clouds[i].DestRect.Width = (int)(Clouds[i].Sprite.Width * zoomMod);
                Clouds[i].DestRect.Height = (int)(Clouds[i].Sprite.Height * zoomMod);
            }

        }

        /// <summary>
        /// Fills the pool with 256 distinct values from 1 to 1000. When a value repeats an earlier
        /// entry, i is stepped back so that slot is drawn again, which guarantees different pairs
        /// get different match keys.
        /// </summary>
        private void InitRandomNumberPool()
        {
            RandomNumberPool = new Int32[MaxRandomNumbers];

            for (Int32 i = 0; i < MaxRandomNumbers; ++i)
            {
                Int32 Number = RandomNumberGenerator.Next() % 1000 + 1;
                Boolean alreadyExisted = false;

                // Check if this number already exist. If it exist, then reject it.
                for (Int32 Index = 0; Index < i; ++Index)
                {
                    if (RandomNumberPool[Index] == Number)
                    {
                        alreadyExisted = true;

                        // Repeat this step again for this index
                        --i;
                        break;
                    }
                }

                if (!alreadyExisted)
                    RandomNumberPool[i] = Number;
            }
        }

        /// <summary>
        /// Thin wrappers that draw a Sprites entry, or with DrawThemeSprite a stage-theme sprite
        /// such as a curtain frame, into the transparent draw group on a given layer.
        /// </summary>
        private void DrawSprite(Sprite sprite, ref Rectangle drawRegion, ref Color tint, Node2D.Layer layer)
        {
            Renderer.Instance.DrawSprite(layer, ref drawRegion, Sprites[(int)sprite], ref tint, DrawGroup.Transparent);
        }

        private void DrawSprite(Sprite sprite, ref Vector2 position, ref Color tint, Node2D.Layer layer)
        {
            Renderer.Instance.DrawSprite(layer, ref position, Sprites[(int)sprite], ref tint, DrawGroup.Transparent);
        }

        private void DrawThemeSprite(ThemeSprite sprite, ref Rectangle drawRegion, ref Color tint, Node2D.Layer layer)
        {
            Renderer.Instance.DrawSprite(layer, ref drawRegion, StageData.Sprites[(Int32)sprite], ref tint, DrawGroup.Transparent);
        }

        private void DrawText(String text, SpriteFont font, ref Vector2 position, ref Color tint, Node2D.Layer layer)
        {
            Renderer.Instance.DrawText(layer, ref position, font, ref tint, text);
        }

        public override Boolean ShouldDrawPrevious { get { return false; } }
        public override Boolean ShouldUpdatePrevious { get { return false; } }

        /// <summary>
        /// Per-frame logic. It does nothing while the system guide is open or the window is
        /// inactive, and it jumps to the in-game menu if any active player's pad is disconnected.
        /// Otherwise it handles input, steps animations and counters, then runs UpdateGameStatus
        /// and acts on the resulting status in the same call.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            MatchemGame GameState = (MatchemGame)game;

            // Option volumes are stored as 0 to 100 and converted to the 0-to-1 range used when
            // playing sounds.
            Single VoiceVolumeFraction = ((MatchemGame)game).optionsManager.Options.VoiceVolume / 100f;
            Single soundVolume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100f;

            if (!Guide.IsVisible && game.IsActive)
            {
                ControllerManager mgr = ControllerManager.Instance;

                for (int i = 0; i < mgr.ActivePlayerIndices.Count; ++i)
                {
                    PlayerIndex player = mgr.ActivePlayerIndices[i];

                    if (!mgr.mLastGamePadState[(Int32)player].IsConnected)
                    {
                        // Change to pause screen if hardware is disconnected.
                        gameStateManager.ChangeState(((MatchemGame)game).StateInGameMenu, false);
                        return;
                    }
                }

                // Input runs before the animation steps, so a cell opened this frame starts its
                // curtain on this same update.
                ProcessInput(gameTime.ElapsedGameTime);

                camera.Update(gameTime);

                GameObjectManager manager = GameObjectManager.Instance;

                //Update All Entities and IUpdatable Components
                manager.BroadcastMessage(MessageType.Update, gameTime);

                // Animate the all the cells
                for (Int32 index_row = 0; index_row < Grids[CurrentGridIndex].Y; ++index_row)
                {
                    // Curtain frames are ordered from Curtain.CurtainClosed to
                    // Curtain.CurtainOpen, so ++ opens one frame and -- closes one. Each step
                    // waits CurtainAnimationSpeedPerFrame ms.
                    for (Int32 index_column = 0; index_column < Grids[CurrentGridIndex].X; ++index_column)
                    {
                        Int32 index_cell = (index_row * MaxColumn) + index_column;

                        // At game end, every curtain in the grid closes, including matched ones.
                        // UpdateGameStatus waits until all of them are closed.
                        if (GameStatus == GameStatus.EndingCurtainClosing)
                        {
                            // Close all the curtains

                            // Skip closed curtain
                            if (CellInfos[index_cell].CurrentCurtainAnim == Curtain.CurtainClosed)
                            {
                                continue;
                            }

                            // Calculate new timing
                            CellInfos[index_cell].MilliToNextAnimFrame -= gameTime.ElapsedGameTime.Milliseconds;

                            // Advance an animation frame
                            if (CellInfos[index_cell].MilliToNextAnimFrame <= 0)
                            {
                                // The timer is reset rather than carried over, so a long frame
                                // advances at most one curtain frame.
                                CellInfos[index_cell].MilliToNextAnimFrame = CurtainAnimationSpeedPerFrame;

                                CellInfos[index_cell].CurrentCurtainAnim--;
                            }
                        }
                        else if (GameStatus <= GameStatus.EndingDelay)
                        {
                            // During play and the ending delay, open or matched cells open their
                            // curtains and closed cells close them. That is how a failed pair
                            // visibly shuts once EvaluateMatch marks it Deselected.
                            CellState State = CellInfos[index_cell].State;

                            if (State == CellState.Selected ||
                                State == CellState.Winner)
                            {
                                // Skip open curtain
                                if (CellInfos[index_cell].CurrentCurtainAnim == Curtain.CurtainOpen)
                                {
                                    continue;
                                }

                                // Calculate new timing
                                CellInfos[index_cell].MilliToNextAnimFrame -= gameTime.ElapsedGameTime.Milliseconds;

                                // Advance an animation frame
                                if (CellInfos[index_cell].MilliToNextAnimFrame <= 0)
                                {
                                    CellInfos[index_cell].MilliToNextAnimFrame = CurtainAnimationSpeedPerFrame;

                                    CellInfos[index_cell].CurrentCurtainAnim++;
                                }
                            }
                            else if (State == CellState.Deselected)
                            {
                                // Skip closed curtain
                                if (CellInfos[index_cell].CurrentCurtainAnim == Curtain.CurtainClosed)
                                {
                                    continue;
                                }

                                // Calculate new timing
                                CellInfos[index_cell].MilliToNextAnimFrame -= gameTime.ElapsedGameTime.Milliseconds;

                                // Advance an animation frame
                                if (CellInfos[index_cell].MilliToNextAnimFrame <= 0)
                                {
                                    CellInfos[index_cell].MilliToNextAnimFrame = CurtainAnimationSpeedPerFrame;

                                    CellInfos[index_cell].CurrentCurtainAnim--;
                                }
                            }
                        }
                    }
                }

                // Teddy plays TeddyPull0 then TeddyPull1, each for its configured time, and then
                // returns to idle. Selecting a cell starts it at TeddyPull0.
                if (CurrentTeddySprite != Sprite.TeddyIdle)
                {
                    MilliToNextTeddyFrame -= gameTime.ElapsedGameTime.Milliseconds;

                    if (MilliToNextTeddyFrame <= 0)
                    {
                        if (CurrentTeddySprite == Sprite.TeddyPull0)
                        {
                            CurrentTeddySprite = Sprite.TeddyPull1;
                            MilliToNextTeddyFrame = Settings.GamePlayScreen.TeddyAnimationSpeed[1];
                        }
                        else if (CurrentTeddySprite == Sprite.TeddyPull1)
                        {
                            CurrentTeddySprite = Sprite.TeddyIdle;
                            MilliToNextTeddyFrame = 0;
                        }
                    }
                }

                // Slides or pulses the cursor indicator.
                UpdateSpriteIndicator(gameTime.ElapsedGameTime);

                if (GameStatus == GameStatus.InProgress)
                {
                    AvatarVoiceDelayUntilNext -= gameTime.ElapsedGameTime.Milliseconds;
                    VoicePlayTimeLeft -= gameTime.ElapsedGameTime.Milliseconds;

                    // Ambient avatar chatter plays only during play and only once its clips are
                    // loaded. A clip is chosen uniformly from AvatarAmbientFirst to
                    // AvatarAmbientLast inclusive, hence the +1.
                    if (AvatarVoiceDelayUntilNext <= 0 && GameState.GetLoadingState() >= ContentLoadingState.AmbientVoiceLoaded)
                    {
                        Int32 Amount = (Int32)SoundManager.AvatarAmbientLast - (Int32)SoundManager.AvatarAmbientFirst;
                        FXClip snd = (FXClip)((int)SoundManager.AvatarAmbientFirst + RandomNumberGenerator.Next(Amount + 1));
                        VoicePlayTimeLeft = ((MatchemGame)game).SoundManager.GetDuration(snd);
                        // The next chatter waits for this clip to finish plus a random 8 to 12 s.
                        AvatarVoiceDelayUntilNext = VoicePlayTimeLeft + AvatarVoiceMinimumDelay + RandomNumberGenerator.Next(AvatarVoiceMaximumDelay - AvatarVoiceMinimumDelay);
                        ((MatchemGame)game).SoundManager.Play(snd, false, VoiceVolumeFraction);
                    }
                }

                if (GameStatus == GameStatus.InProgress)
                {
                    // The clock runs only in InProgress, so it is frozen while a finished chapter
                    // waits to advance. It is clamped at 0 for the loss check and the display.
                    TimeLeft -= gameTime.ElapsedGameTime.Milliseconds;
                    TimeLeft = Math.Max(TimeLeft, 0);
                }

                // Refreshes LastMin and LastSec for the timer display.
                CalculateTimeStrings(TimeLeft);

                for (int i = 0; i < (Int32)ParticleSprite.Count; i++)
                    Particles[i].Update(gameTime);

                // Goes from 1 to 0 as a broken combo fades. At 1 the text is at normal size and
                // fully opaque, at 0 it is fully enlarged and transparent.
                float TimeRatio = (FadeTimeLeft * 1.0f / MultiplierTime);


                if (FadeOutCombo)
                {

                    // The fading combo text switches between white and red every 40 ms.
                    this.flashtime += gameTime.ElapsedGameTime.Milliseconds;
                    if (flashtime >= 40)
                    {
                        flashColor.A = 255;
                        if (flashColor == Color.White) flashColor = Color.Red; else flashColor = Color.White;
                        flashtime = 0;
                    }

                    // When the fade finishes, every in-flight combo popup is cancelled and its
                    // phase timers are reset for reuse.
                    if (FadeTimeLeft <= 0)
                    {
                        FadeOutCombo = false;
                        flashColor = Color.White;
                        for (int i = 0; i < bonusInfo.Length; i++)
                        {
                            if (bonusInfo[i].inUse)
                            {
                                bonusInfo[i].inUse = false;
                                bonusInfo[i].mLerpTime = GamePlayState.MultiplierTime;
                                bonusInfo[i].mPauseTime = GamePlayState.MultiplierTime;
                            }
                        }

                    }
                    else
                    {
                        // FadePos becomes half the extra size that the enlarged text gains over
                        // normal size. Draw subtracts it to keep the growing text centred.
                        // Example: a 40 px wide string at a scale 0.5 above standard gives a 10 px
                        // shift left.
                        FadePos = ScoreFont.MeasureString(FadingStr);
                        FadeScale = MathHelper.Lerp(GamePlayScreen.ScaleLargeSize,
                                                          GamePlayScreen.StandardSize,
                                                          TimeRatio);

                        FadeAlpha = (byte)MathHelper.Min(255, MathHelper.Lerp(0.0f, 255.0f, TimeRatio));
                        FadeTimeLeft -= gameTime.ElapsedGameTime.Milliseconds;

                        FadePos.X *= FadeScale - GamePlayScreen.StandardSize;
                        FadePos.Y *= FadeScale - GamePlayScreen.StandardSize;

                        FadePos.X /= 2;
                        FadePos.Y /= 2;
                    }
                }



                // Advances each active combo popup: a shrink-and-fade while a broken combo fades,
                // otherwise pop-in at the cell and then a flight to the HUD.
                for (Int32 index = 0; index < bonusInfo.Length; index++)
                {
                    if (bonusInfo[index].inUse)
                    {
                        if (FadeOutCombo)
                        {

                            // While the combo is breaking, the popup is rescaled toward the large
                            // size and faded. Its position moves by half the size change so it
                            // stays centred.
                            Vector2 Leftover = ScoreFont.MeasureString(bonusInfo[index].MultText);
                            Single BonusScale = bonusInfo[index].Scale;

                            bonusInfo[index].Scale = (MathHelper.Lerp(GamePlayScreen.ScaleLargeSize,
                                                                     bonusInfo[index].Scale,
                                                                     TimeRatio));


                            bonusInfo[index].alpha = (byte)MathHelper.Min(255, MathHelper.Lerp(0.0f,
                                                                                               bonusInfo[index].alpha,
                                                                                               TimeRatio));

                            Leftover.X *= bonusInfo[index].Scale - BonusScale;
                            Leftover.Y *= bonusInfo[index].Scale - BonusScale;
                            Leftover.X /= 2;
                            Leftover.Y /= 2;
                            bonusInfo[index].multiplier_position.X -= Leftover.X;
                            bonusInfo[index].multiplier_position.Y -= Leftover.Y;
                        }
                        else
                        {
                            // Pop-in phase: over 600 ms the fraction goes from 0 to 1, scaling the
                            // popup from tiny to large and its alpha from 0 to 255, pinned at its
                            // cell.
                            if (bonusInfo[index].mPauseTime > 0.0f)
                            {
                                bonusInfo[index].mPauseTime -= gameTime.ElapsedGameTime.Milliseconds;

                                float fraction = 1.0f - bonusInfo[index].mPauseTime / GamePlayState.MultiplierTime;

                                bonusInfo[index].Scale = Settings.GamePlayScreen.ScaleTinySize + (Settings.GamePlayScreen.ScaleLargeSize - Settings.GamePlayScreen.ScaleTinySize) * fraction;
                                bonusInfo[index].alpha = (byte)System.Math.Min(255.0f, 255.0f * fraction);

                                bonusInfo[index].multiplier_position.X = bonusInfo[index].Cell.X;
                                bonusInfo[index].multiplier_position.Y = bonusInfo[index].Cell.Y;
                            }
                            else
                            {
                                // Flight phase: over another 600 ms the popup moves from its cell
                                // to the HUD multiplier position and shrinks from large to
                                // standard size.
                                bonusInfo[index].mLerpTime -= gameTime.ElapsedGameTime.Milliseconds;

                                float fraction = 1.0f - bonusInfo[index].mLerpTime / GamePlayState.MultiplierTime;

                                bonusInfo[index].multiplier_position.X = MathHelper.Lerp(bonusInfo[index].Cell.X,
                                                                                        Settings.GamePlayScreen.MultiplierTextPosition.X,
                                                                                        fraction);
                                bonusInfo[index].multiplier_position.Y = MathHelper.Lerp(bonusInfo[index].Cell.Y,
                                                                                        Settings.GamePlayScreen.MultiplierTextPosition.Y,
                                                                                        fraction);
                                bonusInfo[index].Scale = MathHelper.Lerp(Settings.GamePlayScreen.ScaleLargeSize,
                                                                        Settings.GamePlayScreen.StandardSize,
                                                                        fraction);

                                // On arrival the slot is freed and the HUD combo text becomes the
                                // popup's text, so the displayed multiplier changes only when the
                                // popup lands.
                                if (bonusInfo[index].mLerpTime <= 0.0f)
                                {
                                    bonusInfo[index].mLerpTime = GamePlayState.MultiplierTime;
                                    bonusInfo[index].mPauseTime = GamePlayState.MultiplierTime;
                                    bonusInfo[index].inUse = false;
                                    drawComboStr = bonusInfo[index].MultText;
                                }
                            }
                        }

                    }
                }



                // The "+bonus" counter stays for 1000 ms while its alpha falls from 255 to 0.
                // After that, the accumulated amount is cleared.
                if (BonusAdd)
                {
                    BonusAddTime -= gameTime.ElapsedGameTime.Milliseconds;

                    if (BonusAddTime <= 0)
                    {
                        BonusAddTime = 0;
                        BonusAdd = false;
                        BonusAmount = 0;
                        BonusAddAlpha = 255;
                    }
                    else
                    {
                        BonusAddAlpha = (byte)MathHelper.Min(255, MathHelper.Lerp(0.0f, 255.0f, (BonusAddTime * 1.0f) / 1000));
                    }

                }

                // Alerts use the clock in Time Attack and tries left otherwise. Each alert fires
                // once when its threshold is crossed and re-arms if a bonus lifts the value back
                // above it.
                if (GameType == GameMode.TimeAttack)
                {
                    // The first warning plays the warning clip once and flashes the counter for 2
                    // s.
                    if (TimeLeft <= FirstAlertTime && FirstAlert)
                    {
                        ((MatchemGame)game).SoundManager.Play(FXClip.Warning, false, soundVolume);
                        FirstAlert = false;
                        AlertTime = 2000;
                        AlertFlash = 0;
                        AlertColor = Color.Red;
                    }
                    else if (FirstAlert == false && TimeLeft > FirstAlertTime)
                    {
                        FirstAlert = true;
                        AlertTime = 0;
                    }
                    // Below 10 s the heartbeat loop starts, and the flash window is set to 10 s so
                    // the timer flashes until time runs out.
                    if (TimeLeft <= LastAlertTime && LastAlert)
                    {
                        StartHeartSound();
                        LastAlert = false;
                        AlertTime = LastAlertTime;
                        AlertFlash = 0;
                        AlertColor = Color.Red;
                    }
                    else if (TimeLeft > LastAlertTime && LastAlert == false)
                    {
                        StopHeartSound();
                        LastAlert = true;
                        AlertTime = 0;
                    }
                }
                else
                {
                    // Tries mode uses 10 tries left for the warning and 5 for the heartbeat.
                    if (NumMissesLeft <= FirstAlertTries && FirstAlert)
                    {
                        ((MatchemGame)game).SoundManager.Play(FXClip.Warning, false, soundVolume);
                        FirstAlert = false;
                        AlertTime = 2000;
                        AlertFlash = 0;
                        AlertColor = Color.Red;
                    }
                    else if (NumMissesLeft > FirstAlertTries && FirstAlert == false)
                    {
                        FirstAlert = true;
                        AlertTime = 0;
                    }
                    // At 5 or fewer tries, the flash window is refreshed to 200 ms on every
                    // update, so the counter keeps flashing until a bonus lifts it above 5.
                    if (NumMissesLeft <= LastAlertTries)
                    {
                        AlertTime = 200;
                        if (LastAlert)
                        {
                            LastAlert = false;
                            StartHeartSound();
                        }
                    }
                    if (NumMissesLeft > LastAlertTries && LastAlert == false)
                    {
                        LastAlert = true;
                        StopHeartSound();
                    }
                }
                // While the window lasts, the counter colour toggles every 40 ms of accumulated
                // time. After it ends, the colour returns to white.
                if (AlertTime >= 0)
                {
                    AlertTime -= gameTime.ElapsedGameTime.Milliseconds;
                    AlertFlash += gameTime.ElapsedGameTime.Milliseconds;
                    if (AlertFlash >= 40)
                    {
                        AlertFlash = 0;
                        if (AlertColor == Color.White) AlertColor = Color.Red; else AlertColor = Color.White;
                    }
                }
                else AlertColor = Color.White;

                // For 500 ms after a match, the reserve counter pulses: Color rises by 25 per
                // update for 250 ms, then falls. The reserve is not drained during this pulse.
                if (ScoreCalc.Restart)
                {
                    ScoreCalc.ElapsedTime += gameTime.ElapsedGameTime.Milliseconds;

                    if (ScoreCalc.ElapsedTime > 250)
                        ScoreCalc.Color = (Byte)Math.Max(ScoreCalc.Color - 25, 0);
                    else
                        ScoreCalc.Color = (Byte)Math.Min(ScoreCalc.Color + 25, 255);

                    if (ScoreCalc.ElapsedTime > 500)
                    {
                        ScoreCalc.Restart = false;
                        ScoreCalc.ElapsedTime = 0;
                    }
                }
                else if (ScoreCalc.PointReserve > 0)
                {
                    ScoreCalc.ElapsedTime += gameTime.ElapsedGameTime.Milliseconds;

                    // Below 100 remaining points, the reserve text fades faster on longer combos:
                    // 3 alpha per update, plus one more for each consecutive match above 1.
                    if (ScoreCalc.PointReserve < 100)
                        ScoreCalc.Fade = (Byte)Math.Max(ScoreCalc.Fade - (3 + Math.Max(NumConsecutiveMatches - 1, 0)), 0);

                    // Every update more than 15 ms after the last step, CountAmount points move
                    // from the reserve into TotalScore.
                    if (ScoreCalc.ElapsedTime > ScoreCalculator.UpdateTrigger)
                    {
                        ScoreCalc.PointReserve -= ScoreCalc.CountAmount;
                        // On overshoot, adding the negative reserve cast to UInt32 wraps around
                        // under default unchecked arithmetic, which subtracts the overshoot.
                        // Example: reserve 5, step 7 gives -2, then TotalScore gets -2 and +7, so
                        // exactly 5 is added.
                        if (ScoreCalc.PointReserve < 0)
                        {
                            TotalScore += (UInt32)ScoreCalc.PointReserve;
                            ScoreCalc.PointReserve = 0;
                        }

                        TotalScore += (UInt32)ScoreCalc.CountAmount;

                        ScoreCalc.ElapsedTime = 0;

                    }
                }
                // FinishedCalc stays false while points remain and is one of the conditions for
                // leaving WaitingForAdvance.
                if (ScoreCalc.PointReserve == 0)
                    ScoreCalc.FinishedCalc = true;

                // Update game status
                UpdateGameStatus(gameTime.ElapsedGameTime);

                // Acts on the status UpdateGameStatus just set. Advance therefore triggers the
                // chapter transition in the same update it is reached, and the next
                // UpdateGameStatus call sets InProgress again.
                switch (GameStatus)
                {
                    case GameStatus.EndingDelay:
                        break;
                    case GameStatus.EndingCurtainClosing:
                        break;
                    case GameStatus.Advance:
                        {
                            ((MatchemGame)game).StateChapterTransition.AdvanceChapter = true;

                            ((MatchemGame)game).SoundManager.Play(FXClip.ChapterCleared, false, soundVolume);

                            gameStateManager.ChangeStateImmediate(((MatchemGame)game).StateChapterTransition);
                            break;
                        }
                    // Curtains and the indicator fade out by 3 alpha per update. UpdateGameStatus
                    // moves to Ended when the alpha reaches 0.
                    case GameStatus.EndingCurtainFading:
                        CurtainFadeAlpha = (Byte)Math.Max(0, CurtainFadeAlpha - 3);
                        break;
                    // Clears all leftover effects, records the score through AssignHighScore, then
                    // switches to the lost-game state, which reads NewRecord and the score
                    // strings.
                    case GameStatus.Ended:
                        {
                            StopHeartSound();
                            for (Int32 index = 0; index < bonusInfo.Length; index++)
                                bonusInfo[index].inUse = false;

                            for (Int32 i = 0; i < Particles.Length; ++i)
                                Particles[i].RemoveAllParticles();

                            FadeOutCombo = false;

                            AssignHighScore();

                            gameStateManager.ChangeState(((MatchemGame)game).StateLost, false);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Stops and drops the looping heartbeat. Calling it when nothing plays does nothing.
        /// </summary>
        public void StopHeartSound()
        {
            if (HeartBeat != null)
            {
                HeartBeat.Stop();
                HeartBeat = null;
            }
        }
        /// <summary>
        /// Starts the warning clip looping at the current sound volume and keeps the instance so it
        /// can be stopped. Repeated calls while it plays start nothing new.
        /// </summary>
        public void StartHeartSound()
        {
            if (HeartBeat == null)
            {
                Single soundVolume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100f;
                HeartBeat = ((MatchemGame)game).SoundManager.Play(FXClip.Warning, true, soundVolume);
            }
        }
        /// <summary>
        /// Moves clouds by speed times elapsed ms. Right-moving clouds wrap from beyond x = 1280
        /// back to -170, and left-moving ones wrap from fully off the left edge to 1290, each
        /// getting a fresh random speed on wrap.
        /// </summary>
        private void UpdateClouds(GameTime gameTime)
        {
            for (int i = 0; i < MaxClouds; i++)
            {
                Clouds[i].Position.X += (Clouds[i].Speed * gameTime.ElapsedGameTime.Milliseconds);

                if (Clouds[i].Position.X > 1280 && !Clouds[i].bFlipped)
                {
                    Clouds[i].Position.X = -170;
                    Clouds[i].Speed = Clouds[i].Speed = (RandomNumberGenerator.Next(1, 3) * .01f);
                }
                else if (Clouds[i].Position.X < -Clouds[i].Sprite.Width && Clouds[i].bFlipped)
                {
                    Clouds[i].Position.X = 1290;
                    Clouds[i].Speed = Clouds[i].Speed = -(RandomNumberGenerator.Next(1, 4) * .01f);
                }
            }
        }

        /// <summary>
        /// Splits milliseconds into minutes and seconds for the HUD, recomputing only when the
        /// second changes. Example: 75,500 ms gives 75 s, so LastSec 15 and LastMin 1. Negative
        /// input is treated as its absolute value.
        /// </summary>
        public void CalculateTimeStrings(Int32 timeRemain)
        {
            timeRemain = Math.Abs(timeRemain);

            Int32 TimeSec = timeRemain / 1000;
            Int32 curr_sec = TimeSec % 60;

            if (LastSec != curr_sec)
            {
                LastSec = curr_sec;
                TimeSec /= 60;
                Int32 curr_min = TimeSec % 60;

                if (curr_min != LastMin)
                {
                    LastMin = curr_min;

                    // Hours are derived from the remaining quotient but are not drawn by
                    // DrawTimeLeft.
                    TimeSec /= 60;
                    Int32 curr_hour = TimeSec % 60;
                    if (curr_hour != LastHour)
                        LastHour = curr_hour;
                }
            }
        }

        /// <summary>
        /// Advances the status machine. InProgress goes to EndingDelay when time or tries run out,
        /// or to WaitingForAdvance when every cell is open. WaitingForAdvance goes to Advance once
        /// all effects settle. EndingDelay leads to EndingCurtainClosing, then EndingCurtainFading,
        /// then Ended.
        /// </summary>
        private void UpdateGameStatus(TimeSpan elapsed)
        {
            Single soundVolume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100f;
            switch (GameStatus)
            {
                case GameStatus.InProgress:
                    {
                        // Running out moves to the ending delay, stops the heartbeat, sets the
                        // game-over presence and plays the game-over sound.
                        if (GameType == GameMode.TimeAttack)
                        {
                            if (TimeLeft <= 0)
                            {
                                GameStatus = GameStatus.EndingDelay;
                                StopHeartSound();
                                GameplayLib.GamerPresenceHelper.ChangePresenceMode(Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.GameOver);
                                ((MatchemGame)game).SoundManager.Play(FXClip.GameOver, false, soundVolume);
                            }
                        }
                        else
                        {
                            if (NumMissesLeft <= 0)
                            {
                                GameStatus = GameStatus.EndingDelay;
                                StopHeartSound();
                                GameplayLib.GamerPresenceHelper.ChangePresenceMode(Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.GameOver);
                                ((MatchemGame)game).SoundManager.Play(FXClip.GameOver, false, soundVolume);
                            }
                        }

                        // Check to see if all cells have won.
                        Boolean Finished = true;

                        // A board counts as finished when every cell in the grid is Selected or
                        // Winner. This check runs after the loss check, so a board finished on the
                        // same update decides the status.
                        for (Int32 index_row = 0; index_row < Grids[CurrentGridIndex].Y; ++index_row)
                        {
                            for (Int32 index_column = 0; index_column < Grids[CurrentGridIndex].X; ++index_column)
                            {
                                // Shorthand reference
                                CellState State;

                                Int32 index_cell = (index_row * MaxColumn) + index_column;
                                State = CellInfos[index_cell].State;

                                if (State != CellState.Selected && State != CellState.Winner)
                                {
                                    Finished = false;
                                    break;
                                }
                            }
                        }

                        if (Finished)
                        {
                            GameStatus = GameStatus.WaitingForAdvance;

                            // After the sixth chapter (index 5, the last entry in Grids), a full
                            // board ends the game as won instead of waiting for the next chapter.
                            if (ChapterCount + 1 >= Grids.Length)
                            {
                                GameplayLib.GamerPresenceHelper.ChangePresenceMode(Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.WonTheGame);
                                GameStatus = GameStatus.EndingDelay;
                            }
                        }

                        break;
                    }
                case GameStatus.WaitingForAdvance:
                    {
                        // The chapter advances only after the first emitter's particles have died,
                        // every curtain is fully open, no combo popup is flying and the score
                        // count-up has finished.
                        if (!Particles[0].AreParticlesActive() &&
                            IsAllCurtainAnim(Curtain.CurtainOpen) &&
                            !IsPlayingMultiplierAnim() && ScoreCalc.FinishedCalc == true)
                            GameStatus = GameStatus.Advance;
                        break;
                    }
                case GameStatus.Advance:
                    {
                        GameStatus = GameStatus.InProgress;
                        break;
                    }
                // Waits gameEndingDelayLeft ms, 300 after a new game, before closing curtains.
                case GameStatus.EndingDelay:
                    {
                        gameEndingDelayLeft -= elapsed.Milliseconds;
                        if (gameEndingDelayLeft <= 0)
                            GameStatus = GameStatus.EndingCurtainClosing;
                        break;
                    }
                case GameStatus.EndingCurtainClosing:
                    {
                        if (IsAllCurtainAnim(Curtain.CurtainClosed))
                            GameStatus = GameStatus.EndingCurtainFading;
                        break;
                    }
                case GameStatus.EndingCurtainFading:
                    {
                        if (CurtainFadeAlpha == 0)
                        {
                            GameStatus = GameStatus.Ended;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// True only if every cell of the current grid shows the given curtain frame. The inner
        /// break only ends its row, but any mismatch makes the result false.
        /// </summary>
        private Boolean IsAllCurtainAnim(ThemeSprite checkCondition)
        {
            Boolean AllCheck = true;
            for (Int32 index_row = 0; index_row < Grids[CurrentGridIndex].Y; ++index_row)
            {
                for (Int32 index_column = 0; index_column < Grids[CurrentGridIndex].X; ++index_column)
                {
                    // Shorthand reference
                    Int32 index_cell = (index_row * MaxColumn) + index_column;

                    if (CellInfos[index_cell].CurrentCurtainAnim != checkCondition)
                    {
                        AllCheck = false;
                        break;
                    }
                }
            }

            return AllCheck;
        }

        /// <summary>
        /// True if any combo popup slot is active.
        /// </summary>
        private Boolean IsPlayingMultiplierAnim()
        {
            Boolean isPlaying = false;

            for (Int32 index = 0; index < bonusInfo.Length; index++)
            {
                if (bonusInfo[index].inUse)
                {
                    isPlaying = true;
                    break;
                }
            }

            return isPlaying;
        }

        /// <summary>
        /// Renders a frame in layer order: background, stand and teddy with lightning overlays,
        /// avatar lighting, board slots and curtains, indicator, HUD, particles, combo popups and
        /// the chapter intro. Clouds, fog, bush sway, lightning and intro timing are advanced here
        /// too, so they run once per drawn frame.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            LightningEnabled = ((MatchemGame)game).optionsManager.Options.LightningEffect;

            UpdateClouds(gameTime);

            // The fog slides with a cosine of total game time mapped to 0 to 1, so it drifts
            // smoothly back and forth.
            float FogMoveRatio = (float)Math.Cos(gameTime.TotalGameTime.TotalSeconds * FogMovementSpeed) * 0.5f + 0.5f;
            FogPosition.X = (int)(-FogMoveRatio * FogMoveRange);

            // A second, phase-shifted cosine shrinks the fog by up to 5 percent of its height.
            // Moving Y down by the same amount keeps its bottom edge in place.
            float FogScaleRatio = (float)Math.Cos(gameTime.TotalGameTime.TotalSeconds * FogGrowSpeed + 0.4f) * 0.5f + 0.5f;
            FogPosition.Height = (int)((1- (.050f *FogScaleRatio)) * Sprites[(int)Sprite.Fog].Height);
            FogPosition.Y = Sprites[(int)Sprite.Fog].Height - FogPosition.Height;
            // Bush sway angle in degrees, between -4 and +4. DrawBackground converts it to radians
            // and mirrors it for the right bush.
            BushRotation = (float)(Math.Sin(gameTime.TotalGameTime.TotalSeconds * BushRotationSpeed) * BushRotationMax);

            Renderer.Instance.ViewMatrix = camera.ViewMatrix;
            Renderer.Instance.ProjectionMatrix = camera.ProjectionMatrix;
            Renderer.Instance.CameraPosition = camera.Position;

            // Broadcast IRenderable components
            if (GameStatus < GameStatus.EndingCurtainClosing)
            {
                // Avatar components are asked to draw only until the curtains start closing at
                // game end.
                GameObjectManager.Instance.BroadcastMessage(MessageType.Draw, null);
            }

            game.GraphicsDevice.BlendState = BlendState.Opaque;
            game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            Renderer r = Renderer.Instance;

            Color white = Color.White;
            Color tintedWhite = white;
            // Curtains use the curtain fade alpha so they vanish during the final fade.
            tintedWhite.A = CurtainFadeAlpha;

            Color YellowColour = Color.Yellow;

            DrawBackground(255, Node2D.Layer.Background);

            r.DrawSprite(Node2D.Layer.Background, ref StandPosition, Sprites[(int)Sprite.Stand], ref white, DrawGroup.Transparent);

            if (ScreenFading.A > 0)
            {
                r.DrawSprite(Node2D.Layer.Background, ref StandPosition, Sprites[(int)Sprite.StandFlash], ref ScreenFading, DrawGroup.Transparent);
            }
            DrawSprite(CurrentTeddySprite, ref TeddyPosition, ref white, Node2D.Layer.Background);

            // Maps TeddyIdle, TeddyPull0 and TeddyPull1 (0, 1, 2) to the flash frames at 13, 14
            // and 15.
            CurrentTeddyFlash = (int)CurrentTeddySprite + 13;
            if (ScreenFading.A > 0)
            {
                r.DrawSprite(Node2D.Layer.Background, ref TeddyPosition, Sprites[CurrentTeddyFlash], ref ScreenFading, DrawGroup.Transparent);
            }

            // Lightning brightens the avatars: ambient light rises from 0.45 by up to 0.3 in
            // proportion to the flash alpha, reaching 0.75 at full flash.
            Vector3 ambientColor = DefaultAvatarAmbientColor;
            Single mod = ScreenFading.A * 0.3f / 255;
            ambientColor.X += mod;
            ambientColor.Y += mod;
            ambientColor.Z += mod;
            for (Int32 index_row = 0; index_row < Grids[CurrentGridIndex].Y; ++index_row)
            {
                for (Int32 index_column = 0; index_column < Grids[CurrentGridIndex].X; ++index_column)
                {
                    Int32 index_cell = (index_row * MaxColumn) + index_column;

                    AvatarVisuals[index_cell].AvatarRenderer.AmbientLightColor = ambientColor;
                }
            }
            // The lightning flash alpha decays by 5 per drawn frame, so a full flash fades in 51
            // frames.
            if (ScreenFading.A > 0)
            {
                ScreenFading.A = (Byte)Math.Max(ScreenFading.A - 5, 0);
            }



            // The bolt check runs before the board is drawn, so bolts appear behind the board.
            if (LightningEnabled)
            {
                UpdateLightning(gameTime);
            }

            // Draw the board
            if (GameStatus < GameStatus.EndingCurtainClosing)
            {
                // Draw the reveal tiles

                for (Int32 index_row = 0; index_row < Grids[CurrentGridIndex].Y; ++index_row)
                {
                    for (Int32 index_column = 0; index_column < Grids[CurrentGridIndex].X; ++index_column)
                    {
                        // Empty slot backgrounds are drawn under the curtains so an opening
                        // curtain reveals the avatar in its slot.
                        r.DrawSprite(Node2D.Layer.Background, ref CellInfos[index_row * MaxColumn + index_column].DrawRegion, StageData.Sprites[(int)ThemeSprite.Slot], ref white, DrawGroup.Transparent);
                    }
                }
            }

            // Draw the curtains
            for (Int32 index_row = 0; index_row < Grids[CurrentGridIndex].Y; ++index_row)
            {
                for (Int32 index_column = 0; index_column < Grids[CurrentGridIndex].X; ++index_column)
                {
                    DrawThemeSprite(
                        CellInfos[index_row * MaxColumn + index_column].CurrentCurtainAnim,
                        ref CellInfos[index_row * MaxColumn + index_column].DrawRegion,
                        ref tintedWhite,
                        Node2D.Layer.Middle
                    );
                }
            }
            if (LightningEnabled)
            {
                OverlayLightningFlash();
            }
            // Draw the indicator
            Color fade = IndicatorBlend;
            // The indicator's own pulse alpha is scaled by the curtain fade alpha, so it
            // disappears with the curtains at game end.
            fade.A = (Byte)((IndicatorBlend.A * CurtainFadeAlpha) / 255f);
            DrawSprite(Sprite.Indicator, ref SpriteIndicatorRect, ref fade, Node2D.Layer.Middle);

            // Draw current score and time left strings
            Vector2 pos = Settings.GamePlayScreen.ScoreInfoPos;
            Vector2 zero = Vector2.Zero;

            Vector2 chapter_pos;
            chapter_pos = Settings.GamePlayScreen.ChapterPos;
            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref chapter_pos, ScoreFont, ref YellowColour, Settings.Strings.Chapter, Settings.GamePlayScreen.StandardSize, 0f, ref zero);
            chapter_pos.X += 130;
            // ChapterCount is zero-based, so it is shown plus one.
            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref chapter_pos, ScoreFont, ref white, Settings.Strings.ONEDIGIT[ChapterCount + 1], Settings.GamePlayScreen.StandardSize, 0f, ref zero);

            // While points are still being counted in, "+reserve" is shown next to the score. It
            // uses the reserve fade alpha and turns red during the post-match pulse.
            if (ScoreCalc.PointReserve > 0)
            {
                pos = Settings.GamePlayScreen.ScoreInfoPos;
                pos.X += 92;
                pos.Y += 28;

                white.A = ScoreCalc.Fade;

                if (ScoreCalc.Restart)
                {
                    white.R = 255;
                    white.G = (Byte)(255 - ScoreCalc.Color);
                    white.B = (Byte)(255 - ScoreCalc.Color);
                }

                // Digit count of the positive reserve, such as 3 for 250. It nudges the number
                // right by 3 px per digit.
                int NumDigits = (int)Math.Log10(Math.Abs(ScoreCalc.PointReserve)) + 1;

                Renderer.Instance.DrawText(Node2D.Layer.Middle, ref pos, ScoreFont, ref white, Settings.Strings.Plus, Settings.GamePlayScreen.ScaleTinySize, 0f, ref zero);

                pos.X += NumDigits * 3;

                // Draw remaining score
                DrawNumericalValue(ref pos, (UInt32)ScoreCalc.PointReserve, ref white, ref zero, Settings.GamePlayScreen.ScaleTinySize);
                // The local colour is returned to opaque white because it is reused for the text
                // drawn below.
                white.A = 255;
                white.R = 255;
                white.G = 255;
                white.B = 255;
            }

            #region Combo Score

            pos = Settings.GamePlayScreen.ScoreInfoPos;
            // Draw combo string
            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref pos, ScoreFont, ref YellowColour, Settings.Strings.Combo, Settings.GamePlayScreen.StandardSize, 0f, ref zero);

            pos.X += 110;
            if (DrawScore)
                Renderer.Instance.DrawText(Node2D.Layer.Middle, ref pos, ScoreFont, ref white, drawComboStr, Settings.GamePlayScreen.StandardSize, 0f, ref zero);

            // The broken combo text is drawn over the normal combo text, shifted by the centring
            // offset Update computed, in the flashing red/white colour.
            if (FadeOutCombo)
            {
                pos.X -= FadePos.X;
                pos.Y -= FadePos.Y;

                flashColor.A = FadeAlpha;
                Renderer.Instance.DrawText(Node2D.Layer.Foreground, ref pos, ScoreFont, ref flashColor, FadingStr, FadeScale, 0f, ref zero);
                pos.X += FadePos.X;
                pos.Y += FadePos.Y;
                flashColor.A = 255;
            }
            #endregion

            #region Score or Num Misc
            // Draw current score/last score string

            pos.X -= 110;
            // Score label and value go one line below the combo, followed by the time or tries
            // block.
            pos.Y += 25;
            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref pos, ScoreFont, ref YellowColour, Settings.Strings.Score, Settings.GamePlayScreen.StandardSize, 0f, ref zero);

            // Draw current/last score number
            pos.Y += 25;
            if (DrawScore)
                DrawNumericalValue(ref pos, TotalScore, ref white, ref zero, 0.6f);

            // Draw time left/ Num left string
            Vector2 time_pos = pos;
            time_pos.Y += 68;

            #region Time Left Numbers
            // Time Attack shows the remaining time and, during a bonus, a "+seconds" counter.
            // Other modes show tries left and "+tries".
            if (GameType == GameMode.TimeAttack)
            {
                Renderer.Instance.DrawText(Node2D.Layer.Middle, ref time_pos, ScoreFont, ref YellowColour, Settings.Strings.Time, Settings.GamePlayScreen.StandardSize, 0f, ref zero);

                // Draw current time left
                time_pos.X += 80;

                // Time bonus
                if (BonusAdd)
                {
                    white.A = BonusAddAlpha;
                    // Each bonus unit adds 10 s, so the counter shows the unit total times 10. Two
                    // units show "+20".
                    int Amount = BonusAmount * 10;

                    if (DrawScore)
                    {
                        Renderer.Instance.DrawText(Node2D.Layer.Middle, ref time_pos, ScoreFont, ref white, Settings.Strings.Plus, Settings.GamePlayScreen.StandardSize, 0f, ref zero);

                        int NumDigits = (int)Math.Log10(Math.Abs(Amount)) + 1;
                        time_pos.X += 4 * NumDigits;
                        DrawNumericalValue(ref time_pos, (uint)Amount, ref white, ref zero, Settings.GamePlayScreen.StandardSize);
                    }
                    white.A = 255;
                }
                // The time itself is drawn 90 px under the score value, with the flashing alert
                // colour.
                time_pos = pos;
                time_pos.Y += 90;
                if (DrawScore)
                    DrawTimeLeft(LastMin, LastSec, ref time_pos, ref AlertColor, ref zero);
            }
            #endregion
            else // this is the Num Misses left display
            {
                Renderer.Instance.DrawText(Node2D.Layer.Middle, ref time_pos, ScoreFont, ref YellowColour, Settings.Strings.Tries, Settings.GamePlayScreen.StandardSize, 0f, ref zero);
                // Draw current tries left
                if (BonusAdd)
                {
                    white.A = BonusAddAlpha;
                    if (DrawScore == true)
                    {
                        time_pos.X += 120;
                        Renderer.Instance.DrawText(Node2D.Layer.Middle, ref time_pos, ScoreFont, ref white, Settings.Strings.Plus, Settings.GamePlayScreen.StandardSize, 0f, ref zero);
                        time_pos.X += 10;
                        DrawNumericalValue(ref time_pos, (uint)BonusAmount, ref white, ref zero, Settings.GamePlayScreen.StandardSize);
                    }
                    white.A = 255;
                    time_pos.X -= 120;
                }
                // Tries left are drawn right-aligned by DrawNumMissesLeft, using the alert colour.
                time_pos = pos;
                time_pos.Y += 90;
                if (DrawScore == true)
                    DrawNumMissesLeft(NumMissesLeft, ref time_pos, ref AlertColor, ref zero);
            }
            #endregion

            for (int i = 0; i < (Int32)ParticleSprite.Count; i++)
                Particles[i].Render();

            // Active combo popups are drawn on the foreground layer with the flashing colour at
            // each popup's own alpha and scale.
            for (int index = 0; index < bonusInfo.Length; index++)
            {
                if (bonusInfo[index].inUse)
                {
                    flashColor.A = bonusInfo[index].alpha;

                    Renderer.Instance.DrawText(Node2D.Layer.Foreground,
                                               ref bonusInfo[index].multiplier_position,
                                               ScoreFont,
                                               ref flashColor,
                                               bonusInfo[index].MultText,
                                               bonusInfo[index].Scale,
                                               0f,
                                               ref zero);
                }
            }
            // The intro banner is centred horizontally and sits 15 px below screen centre.
            Vector2 intro_position = Global.ScreenCenter;
            intro_position.X -= Sprites[(int)Sprite.IdenticalAvatars].Width / 2;
            intro_position.Y += 15;
            //This is a chapter Intro Animation
            if (ChapterIntro)
            {
                // Fade the intro text in, then fade it out during the last second.
                ChapterIntroTimer -= gameTime.ElapsedGameTime.Milliseconds;
                // Alpha changes by 5 per frame. Because it starts at a multiple of 5, the !=
                // checks stop it exactly at 255 and at 0.
                if (ChapterIntroTimer <= MaxChapterIntroTime - 200) // Start showing the text 200 ms into the intro
                {
                    if (ChapterIntroTimer <= 1000)
                    {
                        IntroFadeOut = true;
                    }
                    if (IntroFadeOut == false)
                    {
                        if (IntroColor.A != 255)
                            IntroColor.A += 5;
                    }
                    else
                    {
                        if (IntroColor.A != 0)
                            IntroColor.A -= 5;
                    }
                    RenderLib.Renderer.Instance.DrawSprite(Node2D.Layer.Middle, ref intro_position, Sprites[(int)Sprite.IdenticalAvatars], ref IntroColor, RenderLib.DrawGroup.Transparent);
                }

                // When the timer runs out, the intro ends and the timer is re-armed. StartNewGame
                // sets ChapterIntro again for a new game.
                if (ChapterIntroTimer <= 0)
                {
                    ChapterIntro = false;
                    ChapterIntroTimer = MaxChapterIntroTime;
                }
            }

        }

        /// <summary>
        /// Overlays the current chapter's flash image on the board while a lightning flash is
        /// fading, but not after the curtains start closing at game end.
        /// </summary>
        private void OverlayLightningFlash()
        {
            if (ScreenFading.A > 0 && GameStatus < GameStatus.EndingCurtainClosing)
            {
                Renderer.Instance.DrawSprite(Node2D.Layer.Middle, ref GameAreaFlashPos, GameAreaFlash[CurrentChapterFlash], ref ScreenFading, DrawGroup.Transparent);
            }
        }

        /// <summary>
        /// Lightning cycle: wait NextLightStrike ms, then play StrikeCount flashes. Each flash
        /// shows a bolt for 200 ms with fading alpha, waits 100 ms more, and the next flash
        /// follows. When the count reaches 0, InitNextStrike schedules another strike.
        /// </summary>
        private void UpdateLightning(GameTime gameTime)
        {
            if (LightningElapsed >= NextLightStrike)
            {
                // Start the next flash of the current strike.
                if (StrikeCount > 0 && !DrawBolt)
                {
                    // Each flash triggers thunder and restarts both the bolt and the screen-wide
                    // flash at full alpha.
                    StrikeCount--;
                    DrawBolt = true;
                    FlashTimer = 0;
                    Fading.A = 255;
                    ScreenFading.A = 255;
                    Single soundVolume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100f;
                    ((MatchemGame)game).SoundManager.Play(FXClip.Thunder, false, soundVolume);

                }
                else if (StrikeCount == 0 && !DrawBolt)
                {
                    // All flashes are now done, lets reset.
                    InitNextStrike();
                }

                // Draw the bolt while it fades, then wait before allowing the next flash.
                else
                {
                    FlashTimer += gameTime.ElapsedGameTime.Milliseconds;
                    if (FlashTimer < FlashDuration)
                    {

                        Renderer.Instance.DrawSprite(Node2D.Layer.Background, ref StrikeLocations, Lightning[StrikeCount], ref Fading, DrawGroup.Transparent);
                        // The bolt loses 15 alpha per drawn frame, so it is invisible after 17
                        // frames even if 200 ms has not passed.
                        Fading.A = (Byte)Math.Max(Fading.A - 15, 0);

                    }
                    else if (FlashTimer >= FlashDuration + TimeBetweenFlash)
                    {
                        DrawBolt = false;
                    }
                }
            }
            else
            {
                // Time counts toward the next strike only between strikes. It is reset to 0 when a
                // strike's flashes are done.
                LightningElapsed += gameTime.ElapsedGameTime.Milliseconds;
            }
        }

        /// <summary>
        /// Schedules a strike 3 to 29 s away at a random x between 10 and 699, with 1 to 3 flashes.
        /// </summary>
        private void InitNextStrike()
        {
            //Reset attention counter
            LightningElapsed = 0;

            //Pick new Interval between light strokes
            NextLightStrike = RandomNumberGenerator.Next(LIGHTNING_STRIKE_LOW, LIGHTNING_STRIKE_HIGH) * 1000;

            //Choose a random spot on the X axis
            StrikeLocations.X = RandomNumberGenerator.Next(LIGHTNING_POSITIONX_LOW, LIGHTNING_POSITIONX_HIGH);

            //Choose count of lightning strikes, just for random effects
            StrikeCount = RandomNumberGenerator.Next(1, 4);
        }

        /// <summary>
        /// Snaps the indicator onto the current cell and ends any slide by making PreviousCell
        /// equal to CurrentCell.
        /// </summary>
        private void InitSpriteIndicatorRect()
        {
            // Init animation on SpriteIndicator
            cell_indicator_anim = 100;

            // Prepare the PreviousCell and CurrentCell
            PreviousCell = CurrentCell;

            // Prepare rectangle 
            SpriteIndicatorRect = CellInfos[CurrentCell].DrawRegion;
        }

        /// <summary>
        /// After a move, the indicator slides for 100 ms: with t going from 1 to 0, Lerp(current,
        /// previous, t) starts at the old cell and ends at the new one. At rest it pulses instead:
        /// the timer climbs to 750 ms and back, and alpha is 255 - timer / 5, so it swings between
        /// 255 and 105.
        /// </summary>
        private void UpdateSpriteIndicator(TimeSpan elapsed)
        {
            if (PreviousCell != CurrentCell)
            {
                cell_indicator_anim -= elapsed.Milliseconds;
                if (cell_indicator_anim <= 0)
                {
                    // Init SpriteIndicatorRect to match selected cell 
                    IndicatorGrowTimer = 0;
                    IndicatorBlend.A = 255;
                    IndicatorFade = true;
                    InitSpriteIndicatorRect();
                }
                else
                {
                    // Update the Indicator rectangle so that it will appear to move
                    // between the two cells.

                    SpriteIndicatorRect.X = (Int32)MathHelper.Lerp(CellInfos[CurrentCell].DrawRegion.X, CellInfos[PreviousCell].DrawRegion.X, (Single)(cell_indicator_anim / 100f));
                    SpriteIndicatorRect.Y = (Int32)MathHelper.Lerp(CellInfos[CurrentCell].DrawRegion.Y, CellInfos[PreviousCell].DrawRegion.Y, (Single)(cell_indicator_anim / 100f));
                }
            }
            else
            {
                // Reaching 0 restarts the climb. Passing 750 reverses it.
                if (IndicatorGrowTimer <= 0f)
                {
                    IndicatorGrowTimer = 0;
                    IndicatorBlend.A = 250;
                    IndicatorFade = true;
                }
                else if (IndicatorGrowTimer > 750)
                {
                    IndicatorFade = false;
                }
                if (IndicatorFade == false)
                {
                    IndicatorGrowTimer -= elapsed.Milliseconds;
                }
                else if (IndicatorFade == true)
                {
                    IndicatorGrowTimer += elapsed.Milliseconds;
                }

                IndicatorBlend.A = (byte)(255 - IndicatorGrowTimer / 5);
            }
        }

        /// <summary>
        /// Loads the theme data (sprites, curtain sound, optional avatar list) of the stage pack
        /// named by CurrentStage. It must run before CacheValidAvatars and before any drawing.
        /// </summary>
        public void LoadStageData()
        {
            StageData = stageManager.getStageData(CurrentStage.PackName);
        }

        /// <summary>
        /// Prepares a fresh session: stops the heartbeat, sets limits and camera, resets combo
        /// popups, tints the indicator with the stage theme colour and starts a new game.
        /// CurrentStage, stage data and avatar caches must already be set.
        /// </summary>
        public override void Initialize()
        {

            StopHeartSound();
            BushRotation = 0.0f;
            InitStageBeatTime();
            TotalScore = 0;

            Vector3 cameraPosition = Vector3.Backward * 10.0f;

            // A 1280 by 720 camera with depth from -100 to 100, placed 10 units along
            // Vector3.Backward.
            camera = new GameplayLib.Camera(ref cameraPosition, 1280f, 720f, -100f, 100f);

            // Notify the game objects that they have been initialized.
            GameObjectManager.Instance.BroadcastMessage(MessageType.AllObjectsCreated, null);

            for (Int32 i = 0; i < bonusInfo.Length; i++)
            {
                bonusInfo[i].inUse = false;
                bonusInfo[i].mLerpTime = GamePlayState.MultiplierTime;
                bonusInfo[i].mPauseTime = GamePlayState.MultiplierTime;
            }

            drawComboStr = "X1";
            // The indicator takes the stage theme colour. Its alpha is later driven by the pulse
            // animation.
            IndicatorBlend = new Color(CurrentStage.ThemeColour);

            // Create new random scene
            StartNewGame();

            // Attempt to collect unused sprites
            GC.Collect();
        }
        public override void Deinitialize()
        {
            StopHeartSound();
        }

        /// <summary>
        /// On gaining focus, the state stops the menu fireplace sound, switches the gamepad map to
        /// gameplay actions, and sets the presence to playing or Time Attack based on the options'
        /// game mode.
        /// </summary>
        public override void GotFocus()
        {
            base.GotFocus();
            ((MatchemGame)game).StateMainMenuBackground.StopFireplaceSound();

            ControllerManager controller = (ControllerManager)game.Services.GetService(typeof(IControllerManager));
            controller.GamePadMap = GameControllerActions.GamePadMapGamePlay;

            Microsoft.Xna.Framework.GamerServices.GamerPresenceMode mode = Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.PlayingMinigame;

            if (((MatchemGame)game).optionsManager.Options.GameMode == GameMode.TimeAttack)
                mode = Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.TimeAttack;

            flashColor = Color.White;
            flashtime = 0;

            GameplayLib.GamerPresenceHelper.ChangePresenceMode(mode);

        }

        /// <summary>
        /// Cancels all combo popups by replacing the slot array with fresh structs that have reset
        /// phase timers.
        /// </summary>
        public void KillComboAnimation()
        {
            bonusInfo = new MultiplierInfo[4];
            for (Int32 index = 0; index < bonusInfo.Length; index++)
            {
                bonusInfo[index].inUse = false;
                bonusInfo[index].mLerpTime = GamePlayState.MultiplierTime;
                bonusInfo[index].mPauseTime = GamePlayState.MultiplierTime;
            }
        }

        /// <summary>
        /// Loads the stage's time limit and number of tries. Trial mode cuts the time to 30 s
        /// unless the stage is free content. Runs before each new game.
        /// </summary>
        private void InitStageBeatTime()
        {
            TimeLeft = CurrentStage.BeatTimeInMilli;
            NumMissesLeft = CurrentStage.NumberOfChances;
            if (Guide.IsTrialMode && !CurrentStage.FreeContent)
            {
                TimeLeft = TrialTimeMilli;
            }
            CalculateTimeStrings(TimeLeft);
        }

        /// <summary>
        /// Resets every per-game counter, effect and alert, reads the game mode from options, and
        /// starts chapter 0. Music starts only when the game has control of the media player.
        /// </summary>
        public void StartNewGame()
        {
            AvatarVoiceDelayUntilNext = AvatarVoiceMinimumDelay + RandomNumberGenerator.Next(AvatarVoiceMaximumDelay - AvatarVoiceMinimumDelay);
            VoicePlayTimeLeft = 0;

            // The ending delay is re-armed here; nothing else restores it.
            gameEndingDelayLeft = gameEndingDelayMilli;

            DrawScore = true;

            GameStatus = Matchem.Logic.GameStatus.InProgress;

            for (Int32 i = 0; i < MaxParticleSystems; ++i)
                Particles[i].RemoveAllParticles();

            InitStageBeatTime();

            TotalScore = 0;

            ResetFadeCombo();
            NumConsecutiveMatches = 0;
            drawComboStr = "X1";

            GameType = ((MatchemGame)game).optionsManager.Options.GameMode;

            ChapterIntro = true;
            // Set to -1 because StartNewChapter increments both counters first, making the first
            // chapter 0 with flash overlay 0.
            ChapterCount = -1;
            CurrentChapterFlash = ChapterCount;
            StartNewChapter();

            if (MediaPlayer.GameHasControl)
            {
                Single musicVolume = ((MatchemGame)game).optionsManager.Options.MusicVolume / 100f;

                MediaPlayer.Play(BGMusic);
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Volume = musicVolume;
            }

            FadeOutCombo = false;
            flashColor = Color.White;

            BonusAdd = false;
            BonusAddTime = 0;
            BonusAddAlpha = 255;
            BonusAmount = 0;
            AlertFlash = 0;
            AlertTime = 0;
            FirstAlert = true; LastAlert = true;
            AlertColor = Color.White;

            for (Int32 index = 0; index < bonusInfo.Length; index++)
                bonusInfo[index].inUse = false;

            for (Int32 i = 0; i < MaxParticleSystems; ++i)
                Particles[i].RemoveAllParticles();

            FadeOutCombo = false;

            StopHeartSound();
        }

        /// <summary>
        /// Builds the pool of avatars that can appear on the board, excluding the first active
        /// player's own avatar. It creates 16 distinct random avatars when the stage supplies none,
        /// or copies the stage list and drops the first entry equal to the player's avatar. One
        /// renderer is created per avatar. The 12 pairs of the largest grid need at least 12
        /// entries.
        /// </summary>
        internal void CacheValidAvatars()
        {
            // Pick avatar descriptions that differ from the first active gamer's avatar.

            PlayerIndex player = ControllerManager.Instance.ActivePlayerIndices[0];
            // May be null when no gamer is signed in on that controller. All comparisons below
            // then keep every description.
            SignedInGamer session = Gamer.SignedInGamers[player];

            List<AvatarDescription> Descriptions;

            if (StageData.AvatarDescriptions == null)
            {
                // Initialize first list of randomized avatar descriptions
                Descriptions = new List<AvatarDescription>(16);

                for (Int32 NumAvatar = 0; NumAvatar < 16; NumAvatar++)
                {
                    AvatarDescription NewDescription = null;
                    Boolean Retry = false;

                    // Avatars are compared by their raw description bytes, and a random avatar
                    // equal to the player's or to an earlier pick is regenerated.
                    do
                    {
                        Retry = false;
                        NewDescription = AvatarDescription.CreateRandom();

                        // Make sure it's not the gamer's avatar
                        if (session != null &&
                            session.Avatar != null &&
                            session.Avatar.Description.SequenceEqual(NewDescription.Description))
                        {
                            Retry = true;
                        }

                        // Check against the descriptions already chosen
                        if (!Retry)
                        {
                            for (Int32 gamer_i = 0; gamer_i < NumAvatar; ++gamer_i)
                            {
                                if (NewDescription.Description
                                    .SequenceEqual(Descriptions[gamer_i].Description))
                                {
                                    Retry = true;
                                    break;
                                }
                            }
                        }
                    }
                    while (Retry);

                    Descriptions.Add(NewDescription);
                }
            }
            else
            {
                // Use stage level descriptions
                Descriptions = new List<AvatarDescription>(StageData.AvatarDescriptions);
            }


            // Identify the gamer's own avatar and remove it

            if (session != null && session.Avatar != null)
            {
                // Compare with current gamer
                byte[] Local = session.Avatar.Description;

                for (Int32 gamer_i = 0; gamer_i < Descriptions.Count; ++gamer_i)
                {
                    AvatarDescription Desc = Descriptions[gamer_i];

                    if (Local.SequenceEqual(Desc.Description))
                    {
                        Descriptions.Remove(Desc);
                        break;
                    }
                }
            }

            Int32 NumDescriptions = Descriptions.Count;

            // Sort keys used to shuffle the two caches; sized to match them.
            TempAvatarShuffler = new Int32[NumDescriptions];
            
            // Cache Descriptions and Renderers
            AvatarDescriptionsCache = new AvatarDescription[NumDescriptions];
            AvatarRendererCache = new AvatarRenderer[NumDescriptions];

            for (Int32 index_AD = 0; index_AD < NumDescriptions; ++index_AD)
            {
                AvatarDescriptionsCache[index_AD] = Descriptions[index_AD];
                AvatarRendererCache[index_AD] = new AvatarRenderer(AvatarDescriptionsCache[index_AD]);
            }

            // Save some memory from list
            GC.Collect();
        }

        /// <summary>
        /// Fills the current grid with pairs: shuffle the avatar caches, then for each avatar in
        /// turn put it into two random free cells and give both the same match key from the pool. A
        /// match is later detected by equal Contents.
        /// </summary>
        internal void AssignValuesToCells()
        {
            Int32 TotalCells = Grids[CurrentGridIndex].X * Grids[CurrentGridIndex].Y;

            // Shuffle random avatar description to API's AvatarRenderers
            for (Int32 i = 0; i < AvatarDescriptionsCache.Length; ++i)
                TempAvatarShuffler[i] = RandomNumberGenerator.Next();

            // Both arrays are sorted by the same key sequence, so renderer k and description k
            // stay paired. The first sort uses a clone because Array.Sort reorders its key array,
            // which would leave the second sort nothing to shuffle.
            Array.Sort((Int32[])TempAvatarShuffler.Clone(), AvatarRendererCache, 0, AvatarRendererCache.Length);
            Array.Sort(TempAvatarShuffler, AvatarDescriptionsCache, 0, AvatarDescriptionsCache.Length);

            // Create an ordered cell position
            List<Int32> CellIndexAvailable = new List<Int32>(TotalCells);

            for (Int32 Row = 0; Row < Grids[CurrentGridIndex].Y; ++Row)
                for (Int32 Column = 0; Column < Grids[CurrentGridIndex].X; ++Column)
                    CellIndexAvailable.Add(Row * MaxColumn + Column);

            Int32 AvatarIndex = 0;

            while (CellIndexAvailable.Count > 0)
            {
                // Restart - index is always < MaxRandomNumbers
                if (RandomNumberIndex >= MaxRandomNumbers)
                    RandomNumberIndex = 0;

                // Pick between the identical cells
                AvatarDescription Description = AvatarDescriptionsCache[AvatarIndex];
                // Each pair takes the next pool value. Pool values are distinct, so pairs in the
                // same chapter never share a key.
                Int32 ContentIndex = RandomNumberPool[RandomNumberIndex++];

                // For identical cells
                for (Int32 NumIdenticalCell = 0; NumIdenticalCell < MaxSelectableCells; ++NumIdenticalCell)
                {

                    // Picks one of the remaining free cells uniformly. Removing it by value below
                    // keeps it from being picked twice.
                    Int32 ChosenCellIndex = RandomNumberGenerator.Next(CellIndexAvailable.Count);
                    Int32 CellPosition = CellIndexAvailable[ChosenCellIndex];

                    // Generate visuals
                    AvatarVisuals[CellIndexAvailable[ChosenCellIndex]].GenerateAvatar(AvatarRendererCache[AvatarIndex], Description);

                    // Remove it from the list
                    CellIndexAvailable.Remove(CellPosition);

                    // All cells with the same index are identical
                    CellInfos[CellPosition].Contents = ContentIndex; //Index of description
                }

                // One avatar per pair, so a 24-cell grid uses the first 12 shuffled avatars.
                AvatarIndex++;
            }
        }

        /// <summary>
        /// True once every avatar renderer in the current grid reports loaded. Returns false at the
        /// first one that has not.
        /// </summary>
        internal Boolean AllAvatarLoaded()
        {
            for (Int32 Row = 0; Row < Grids[CurrentGridIndex].Y; ++Row)
            {
                for (Int32 Column = 0; Column < Grids[CurrentGridIndex].X; ++Column)
                {
                    Int32 CellIndex = Row * MaxColumn + Column;

                    if (!AvatarVisuals[CellIndex].AvatarRenderer.IsLoaded)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts the next chapter: reset selection and effects, bump the chapter counters, choose
        /// the grid, lay out cell rectangles and avatar transforms, hide unused avatars, deal the
        /// pairs and reset the cursor and the score counter.
        /// </summary>
        internal void StartNewChapter()
        {
            CurtainFadeAlpha = 255;
            ScreenFading.A = 0;
            // The first strike of a chapter comes 3 to 29 s in.
            NextLightStrike = RandomNumberGenerator.Next(LIGHTNING_STRIKE_LOW, LIGHTNING_STRIKE_HIGH) * 1000;

            for (Int32 i = 0; i < MaxParticleSystems; ++i)
                Particles[i].RemoveAllParticles();

            // Initialize avatar visual's animtions
            NumTriedMatches = 0;
            SuccessfulMatches = 0;
            CurrentCell = 0;

            NumSelectedCells = 0;

            SelectedCells[0] = -1;
            SelectedCells[1] = -1;


            UnsuccessfulMatch = false;
            SuccessfulMatch = false;

            // Used for lightning level cycling
            ChapterCount++;

            // Flash overlays exist only for chapters 0 to 4.
            if (ChapterCount < 5)
                CurrentChapterFlash++;

            // Protect from index out of bounds, it will repeat the last grid configuration
            CurrentGridIndex = Math.Min(Grids.Length - 1, ChapterCount);

            // Precalculate each cell's dimensions and positions
            Vector2 gridDimension = new Vector2(Grids[CurrentGridIndex].X, Grids[CurrentGridIndex].Y);

            // Cell size is what remains of the board after the gaps between cells, split evenly.
            // Example: 4 columns have 3 horizontal gaps.
            Vector2 cell_area =
                (GameRegionSize - (Settings.GamePlayScreen.CellSpacing * (gridDimension - Vector2.One)))
                / gridDimension;

            Int32 rows = (Int32)gridDimension.Y;
            Int32 columns = (Int32)gridDimension.X;
            Int32 CellWidth = (Int32)cell_area.X;
            Int32 CellHeight = (Int32)cell_area.Y;

            Vector2 LastCell = Vector2.Zero;

            for (Int32 row = 0; row < rows; ++row)
            {
                for (Int32 column = 0; column < columns; ++column)
                {
                    Int32 loc_array = row * MaxColumn + column;

                    CellInfos[loc_array].DrawRegion.Width = CellWidth;
                    CellInfos[loc_array].DrawRegion.Height = CellHeight;
                    // Every curtain starts closed and every cell starts Deselected.
                    CellInfos[loc_array].CurrentCurtainAnim = Curtain.CurtainClosed;

                    // Calculate the top left corner of each drawable cell region
                    LastCell.X = column;
                    LastCell.Y = row;

                    // Top-left corner = GameAreaLeftTop + (cell size + spacing) * (column, row).
                    Vector2 result;
                    Vector2.Add(ref CellSpacing, ref cell_area, out result);
                    Vector2.Multiply(ref result, ref LastCell, out result);
                    Vector2.Add(ref result, ref GameAreaLeftTop, out result);

                    CellInfos[loc_array].DrawRegion.X = (Int32)result.X;
                    CellInfos[loc_array].DrawRegion.Y = (Int32)result.Y;

                    CellInfos[loc_array].State = CellState.Deselected;

                    // Initialize Avatar

                    AvatarVisuals[loc_array].Visible = true;
                    AvatarVisuals[loc_array].ResetAnimations();

                    // Avatars are centred horizontally in their cell. Height is measured upward
                    // from the screen bottom, placing the avatar a configured percent of the cell
                    // height above the cell's bottom edge.
                    Vector3 Position = AvatarEntities[loc_array].Position;
                    Position.X = CellInfos[loc_array].DrawRegion.Center.X;
                    Position.Y =
                        Global.ScreenDimension.Y - CellInfos[loc_array].DrawRegion.Bottom
                        + CellInfos[loc_array].DrawRegion.Height * GamePlayScreen.AvatarHoverPercentFromCellBottom / 100;
                    AvatarEntities[loc_array].Position = Position;

                    Position = Vector3.One;

                    // Uniform avatar scale: a configured percent of the cell height, then 70
                    // percent of that.
                    Vector3.Multiply(
                        ref Position,
                        CellInfos[loc_array].DrawRegion.Height * GamePlayScreen.AvatarSizePercentInCell / 100f,
                        out Position);
                    AvatarEntities[loc_array].Scale = (Position * .7f);
                }

                // Hide unused cells
                for (Int32 Column = columns; Column < MaxColumn; ++Column)
                {
                    // Avatars in columns beyond the grid width of this row are hidden.
                    AvatarVisuals[row * MaxColumn + Column].Visible = false;
                }
                // Runs inside the row loop, and each call re-randomizes all eight clouds.
                RandomizeClouds();
            }

            // Rows below the grid hide all their avatars.
            for (Int32 Row = rows; Row < MaxRow; ++Row)
            {
                for (Int32 Column = 0; Column < MaxColumn; ++Column)
                {
                    AvatarVisuals[Row * MaxColumn + Column].Visible = false;
                }
            }

            // Every cell in a grid has the same size, so the indicator takes cell 0's size.
            SpriteIndicatorRect.Width = CellInfos[CurrentCell].DrawRegion.Width;
            SpriteIndicatorRect.Height = CellInfos[CurrentCell].DrawRegion.Height;

            MilliToNextTeddyFrame = 0;
            CurrentTeddySprite = Sprite.TeddyIdle;

            // Pairs are dealt after the avatar transforms are set. The indicator then snaps to
            // cell 0.
            AssignValuesToCells();

            // Prepare initial animation for SpriteIndicator
            InitSpriteIndicatorRect();

            IntroFadeOut = false;
            // The chapter flash overlay is anchored at the board's top-left cell.
            GameAreaFlashPos.X = CellInfos[0].DrawRegion.X;
            GameAreaFlashPos.Y = CellInfos[0].DrawRegion.Y;

            ResetScoreCalculator();
        }

        /// <summary>
        /// Merges all active players' inputs, handles menu and skip, opens cells and scores
        /// completed guesses, then moves the cursor one step in one of eight directions, wrapping
        /// within the current grid.
        /// </summary>
        private void ProcessInput(TimeSpan elapsed)
        {
            MatchemGame GameState = (MatchemGame)game;

            Single VoiceVolumeFraction = ((MatchemGame)game).optionsManager.Options.VoiceVolume / 100f;

            ControllerManager mgr = (ControllerManager)game.Services.GetService(typeof(IControllerManager));

            // process input
            Boolean keyUp = false;
            Boolean keyUpRight = false;
            Boolean keyRight = false;
            Boolean keyRightDown = false;
            Boolean keyDown = false;
            Boolean keyDownLeft = false;
            Boolean keyLeft = false;
            Boolean keyLeftUp = false;
            Boolean keyConfirm = false;

            Single soundVolume = ((MatchemGame)game).optionsManager.Options.SoundVolume / 100f;


            for (int i = 0; i < mgr.ActivePlayerIndices.Count; ++i)
            {
                PlayerIndex player = mgr.ActivePlayerIndices[i];

                // Any player's menu button leaves for the in-game menu at once, skipping the rest
                // of the input for this frame.
                if (mgr.GetAction((int)GameAction.Menu, player))
                {
                    ((MatchemGame)game).SoundManager.Play(FXClip.MenuEnter, false, soundVolume);
                    gameStateManager.ChangeState(((MatchemGame)game).StateInGameMenu, false);
                    return;
                }

                // The left stick and the directional actions are combined with OR across all
                // players.
                keyDown |= mgr.GetAnalogLeftState((int)GameAction.Down, player);
                keyUp |= mgr.GetAnalogLeftState((int)GameAction.Up, player);
                keyLeft |= mgr.GetAnalogLeftState((int)GameAction.Left, player);
                keyRight |= mgr.GetAnalogLeftState((int)GameAction.Right, player);

                keyDown |= mgr.GetAction((int)GameAction.Down, player);
                keyUp |= mgr.GetAction((int)GameAction.Up, player);
                keyLeft |= mgr.GetAction((int)GameAction.Left, player);
                keyRight |= mgr.GetAction((int)GameAction.Right, player);

                // Pressed pairs of directions become diagonals and clear the straight flags.
                // Because flags accumulate across players, one player's up plus another's right
                // also counts as up-right.
                if (keyUp)
                {
                    if (keyRight)
                    {
                        keyUpRight = true;
                        keyUp = false;
                        keyRight = false;
                    }
                }
                if (keyUp)
                {
                    if (keyLeft)
                    {
                        keyLeftUp = true;
                        keyUp = false;
                        keyLeft = false;
                    }
                }
                if (keyDown)
                {
                    if (keyRight)
                    {
                        keyRightDown = true;
                        keyDown = false;
                        keyRight = false;
                    }
                }
                if (keyDown)
                {
                    if (keyLeft)
                    {
                        keyDownLeft = true;
                        keyDown = false;
                        keyLeft = false;
                    }
                }

                keyConfirm |= mgr.GetAction((int)GameAction.Select, player);
            }

            /********************  Check to see if endgame animation needs to be accelerated ******************************/
            if (keyConfirm)
                if (GameStatus == GameStatus.EndingCurtainClosing || GameStatus == GameStatus.EndingCurtainFading)
                {
                    // Confirm during the closing or fading curtains skips straight to the end of
                    // the fade and cancels any intro.
                    GameStatus = GameStatus.EndingCurtainFading;
                    CurtainFadeAlpha = 0;
                    ChapterIntroTimer = MaxChapterIntroTime;
                    ChapterIntro = false;
                }

            /*************************************** Handle Selection of Cells *********************************************/
            if (CellInfos[CurrentCell].State != CellState.Selected &&
                CellInfos[CurrentCell].State != CellState.Winner)
            {
                // A cell opens only while play is active, before EndingDelay. Open or matched
                // cells under the cursor ignore confirm entirely.
                if (keyConfirm && GameStatus < GameStatus.EndingDelay)
                {
                    if (CellInfos[CurrentCell].State.Equals(CellState.Deselected) &&
                        NumSelectedCells < MaxSelectableCells)
                    {
                        // Set current cell to be selected and begin its animation
                        CellInfos[CurrentCell].State = CellState.Selected;
                        // The curtain starts opening on this same update, because animations run
                        // after input.
                        CellInfos[CurrentCell].MilliToNextAnimFrame = CurtainAnimationSpeedPerFrame;
                        NumSelectedCells++;

                        // Teddy flash
                        CurrentTeddySprite = Sprite.TeddyPull0;
                        MilliToNextTeddyFrame = Settings.GamePlayScreen.TeddyAnimationSpeed[0];

                        // Plays the stage's curtain sound at the sound effect volume with no pitch
                        // or pan change.
                        StageData.CurtainOpenSound.Play(soundVolume, 0, 0);


                        // The first pick fills slot 0. The second completes a guess and is scored
                        // immediately.
                        if (SelectedCells[0] == -1)
                        {
                            SelectedCells[0] = CurrentCell;
                        }
                        else
                        {
                            SelectedCells[1] = CurrentCell;

                            // Two cells match when their pair keys are equal.
                            if (CellInfos[SelectedCells[1]].Contents == CellInfos[SelectedCells[0]].Contents)
                            {
                                AvatarAnimationPreset anim = AvatarAnimationPreset.Stand1;

                                int RandomNum = RandomNumberGenerator.Next(3);

                                switch (RandomNum)
                                {
                                    case 0:
                                        {
                                            anim = AvatarAnimationPreset.Wave;
                                            break;
                                        }
                                    case 1:
                                        {
                                            anim = AvatarAnimationPreset.Clap;
                                            break;
                                        }
                                    case 2:
                                        {
                                            anim = AvatarAnimationPreset.Celebrate;
                                            break;
                                        }
                                }


                                AvatarVisuals[SelectedCells[0]].ChangeAnimation(anim, false);
                                AvatarVisuals[SelectedCells[1]].ChangeAnimation(anim, false);

                                SuccessfulMatch = true;
                                // Points depend on the streak before this match: 100 for the first
                                // match, 200 for the second, up to 1000 from the tenth on. They go
                                // to the reserve and are counted into the score over time.
                                ScoreCalc.PointReserve += 100 * (NumConsecutiveMatches + 1);
                                // Called before the streak is incremented, so the count-up step
                                // uses the old streak (minimum 1).
                                RestartScoreCalculator();

                                SuccessfulMatches++;

                                if (NumConsecutiveMatches < 9)
                                    NumConsecutiveMatches++;


                                // From the second consecutive match on, a popup of the new
                                // multiplier flies from above-left of the cell centre to the HUD.
                                if (NumConsecutiveMatches > 1)
                                {
                                    MultiplierCellCache.X = CellInfos[CurrentCell].DrawRegion.Center.X - 50;
                                    MultiplierCellCache.Y = CellInfos[CurrentCell].DrawRegion.Center.Y - 50;


                                    for (Int32 index = 0; index < bonusInfo.Length; index++)
                                    {
                                        if (!bonusInfo[index].inUse)
                                        {
                                            bonusInfo[index].inUse = true;
                                            bonusInfo[index].alpha = 0;
                                            bonusInfo[index].Scale = Settings.GamePlayScreen.ScaleTinySize;
                                            bonusInfo[index].Cell.X = CellInfos[CurrentCell].DrawRegion.Center.X - 50;
                                            bonusInfo[index].Cell.Y = CellInfos[CurrentCell].DrawRegion.Center.Y - 50;

                                            bonusInfo[index].MultText = Settings.Strings.ONEDIGITCOMBO[Math.Max(1, NumConsecutiveMatches)];
                                            break;
                                        }
                                    }
                                }

                                // Sounds
                                if (GameState.GetLoadingState() >= ContentLoadingState.MatchingSoundLoaded)
                                {
                                    ((MatchemGame)game).SoundManager.Play(FXClip.Coin, false, soundVolume);

                                    //Get MATCHING amount of avatars
                                    Int32 Amount = (Int32)SoundManager.MatchingLast - (Int32)SoundManager.MatchingFirst;
                                    // The n-th consecutive match plays the n-th matching clip,
                                    // capped at the last one. Ambient chatter is pushed back until
                                    // that clip ends plus 1 s.
                                    FXClip snd = (FXClip)((int)SoundManager.MatchingFirst + Math.Min(NumConsecutiveMatches - 1, Amount));
                                    AvatarVoiceDelayUntilNext = Math.Max(AvatarVoiceDelayUntilNext, ((MatchemGame)game).SoundManager.GetDuration(snd) + 1000);

                                    ((MatchemGame)game).SoundManager.Play(snd, false, VoiceVolumeFraction);
                                }

                                // Time or tries bonus
                                if (NumConsecutiveMatches >= 3)
                                {
                                    // From the third consecutive match, each match grants bonus
                                    // units: 1 for the third, 2 for the fourth, and so on. Each
                                    // unit is 10 s in Time Attack or one extra try otherwise.
                                    BonusAdd = true;
                                    BonusAddTime = 1000;

                                    int AddBonus = (NumConsecutiveMatches - 3) + 1;

                                    if (GameType == GameMode.TimeAttack)
                                    {
                                        TimeLeft += LastAlertTime * AddBonus;
                                    }
                                    else
                                    {
                                        NumMissesLeft += AddBonus;
                                    }

                                    BonusAmount += AddBonus;
                                }

                                // Add points for matching well
                                if (NumTriedMatches == 0)
                                {
                                    // Matching on the chapter's very first guess earns 500 points
                                    // straight into TotalScore.
                                    TotalScore += 500;
                                }

                                // add particle effects
                                Vector3 p1 = AvatarVisuals[SelectedCells[0]].Entity.Position;
                                Vector3 p2 = AvatarVisuals[SelectedCells[1]].Entity.Position;

                                int[] incrementList = {
						                                    0, 
						                                    10, 
						                                    50, 
						                                    200 
				                                        };

                                for (Int32 index = 0; index < MaxParticleSystems; ++index)
                                {
                                    // The streak is at least 1 here, so each emitter receives 10,
                                    // 50 or 200 particles per avatar. Example: first match gives
                                    // 10 × 2 positions × 4 emitters = 80 particles.
                                    Particles[index].AddParticles(incrementList[Math.Min(3, NumConsecutiveMatches)], ref p1);
                                    Particles[index].AddParticles(incrementList[Math.Min(3, NumConsecutiveMatches)], ref p2);
                                }

                            }
                            else
                            {
                                UnsuccessfulMatch = true;

                                // Breaking a streak of 2 or more starts the enlarge-and-fade of
                                // the old combo text and plays the failure clips.
                                if (NumConsecutiveMatches > 1)
                                {
                                    FadeOutCombo = true;
                                    FadeTimeLeft = FadeTimeSpeed;
                                    FadingStr = drawComboStr;

                                    if (GameState.GetLoadingState() >= ContentLoadingState.UnmatchingSoundLoaded)
                                    {
                                        ((MatchemGame)game).SoundManager.Play(FXClip.MultiplierFail, false, VoiceVolumeFraction);

                                        //Get UNMATCHING amount of avatars
                                        int Amount1 = (Int32)SoundManager.UnmatchingLast - (Int32)SoundManager.UnmatchingFirst;

                                        FXClip snd = (FXClip)((int)SoundManager.UnmatchingFirst + RandomNumberGenerator.Next(Amount1 + 1));
                                        AvatarVoiceDelayUntilNext = Math.Max(AvatarVoiceDelayUntilNext, ((MatchemGame)game).SoundManager.GetDuration(snd) + 1000);

                                        ((MatchemGame)game).SoundManager.Play(snd, false, VoiceVolumeFraction);
                                    }
                                }

                                // Every mismatch costs a try, including in Time Attack, where
                                // tries do not end the game.
                                NumMissesLeft--;

                                NumConsecutiveMatches = 0;
                                // We need to reset this since its a new multiplier game
                                drawComboStr = "X1";
                            }
                            // Counts completed guesses, matched or not.
                            NumTriedMatches++;
                        }


                    }
                    else if (CellInfos[CurrentCell].State.Equals(CellState.Deselected))
                    {
                        // A third cell was chosen while a failed pair is still open:
                        // close the pair and start a new selection with this cell.
                        UnsuccessfulMatch = false;
                        // Clearing the flag stops EvaluateMatch from closing this new selection
                        // later.
                        hack_curtain_time = 0;

                        // Deselect the previous two selections 
                        CellInfos[SelectedCells[0]].State = CellState.Deselected;
                        // The failed pair closes at once, and the new cell becomes the first of a
                        // fresh guess.
                        CellInfos[SelectedCells[1]].State = CellState.Deselected;

                        // Set the newly selected cell to be SelectedCells[0]
                        CellInfos[CurrentCell].State = CellState.Selected;
                        CellInfos[CurrentCell].MilliToNextAnimFrame = CurtainAnimationSpeedPerFrame;

                        SelectedCells[0] = CurrentCell;
                        SelectedCells[1] = -1;

                        NumSelectedCells = 1;
                        StageData.CurtainOpenSound.Play(soundVolume, 0, 0);
                    }
                }

                // Resolves completed guesses. It runs only on updates where the cursor cell is
                // neither open nor matched, so the failed-pair wait only counts time on those
                // updates.
                EvaluateMatch(elapsed);
            }

            /*************************************** Handle Moving from old Cell to Another Cell in 8 directions *********************************************/
            if (keyUp == true)
            {
                // Up from the top row wraps to the same column in the grid's last row. Example on
                // a 4x3 grid: cell 2 goes to 2 + 12 = 14.
                int nextCell = CurrentCell - MaxColumn;
                if (nextCell < 0)
                    CurrentCell = MaxColumn * (Grids[CurrentGridIndex].Y - 1) + CurrentCell;
                else
                    CurrentCell = nextCell;
            }
            else if (keyDown == true)
            {
                // Down from the last row wraps to the same column in row 0.
                int nextCell = CurrentCell + MaxColumn;
                if (nextCell >= MaxColumn * (Grids[CurrentGridIndex].Y))
                    CurrentCell = CurrentCell - (MaxColumn * (Grids[CurrentGridIndex].Y - 1));
                else
                    CurrentCell = nextCell;
            }
            else if (keyLeft == true)
            {
                // Left from column 0 wraps to the last column of the current grid width, and right
                // from the last column wraps back to column 0.
                if ((CurrentCell % MaxColumn) == 0)
                    CurrentCell = CurrentCell + (Grids[CurrentGridIndex].X - 1);
                else
                    CurrentCell--;
            }
            else if (keyRight == true)
            {
                if ((CurrentCell % MaxColumn) >= Grids[CurrentGridIndex].X - 1)
                    CurrentCell += -(Grids[CurrentGridIndex].X - 1);
                else
                    CurrentCell++;
            }
            else if (keyUpRight == true)
            {
                // Diagonal moves step one row and one column. At a side or top/bottom edge they
                // wrap to the row or column on the far side.
                Int32 nextCell = CurrentCell - MaxColumn + 1;
                //If at rightmost column
                if ((CurrentCell % MaxColumn) >= Grids[CurrentGridIndex].X - 1)
                {
                    CurrentCell = (CurrentCell - (Grids[CurrentGridIndex].X - 1)) - MaxColumn;

                    //If go above top row
                    if (CurrentCell < 0)
                        CurrentCell = MaxColumn * (Grids[CurrentGridIndex].Y - 1);
                }
                //If above the top row
                else if (nextCell < 0)
                {
                    CurrentCell = MaxColumn * (Grids[CurrentGridIndex].Y - 1) + CurrentCell + 1;

                    if (nextCell % MaxColumn >= Grids[CurrentGridIndex].X - 1)
                        CurrentCell = MaxColumn * (Grids[CurrentGridIndex].Y) + 1;
                }
                else
                    CurrentCell = nextCell;

            }
            else if (keyLeftUp == true)
            {
                Int32 nextCell = CurrentCell - MaxColumn - 1;
                // If on the leftmost column
                if ((CurrentCell % MaxColumn) == 0)
                {
                    CurrentCell = (CurrentCell + ((Grids[CurrentGridIndex].X - 1) - MaxColumn));
                    //If above the top row
                    if (CurrentCell < 0)
                    {
                        CurrentCell = (MaxColumn * (Grids[CurrentGridIndex].Y - 1)) + (Grids[CurrentGridIndex].X - 1);
                    }
                }
                else if (nextCell < 0)
                {
                    CurrentCell = MaxColumn * (Grids[CurrentGridIndex].Y - 1) + CurrentCell - 1;
                    if ((CurrentCell % MaxColumn) == 0)
                        CurrentCell = MaxColumn * (Grids[CurrentGridIndex].Y - 1);
                }
                else
                    CurrentCell = nextCell;
            }
            else if (keyDownLeft == true)
            {
                Int32 nextCell = CurrentCell + MaxColumn - 1;
                if ((CurrentCell % MaxColumn) == 0)
                {
                    CurrentCell = (CurrentCell + (Grids[CurrentGridIndex].X - 1) + MaxColumn);
                    if (CurrentCell >= MaxColumn * Grids[CurrentGridIndex].Y)
                    {
                        CurrentCell = (Grids[CurrentGridIndex].X - 1);
                    }
                }
                else if (nextCell >= MaxColumn * Grids[CurrentGridIndex].Y)
                {
                    CurrentCell = CurrentCell - MaxColumn * (Grids[CurrentGridIndex].Y - 1) - 1;
                    if ((CurrentCell % MaxColumn) == 0)
                        CurrentCell = CurrentCell + (Grids[CurrentGridIndex].X - 1);
                }
                else
                    CurrentCell = nextCell;
            }
            else if (keyRightDown == true)
            {
                Int32 nextCell = CurrentCell + MaxColumn + 1;
                // Down-right from the last column goes to column 0 of the next row, and from the
                // bottom-right corner to cell 0. Example on a 4x3 grid: cell 3 goes to 6, and cell
                // 15 goes to 0.
                if ((CurrentCell % MaxColumn) >= Grids[CurrentGridIndex].X - 1)
                {
                    CurrentCell = CurrentCell - (Grids[CurrentGridIndex].X - 1) + MaxColumn;
                    if (CurrentCell >= MaxColumn * Grids[CurrentGridIndex].Y)
                    {
                        CurrentCell = 0;
                    }
                }
                else if (nextCell >= MaxColumn * Grids[CurrentGridIndex].Y)
                {
                    CurrentCell = CurrentCell - MaxColumn * (Grids[CurrentGridIndex].Y - 1) + 1;
                    if ((CurrentCell % MaxColumn) >= Grids[CurrentGridIndex].X - 1)
                        CurrentCell = 0;
                }
                else
                    CurrentCell = nextCell;
            }
        }

        /// <summary>
        /// Starts a new count-up: a 500 ms red pulse, full alpha and a step of (100 × streak) / (40
        /// + 2 × streak), with streak at least 1. Example: streak 1 gives 100 / 42 = 2 points per
        /// step, and streak 9 gives 900 / 58 = 15.
        /// </summary>
        private void RestartScoreCalculator()
        {
            ScoreCalc.Restart = true;
            ScoreCalc.FinishedCalc = false;
            ScoreCalc.ElapsedTime = 0;
            ScoreCalc.CountAmount = (100 * Math.Max(NumConsecutiveMatches, 1)) / (40 + Math.Max(NumConsecutiveMatches, 1) * 2);
            ScoreCalc.Fade = 255;
            ScoreCalc.Color = 0;
        }

        /// <summary>
        /// Clears any uncounted points and the pulse, leaving the calculator idle with FinishedCalc
        /// false until the next update sees the empty reserve.
        /// </summary>
        private void ResetScoreCalculator()
        {

            ScoreCalc.PointReserve = 0;
            RestartScoreCalculator();
            ScoreCalc.Restart = false;
        }

        /// <summary>
        /// On a match, both cells become Winner and the selection empties on the same update. On a
        /// mismatch, the pair stays open for 700 ms before both close.
        /// </summary>
        private void EvaluateMatch(TimeSpan elapsed)
        {
            if (SuccessfulMatch == true)
            {
                // Set winning cell. Will animate next update.
                CellInfos[CurrentCell].State = CellState.Winner;
                CellInfos[SelectedCells[0]].State = CellState.Winner;

                SelectedCells[0] = -1;
                SelectedCells[1] = -1;

                NumSelectedCells = 0;
                SuccessfulMatch = false;
            }
            else if (UnsuccessfulMatch == true)
            {
                hack_curtain_time += elapsed.Milliseconds;

                if (hack_curtain_time >= CurtainDuration)
                {
                    hack_curtain_time = 0;
                    UnsuccessfulMatch = false;

                    // Set the selected cells as unselected since they failed to match.
                    CellInfos[SelectedCells[0]].State = CellState.Deselected;
                    CellInfos[SelectedCells[1]].State = CellState.Deselected;

                    SelectedCells[0] = -1;
                    SelectedCells[1] = -1;
                    NumSelectedCells = 0;
                }
            }
        }

        /// <summary>
        /// Finalizes scoring: TrueScore adds 250 per whole second or per try left, times the final
        /// streak (at least 1). It then reads the stored record, submits the score, and tells the
        /// lost-game state whether it set a record. Example: 12.7 s left with streak 3 adds 12 ×
        /// 250 × 3 = 9000.
        /// </summary>
        private void AssignHighScore()
        {
            EndScore = TotalScore.ToString();
            TrueScore = TotalScore;

            Int32 CheckTimeRemaining = 0;
            if (GameType == GameMode.TimeAttack)
            {
                CheckTimeRemaining = MathHelper.Max(0, TimeLeft / 1000);
                CheckTimeRemaining *= 250;
            }
            else
            {
                CheckTimeRemaining = NumMissesLeft * 250;
            }
            TrueScore += (uint)(CheckTimeRemaining * MathHelper.Max(1, NumConsecutiveMatches));

            String PlayerGT = "Default";
            ControllerManager controller = ControllerManager.Instance;
            // The name comes from the last active player with a signed-in gamer, or "Default" if
            // there is none.
            for (int i = 0; i < controller.ActivePlayerIndices.Count; ++i)
            {
                PlayerIndex player = controller.ActivePlayerIndices[i];

                SignedInGamer gamer = Gamer.SignedInGamers[player];

                if (gamer != null)
                    PlayerGT = gamer.Gamertag;
            }

            HighScore hs = ((MatchemGame)game).HighScoreManager.GetHighScoreData(stageManager.CurrentStageName, GameType);

            PlayerGamerTag = PlayerGT;

            if (hs != null)
            {
                ExistingGamerTag = hs.Scores[(Int32)GameType].GamerTag;
                ExistingScore = hs.Scores[(Int32)GameType].ScoreString;
            }
            else
            {
                ExistingGamerTag = "Default";
                ExistingScore = "0";
            }

            // A run counts as beating the stage only if it ended with time or tries left, which
            // happens when the last chapter is cleared.
            Boolean IsThisBeater = false;

            if (GameType == GameMode.TimeAttack)
            {
                if (TimeLeft > 0)
                {
                    IsThisBeater = true;
                }
            }
            else
            {
                if (NumMissesLeft > 0)
                {
                    IsThisBeater = true;
                }
            }

            // Check against all the local scores
            bool NewRecord = ((MatchemGame)game).HighScoreManager.Add(stageManager.CurrentStageName, GameType, TrueScore, PlayerGT, IsThisBeater);

            ((MatchemGame)game).StateLost.NewRecord = NewRecord;
        }

        #region Time Strings
        /// <summary>
        /// Draws MM:SS at 0.8 scale with a fixed digit advance. The colon advances only half a
        /// digit width. Minutes are split into tens and ones.
        /// </summary>
        public void DrawTimeLeft(Int32 LastMin, Int32 LastSec, ref Vector2 timer_pos, ref Color white, ref Vector2 ZeroVec)
        {
            Vector2 location = Vector2.Zero;

            location.X = timer_pos.X;
            location.Y = timer_pos.Y;

            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref location, ScoreFont, ref white, global::Matchem.Settings.Strings.ONEDIGIT[LastMin / 10], 0.8f, 0.0f, ref ZeroVec);
            location.X += ScoreFontDigitSize.X;

            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref location, ScoreFont, ref white, Settings.Strings.ONEDIGIT[LastMin % 10], 0.8f, 0.0f, ref ZeroVec);
            location.X += ScoreFontDigitSize.X;

            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref location, ScoreFont, ref white, Settings.Strings.Colon, 0.8f, 0.0f, ref ZeroVec);
            location.X += ScoreFontDigitSize.X / 2;

            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref location, ScoreFont, ref white, Settings.Strings.ONEDIGIT[LastSec / 10], 0.8f, 0.0f, ref ZeroVec);
            location.X += ScoreFontDigitSize.X;

            Renderer.Instance.DrawText(Node2D.Layer.Middle, ref location, ScoreFont, ref white, Settings.Strings.ONEDIGIT[LastSec % 10], 0.8f, 0.0f, ref ZeroVec);
            location.X += ScoreFontDigitSize.X;
        }

        /// <summary>
        /// Draws the tries count right-aligned: the least significant digit goes three digit widths
        /// right of the start and each higher digit one width further left. Negative counts show 0.
        /// Example: 12 draws "2" at +3 widths and "1" at +2.
        /// </summary>
        public void DrawNumMissesLeft(Int32 NumMissesLeft, ref Vector2 timer_pos, ref Color white, ref Vector2 ZeroVec)
        {


            Vector2 location = Vector2.Zero;

            location.X = timer_pos.X + ScoreFontDigitSize.X * 3;
            location.Y = timer_pos.Y;
            Int32 Misses = Math.Max(NumMissesLeft, 0);


            if (Misses == 0)
            {
                Renderer.Instance.DrawText(Node2D.Layer.Middle, ref location, ScoreFont, ref white, Settings.Strings.ONEDIGIT[Misses % 10], 0.8f, 0.0f, ref ZeroVec);
                return;
            }
            while (Misses != 0)
            {
                Renderer.Instance.DrawText(Node2D.Layer.Middle, ref location, ScoreFont, ref white, Settings.Strings.ONEDIGIT[Misses % 10], 0.8f, 0.0f, ref ZeroVec);
                location.X -= ScoreFontDigitSize.X;
                Misses /= 10;
            }
        }

        /// <summary>
        /// Draws an unsigned number left to right using the scaled digit width. It peels off the
        /// leading digit by dividing by a power of ten. Example: 305 draws 3, then 0, then 5.
        /// </summary>
        public void DrawNumericalValue(ref Vector2 number_pos, UInt32 number, ref Color white, ref Vector2 rotationOrigin, float scale)
        {
            Vector2 location = Vector2.Zero;
            location.X = number_pos.X;
            location.Y = number_pos.Y;

            Int32 NumDigits = (Int32)Math.Log10(Math.Abs(number)) + 1;

            // Log10(0) is negative infinity, so zero is forced to one digit.
            if (number == 0)
            {
                NumDigits = 1;
            }

            Int32 number_backup = (Int32)number;
            while (NumDigits > 0)
            {
                Int32 factor = (Int32)Math.Pow(10.0, NumDigits - 1);

                Renderer.Instance.DrawText(Node2D.Layer.Middle, ref location, ScoreFont, ref white, Settings.Strings.ONEDIGIT[(number_backup / factor)], scale, 0.0f, ref rotationOrigin);
                location.X += ScoreFontDigitSize.X * scale;

                number_backup -= (number_backup / factor) * ((Int32)Math.Pow(10.0, NumDigits - 1));
                NumDigits--;
            }
        }

        #endregion

        #region BackGround Draw
        /// <summary>
        /// Top-left of the chapter flash overlay, set from cell 0 in StartNewChapter.
        /// </summary>
        private Vector2 GameAreaFlashPos;

        /// <summary>
        /// Remaining time of the current teddy pull frame.
        /// </summary>
        private Int32 MilliToNextTeddyFrame;
        private Sprite CurrentTeddySprite;

        /// <summary>
        /// Draws the background back to front: sky, moon, clouds, hills, grass, tint, moon glow, a
        /// ground flash during lightning, sliding fog, and the two swaying bushes on the foreground
        /// layer, with their flash overlays first during lightning.
        /// </summary>
        public void DrawBackground(Byte transparency, Node2D.Layer layer)
        {

            Renderer renderer = Renderer.Instance;

            Vector2 position = Vector2.Zero;

            // The shared tint's alpha is set to the requested transparency for every untinted
            // layer.
            notint.A = transparency;

            renderer.DrawSprite(layer, ref position, Sprites[(int)Sprite.Sky], ref notint, DrawGroup.Opaque);
            renderer.DrawSprite(layer, ref MoonPosition, Sprites[(int)Sprite.Moon], ref notint, DrawGroup.Transparent);

            // Clouds are drawn grouped by texture, walking the texture list backwards. Each
            // cloud's rectangle is refreshed from its floating-point position just before drawing.
            for (Int32 Index = CloudSprites.Length - 1; Index >= 0; Index--)
            {
                Texture2D sprite = CloudSprites[Index].Sprite;

                for (Int32 a = 0; a < MaxClouds; a++)
                {
                    if (Clouds[a].Sprite == sprite)
                    {
                        Clouds[a].DestRect.X = (Int32)Clouds[a].Position.X;
                        Clouds[a].DestRect.Y = (Int32)Clouds[a].Position.Y;
                        if (Clouds[a].bFlipped)
                            renderer.DrawSprite(layer, ref Clouds[a].DestRect, null, Clouds[a].Sprite, ref notint, SpriteEffects.FlipHorizontally, DrawGroup.Transparent);
                        else
                            renderer.DrawSprite(layer, ref Clouds[a].DestRect, Clouds[a].Sprite, ref notint, DrawGroup.Transparent);
                    }
                }
            }

            renderer.DrawSprite(layer, ref position, Sprites[(int)Sprite.BGLayerCombined], ref notint, DrawGroup.Transparent);
            renderer.DrawSprite(layer, ref position, Sprites[(int)Sprite.Grass], ref notint, DrawGroup.Transparent);
            renderer.DrawSprite(layer, ref position, Sprites[(int)Sprite.TintAfterGround], ref notint, DrawGroup.Transparent);

            renderer.DrawSprite(layer, ref GlowPosition, Sprites[(int)Sprite.MoonGlow], ref notint, DrawGroup.Transparent);

            if (ScreenFading.A > 0)
            {
                renderer.DrawSprite(Node2D.Layer.Background, ref GroundFlashPosition, Sprites[(int)Sprite.GroundFlash], ref ScreenFading, DrawGroup.Transparent);
            }

            // Fog is drawn into its animated rectangle, so the height shrink scales the texture
            // vertically.
            renderer.DrawSprite(layer, ref FogPosition, null, Sprites[(int)Sprite.Fog], ref notint, 0, ref position, DrawGroup.Transparent);



            // Both bushes rotate about their outer bottom corners. The right bush uses the
            // opposite angle so the two sway as mirror images.
            Single BushDrawRotation = MathHelper.ToRadians(BushRotation);

            if (ScreenFading.A > 0)
            {
                renderer.DrawSprite(Node2D.Layer.Foreground,
    ref BushLeftPosition, null, Sprites[(int)Sprite.BushLeftFlash], ref ScreenFading, BushDrawRotation, ref BushLeftOrigin, DrawGroup.Transparent);

                renderer.DrawSprite(Node2D.Layer.Foreground,
                    ref BushRightPosition, null, Sprites[(int)Sprite.BushRightFlash], ref ScreenFading, -BushDrawRotation, ref BushRightOrigin, DrawGroup.Transparent);
            }

            renderer.DrawSprite(Node2D.Layer.Foreground,
ref BushLeftPosition, null, Sprites[(int)Sprite.BushLeft], ref notint, BushDrawRotation, ref BushLeftOrigin, DrawGroup.Transparent);

            renderer.DrawSprite(Node2D.Layer.Foreground,
                       ref BushRightPosition, null, Sprites[(int)Sprite.BushRight], ref notint, -BushDrawRotation, ref BushRightOrigin, DrawGroup.Transparent);
        }
        #endregion
    }

}

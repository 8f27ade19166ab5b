/*
 * Holds one SoundEffect per FXClip value in an array indexed by the enum's integer value, and
 * plays them on request. The Load* methods fill the slots in groups (menu, credits, matching,
 * unmatching, ambient voices, in-game) through the game's content manager. A slot stays null until
 * its group's load method has run, so callers must load a group before playing, creating instances
 * from, or timing any of its clips. Play either fires a clip once and forgets it, or starts a
 * looping instance and hands it back to the caller to control.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Matchem
{
    public class SoundManager
    {
        /// <summary>
        /// Each First/Last pair names the two ends of one clip group: ambient voices, matching
        /// praise and unmatching jeers. Any caller that treats a pair as a range of FXClip values
        /// relies on the enum's declaration order between the two ends.
        /// </summary>
        public static readonly FXClip AvatarAmbientFirst= FXClip.WannaGoHome;
        public static readonly FXClip AvatarAmbientLast= FXClip.HelpMe2;
        public static readonly FXClip MatchingFirst = FXClip.WellDone;
        public static readonly FXClip MatchingLast = FXClip.SmellsLike;
        public static readonly FXClip UnmatchingFirst = FXClip.CanDoBetter;
        public static readonly FXClip UnmatchingLast = FXClip.WrongAgain;

        /// <summary>
        /// Used only to reach the game's ContentManager in the load methods.
        /// </summary>
        MatchemGame Game;

        /// <summary>
        /// Sized by FXClip.Count, so every FXClip value below Count has exactly one slot, addressed
        /// by casting the enum to int.
        /// </summary>
        SoundEffect[] FXClips = new SoundEffect[(int)FXClip.Count];

        int[] PlayingInstanceIndices = new int[(int)FXClip.Count];

        public SoundManager(MatchemGame game)
        {
            Game = game;
        }


        /// <summary>
        /// Loads the menu-navigation clips plus the fire sounds. StageFlip is loaded from the
        /// NextStage asset. Calling this again reassigns the same slots; ContentManager returns its
        /// cached asset for a name it has already loaded.
        /// </summary>
        public void LoadMenuSounds()
        {
            FXClips[(int)FXClip.MenuEnter] = Game.Content.Load<SoundEffect>(@"sound\MenuEnter");
            FXClips[(int)FXClip.MenuBack] = Game.Content.Load<SoundEffect>(@"sound\MenuBack");
            FXClips[(int)FXClip.MenuSelect] = Game.Content.Load<SoundEffect>(@"sound\MenuSelect");
            FXClips[(int)FXClip.MenuOptionSwitch] = Game.Content.Load<SoundEffect>(@"sound\MenuOptionSwitch");
            FXClips[(int)FXClip.FireCracking] = Game.Content.Load<SoundEffect>(@"sound\FireCracking");
            FXClips[(int)FXClip.StageFlip] = Game.Content.Load<SoundEffect>(@"sound\NextStage");
            FXClips[(int)FXClip.Flame] = Game.Content.Load<SoundEffect>(@"sound\Flame");

        }

        /// <summary>
        /// Loads the two clips used on the credits screen.
        /// </summary>
        public void LoadCreditSounds()
        {
            FXClips[(int)FXClip.Champion] = Game.Content.Load<SoundEffect>(@"sound\voice\champion");
            FXClips[(int)FXClip.EvilLaugh] = Game.Content.Load<SoundEffect>(@"sound\EvilDarkLaugh");
        }

        /// <summary>
        /// Loads the praise played on a match. SmellsLike comes from the ambient voice folder but
        /// belongs to this group, and it is the MatchingLast end of the group.
        /// </summary>
        public void LoadMatchingSounds()
        {
            FXClips[(int)FXClip.Amazing] = Game.Content.Load<SoundEffect>(@"sound\matching\amazing");
            FXClips[(int)FXClip.Booyeah] = Game.Content.Load<SoundEffect>(@"sound\matching\Booyeah");
            FXClips[(int)FXClip.TalkingAbout] = Game.Content.Load<SoundEffect>(@"sound\matching\TalkingAbout");
            FXClips[(int)FXClip.TimesTwo] = Game.Content.Load<SoundEffect>(@"sound\matching\TimesTwo");
            FXClips[(int)FXClip.WellDone] = Game.Content.Load<SoundEffect>(@"sound\matching\WellDone");
            FXClips[(int)FXClip.SmellsLike] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\SmellsLike");
        }

        /// <summary>
        /// Loads the jeers for a failed match. CanDoBetter and WrongAgain, the first and last
        /// loaded here, are the UnmatchingFirst and UnmatchingLast ends.
        /// </summary>
        public void LoadUnmatchingSounds()
        {
            FXClips[(int)FXClip.CanDoBetter] = Game.Content.Load<SoundEffect>(@"sound\unmatching\CanDoBetter");
            FXClips[(int)FXClip.Christmas] = Game.Content.Load<SoundEffect>(@"sound\unmatching\Christmas");
            FXClips[(int)FXClip.DontGetIt] = Game.Content.Load<SoundEffect>(@"sound\unmatching\DontGetIt");
            FXClips[(int)FXClip.Mistake] = Game.Content.Load<SoundEffect>(@"sound\unmatching\Mistake");
            FXClips[(int)FXClip.mmm] = Game.Content.Load<SoundEffect>(@"sound\unmatching\mmm");
            FXClips[(int)FXClip.No] = Game.Content.Load<SoundEffect>(@"sound\unmatching\No");
            FXClips[(int)FXClip.Wrong] = Game.Content.Load<SoundEffect>(@"sound\unmatching\Wrong");
            FXClips[(int)FXClip.WrongAgain] = Game.Content.Load<SoundEffect>(@"sound\unmatching\WrongAgain");
        }

        /// <summary>
        /// Loads every ambient voice line. WannaGoHome and HelpMe2, the first and last assignments,
        /// are the AvatarAmbientFirst and AvatarAmbientLast ends of the group.
        /// </summary>
        public void LoadAmbientVoices()
        {
            
            FXClips[(int)FXClip.WannaGoHome] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\wannagohome");
            FXClips[(int)FXClip.SickPeople] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\SickPeople");
            FXClips[(int)FXClip.BearTrap] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\BearTrap");
            FXClips[(int)FXClip.MyLeg] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\MyLeg");
            FXClips[(int)FXClip.IHaveWife] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\IHaveWife");
            FXClips[(int)FXClip.GetMeOuttaHere] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\GetMeOuttaHere");
            FXClips[(int)FXClip.OhGod] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\OhGod");
            FXClips[(int)FXClip.NotGay] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\NotGay");
            FXClips[(int)FXClip.FPleaseSaveMe] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FPleaseSaveMe");
            FXClips[(int)FXClip.FRatsAroundFirePlace] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FRatsAroundFirePlace");
            FXClips[(int)FXClip.FScream] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FScream");
            FXClips[(int)FXClip.FNails] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FNails");
            FXClips[(int)FXClip.FSoCramped] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FSoCramped");
            FXClips[(int)FXClip.FOldMan] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FOldMan");
            FXClips[(int)FXClip.FImTrapped] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FImTrapped");
            FXClips[(int)FXClip.FSomeonePlease] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FSomeonePlease");
            FXClips[(int)FXClip.FMTV] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FMTV");
            FXClips[(int)FXClip.FNotNellys] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FNotNellys");
            FXClips[(int)FXClip.FTwinSister] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FTwinSister");
            FXClips[(int)FXClip.FDusty] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\FDusty");
            FXClips[(int)FXClip.LetMeGoHome] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\LetMeGoHome");
            FXClips[(int)FXClip.AnybodyCanHearMe] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\AnybodyCanHearMe");
            FXClips[(int)FXClip.GetAwayFromMe] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\GetAwayFromMe");
            FXClips[(int)FXClip.ColdNWet] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\ColdNWet");
            FXClips[(int)FXClip.IllDouble] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\IllDouble");
            FXClips[(int)FXClip.IsThisLove] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\IsThisLove");
            FXClips[(int)FXClip.WhatsWrong] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\WhatsWrong");
            FXClips[(int)FXClip.SomebodyGetMeOuttaHere] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\SomebodyGetMeOuttaHere");
            FXClips[(int)FXClip.Hah] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\Hah");
            FXClips[(int)FXClip.Ronaldo] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\Ronaldo");
            FXClips[(int)FXClip.NoTalkLikeThat] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\NoTalkLikeThat");
            FXClips[(int)FXClip.YoullGetMeOut] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\YoullGetMeOut");
            FXClips[(int)FXClip.Unacceptable] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\Unacceptable");
            FXClips[(int)FXClip.Bathroom] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\Bathroom");
            FXClips[(int)FXClip.Fart] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\Fart");
            FXClips[(int)FXClip.HelpMe] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\HelpMe");
            FXClips[(int)FXClip.HelpMe2] = Game.Content.Load<SoundEffect>(@"sound\voice\ambient\HelpMe2");

        }

        /// <summary>
        /// Loads the clips used during play, such as chapter cleared, coin, warning and game over.
        /// </summary>
        public void LoadInGameSounds()
        {
            FXClips[(int)FXClip.ChapterCleared] = Game.Content.Load<SoundEffect>(@"sound\ChapterCleared");
            FXClips[(int)FXClip.Thunder] = Game.Content.Load<SoundEffect>(@"sound\Thunder");
            FXClips[(int)FXClip.Coin] = Game.Content.Load<SoundEffect>(@"sound\Coin");
            FXClips[(int)FXClip.MultiplierFail] = Game.Content.Load<SoundEffect>(@"sound\MultiplierFail");
            FXClips[(int)FXClip.Warning] = Game.Content.Load<SoundEffect>(@"sound\warning");
            FXClips[(int)FXClip.GameOver] = Game.Content.Load<SoundEffect>(@"sound\GameOver");
        }

        /// <summary>
        /// Plays a loaded clip at the given volume (0 to 1 for XNA). With loop set, it builds a
        /// dedicated instance, marks it looped and starts it, then returns that instance; the
        /// caller owns it and must stop it to end the loop. Without loop, the clip plays once and
        /// null is returned.
        /// </summary>
        public SoundEffectInstance Play(FXClip clip, bool loop, float volume)
        {
            // Stays null on the one-shot path, so callers get an instance back only when they
            // asked for a loop.
            SoundEffectInstance instance = null;

            int index = (int)clip;

            if (loop)
            {
                instance = FXClips[index].CreateInstance();

                instance.IsLooped = true;
                instance.Volume = volume;

                instance.Play();
            }
            else
            {
                // One-shot playback at neutral pitch and centre pan; XNA manages this voice
                // internally, so nothing is kept to stop it early.
                FXClips[index].Play(volume, 0, 0);
            }

            return instance;
        }

        /// <summary>
        /// Returns a fresh instance that is not started, so the caller can set volume, looping or
        /// pan before playing it. The clip's group must already be loaded.
        /// </summary>
        public SoundEffectInstance CreateSoundEffectInstance(FXClip clip)
        {
            SoundEffect effect = FXClips[(int)clip];
            return effect.CreateInstance();
        }

        /// <summary>
        /// Truncates the clip length to whole milliseconds; a 2.75 s clip gives 2750.
        /// </summary>
        public int GetDuration(FXClip clip)
        {
            return (int)FXClips[(int)clip].Duration.TotalMilliseconds;
        }
    }
}

// Stand-in for Xbox LIVE gamer services (Microsoft.Xna.Framework.GamerServices), which
// MonoGame does not have: local profiles signed in on this PC, with their presence, and the
// guide. The game is never bought here: Guide.IsTrialMode answers true, and only a test's own
// call may change it.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        AtMenu,
        GameOver,
        WonTheGame,
        PlayingMinigame,
        TimeAttack,
        WatchingCredits,
    }

    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public sealed class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPresence Presence { get; } = new GamerPresence();
        public AvatarDescription Avatar { get; private set; }

        /// <summary>The profiles signed in here stand for LIVE profiles.</summary>
        public bool IsSignedInToLive
        {
            get { return true; }
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>Signs a local profile in on the given pad, as the Xbox guide would.</summary>
        public static SignedInGamer SignIn(PlayerIndex player_index, string gamer_tag)
        {
            SignedInGamer gamer = new SignedInGamer { PlayerIndex = player_index, Gamertag = gamer_tag, Avatar = AvatarDescription.CreateRandom() };
            SignedInGamers.Set(player_index, gamer);
            SignedIn?.Invoke(null, new SignedInEventArgs(gamer));
            return gamer;
        }

        public void SignOut()
        {
            SignedInGamers.Set(PlayerIndex, null);
            SignedOut?.Invoke(null, new SignedOutEventArgs(this));
        }
    }

    public static class Guide
    {
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>The guide's panes close as soon as they have done their work.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>Signs a local profile in on each connected pad that has none, up to pane_count.</summary>
        public static void ShowSignIn(int pane_count, bool online_only)
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four && pane_count > 0; ++i)
            {
                if (Gamer.SignedInGamers[i] == null && Input.GamePad.GetState(i).IsConnected)
                {
                    SignedInGamer.SignIn(i, "Player " + ((int)i + 1));
                    --pane_count;
                }
            }
        }

        /// <summary>There is nothing to buy on this PC: the game stays unpaid.</summary>
        public static void ShowMarketplace(PlayerIndex player_index)
        {
        }
    }

    public sealed class SignedInGamerCollection
    {
        readonly Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        public SignedInGamer this[PlayerIndex index]
        {
            get { SignedInGamer gamer; gamers.TryGetValue(index, out gamer); return gamer; }
        }

        internal void Set(PlayerIndex index, SignedInGamer gamer)
        {
            if (gamer == null)
                gamers.Remove(index);
            else
                gamers[index] = gamer;
        }
    }

    public sealed class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public sealed class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }
}

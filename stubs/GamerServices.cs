// Stand-in for Xbox LIVE gamer services (Microsoft.Xna.Framework.GamerServices), which
// MonoGame does not have: local profiles signed in on this PC, with their presence.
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
        public string GamerTag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public sealed class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPresence Presence { get; } = new GamerPresence();

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>Signs a local profile in on the given pad, as the Xbox guide would.</summary>
        public static SignedInGamer SignIn(PlayerIndex player_index, string gamer_tag)
        {
            SignedInGamer gamer = new SignedInGamer { PlayerIndex = player_index, GamerTag = gamer_tag };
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

    public sealed class SignedInGamerCollection
    {
        readonly Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        public SignedInGamer this[PlayerIndex index]
        {
            get { SignedInGamer gamer; gamers.TryGetValue(index, out gamer); return gamer; }
        }

        public int Count
        {
            get { return gamers.Count; }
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

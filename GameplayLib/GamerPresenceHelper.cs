/*
 * Sets the presence mode for the signed-in gamer behind each active controller index.
 */
using Microsoft.Xna.Framework.GamerServices;
using ControllerLib;

namespace GameplayLib
{
    public static class GamerPresenceHelper
    {
        public static void ChangePresenceMode( GamerPresenceMode mode )
        {
            ControllerManager cm_instance = ControllerManager.Instance;
            for ( int i = 0; i < cm_instance.ActivePlayerIndices.Count; ++i )
            {
                Microsoft.Xna.Framework.PlayerIndex player_index = cm_instance.ActivePlayerIndices[ i ];
                SignedInGamer player_gamer = SignedInGamer.SignedInGamers[ player_index ];
                // Indices with no signed-in gamer are skipped.
                if ( null != player_gamer )
                {
                    player_gamer.Presence.PresenceMode = mode;
                }
            }
        }
    }
}

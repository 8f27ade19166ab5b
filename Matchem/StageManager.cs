/*
 * Loads stage content through its own ContentManager rooted at Content\stages, so that only one
 * stage's assets are kept loaded at a time. A request for a different stage name first unloads
 * everything this manager loaded. A repeated request for the same name goes back through the same
 * manager, which returns its cached asset. After each load, every raw avatar byte entry is rebuilt
 * into an AvatarDescription on the returned stage.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using GameplayLib;
using ControllerLib;
using RenderLib;
using AssetLib;
using Microsoft.Xna.Framework.Content;

using ComponentLib;
using MatchemRuntimeData;
#endregion

namespace Matchem
{
    internal sealed class StageManager
    {
        ContentManager contentManager;
        Stage<Texture2D, SoundEffect> stageData;
        internal string CurrentStageName;

        public StageManager(GameServiceContainer service)
        {
            // A separate ContentManager lets Unload drop stage assets without touching anything
            // loaded by the game's main Content manager.
            contentManager = new ContentManager(service, @"Content\stages");
        }

        public Stage<Texture2D, SoundEffect> getStageData(string stageName)
        {
            if (CurrentStageName != stageName)
            {
                unloadCurrentStageData();
            }

            this.CurrentStageName = stageName;

            stageData = this.contentManager.Load<Stage<Texture2D, SoundEffect>>(stageName);

            int avatarCount = stageData.AvatarBytes.Count;
            // When AvatarBytes is empty, AvatarDescriptions is left as the loaded asset had it.
            if (avatarCount > 0)
            {
                stageData.AvatarDescriptions = new AvatarDescription[avatarCount];
                for (int i = 0; i < stageData.AvatarBytes.Count; i += 1)
                {
                    stageData.AvatarDescriptions[i] = new AvatarDescription(stageData.AvatarBytes[i]);
                }
            }
            
            return stageData;
        }

        public void unloadCurrentStageData()
        {
            this.stageData = null;
            this.contentManager.Unload();
            this.CurrentStageName = null;
        }

    }

}

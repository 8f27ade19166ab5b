/*
 * Turns stage data read from XML into content the game loads. StageListProcessor maps each
 * StageSource to a StageDescriptionContent and compiles its thumbnail image. StagePackProcessor
 * does the same for a pack's sprites and curtain sound, and passes the avatar bytes through as
 * they are. Build.Texture is the step both processors share for compiling a named image. The
 * runtime-type attributes and the two writers make the output read back as the game's own generic
 * types: Difficulty is stored as an int, and the sprite array as its length followed by each
 * texture.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Audio;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace MatchemPipeline
{
    // Build-time twins of MatchemRuntimeData's types: the XML sources name their images and
    // sounds by file, the processors build those in, and the .xnb loads as the game's types.

    public enum Difficulty
    {
        Easy,
        Normal,
        Hard
    }

    /// <summary>A stage in stages.xml.</summary>
    public class StageSource
    {
        public string Name;
        public Difficulty Difficulty;
        public int BeatTimeInMilli;
        public int NumberOfChances;
        /// <summary>
        /// Starts at Vector4.One, while the matching field of StageDescriptionContent has no
        /// initial value.
        /// </summary>
        public Vector4 ThemeColour = Vector4.One;
        public string PackName;
        public string ThumbNail;
        public bool FreeContent;
    }

    /// <summary>A stage pack (one per PackName): its avatars, theme sprites and curtain sound.</summary>
    public class StagePackSource
    {
        public List<byte[]> AvatarBytes = new List<byte[]>();
        public string[] Sprites;
        public string CurtainOpenSound;
    }

    /// <summary>
    /// The runtime type is StageDescription with Texture2D as its one type argument, so the
    /// Texture2DContent thumbnail loads as a Texture2D; these fields have to line up with that
    /// type's fields for the reflective reader.
    /// </summary>
    [ContentSerializerRuntimeType("MatchemRuntimeData.StageDescription`1[[Microsoft.Xna.Framework.Graphics.Texture2D, MonoGame.Framework]], Matchem")]
    public class StageDescriptionContent
    {
        public string Name;
        public Difficulty Difficulty;
        public int BeatTimeInMilli;
        public int NumberOfChances;
        public Vector4 ThemeColour;
        public string PackName;
        public Texture2DContent ThumbNail;
        public bool FreeContent;
    }

    /// <summary>
    /// Same pattern with two type arguments: sprites load as Texture2D and the curtain sound as
    /// SoundEffect.
    /// </summary>
    [ContentSerializerRuntimeType("MatchemRuntimeData.Stage`2[[Microsoft.Xna.Framework.Graphics.Texture2D, MonoGame.Framework],[Microsoft.Xna.Framework.Audio.SoundEffect, MonoGame.Framework]], Matchem")]
    public class StageContent
    {
        public List<byte[]> AvatarBytes;
        public Texture2DContent[] Sprites;
        public SoundEffectContent CurtainOpenSound;
    }

    [ContentTypeWriter]
    public class DifficultyWriter : ContentTypeWriter<Difficulty>
    {
        protected override void Write(ContentWriter output, Difficulty value)
        {
            // Written as the underlying int, so Hard becomes 2; the EnumReader named below turns
            // it back, and both enums must keep the same member order.
            output.Write((int)value);
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "MatchemRuntimeData.Difficulty, Matchem";
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Content.EnumReader`1[[MatchemRuntimeData.Difficulty, Matchem]]";
        }
    }

    /// <summary>Writes the theme sprites as the Texture2D[] the game reads.</summary>
    [ContentTypeWriter]
    public class SpritesWriter : ContentTypeWriter<Texture2DContent[]>
    {
        protected override void Write(ContentWriter output, Texture2DContent[] value)
        {
            // The count comes first so ArrayReader knows how many elements follow; each sprite is
            // then written as an object of its own type.
            output.Write(value.Length);
            foreach (Texture2DContent sprite in value)
                output.WriteObject(sprite);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Content.ArrayReader`1[[Microsoft.Xna.Framework.Graphics.Texture2D, MonoGame.Framework]]";
        }
    }

    static class Build
    {
        public static Texture2DContent Texture(string file, ContentProcessorContext context)
        {
            // ExternalReference resolves the file relative to the XML being processed. The result
            // is cast to Texture2DContent, and the cast throws if TextureProcessor returns another
            // kind of texture.
            return (Texture2DContent)context.BuildAndLoadAsset<TextureContent, TextureContent>(
                new ExternalReference<TextureContent>(file, context.SourceIdentity), "TextureProcessor");
        }
    }

    [ContentProcessor(DisplayName = "Matchem Stage List")]
    public class StageListProcessor : ContentProcessor<StageSource[], List<StageDescriptionContent>>
    {
        public override List<StageDescriptionContent> Process(StageSource[] input, ContentProcessorContext context)
        {
            List<StageDescriptionContent> stages = new List<StageDescriptionContent>();
            // Yields one description per source, in input order; an empty array gives an empty
            // list.
            foreach (StageSource source in input)
            {
                stages.Add(new StageDescriptionContent
                {
                    Name = source.Name,
                    Difficulty = source.Difficulty,
                    BeatTimeInMilli = source.BeatTimeInMilli,
                    NumberOfChances = source.NumberOfChances,
                    ThemeColour = source.ThemeColour,
                    PackName = source.PackName,
                    ThumbNail = Build.Texture(source.ThumbNail, context),
                    FreeContent = source.FreeContent,
                });
            }
            return stages;
        }
    }

    [ContentProcessor(DisplayName = "Matchem Stage Pack")]
    public class StagePackProcessor : ContentProcessor<StagePackSource, StageContent>
    {
        public override StageContent Process(StagePackSource input, ContentProcessorContext context)
        {
            // The avatar list is the same list object as the source's, not a copy.
            StageContent stage = new StageContent { AvatarBytes = input.AvatarBytes };
            stage.Sprites = new Texture2DContent[input.Sprites.Length];
            // Output index i holds the image named at source index i, so the sprite order set in
            // the XML is the order the game sees.
            for (int i = 0; i < input.Sprites.Length; ++i)
            {
                stage.Sprites[i] = Build.Texture(input.Sprites[i], context);
            }
            // Same relative lookup as the textures, compiled by SoundEffectProcessor.
            stage.CurtainOpenSound = context.BuildAndLoadAsset<AudioContent, SoundEffectContent>(
                new ExternalReference<AudioContent>(input.CurtainOpenSound, context.SourceIdentity), "SoundEffectProcessor");
            return stage;
        }
    }
}

/*
 * Writes options and high scores into a storage container, then reads them back through new
 * manager instances, as a later start of the game would. The constructor runs for each test and
 * points the storage root at a new folder under the temp path, so files never carry over between
 * tests. Both tests also check that a file of another version or with damaged contents is not
 * used, and that the next save writes over it.
 */
using System;
using System.IO;
using Matchem.Logic;
using Matchem.Settings;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Matchem.Tests
{
    /// <summary>Options and high scores written through the storage stand-in and read back on the next start.</summary>
    public class SavedDataTests
    {
        readonly StorageContainer container;

        public SavedDataTests()
        {
            StorageDevice.RootFolder = Path.Combine(Path.GetTempPath(), "matchem-tests", Guid.NewGuid().ToString());
            container = new StorageDevice().OpenContainer("Matchem");
        }

        [Fact]
        public void OptionsAreReadBackAndAFileOfAnotherVersionIsIgnored()
        {
            OptionsManager written = new OptionsManager(container);
            written.Options.GameMode = GameMode.Challenge;
            written.Options.MusicVolume = 20;
            written.Options.LightningEffect = false;
            written.Save();

            Options read = new OptionsManager(container).Options;
            Assert.Equal(GameMode.Challenge, read.GameMode);
            Assert.Equal(20, read.MusicVolume);
            Assert.False(read.LightningEffect);

            // Raising the static minor version makes the stored file count as another version, so
            // its values are ignored and the default music volume, 50, comes back. The finally
            // block lowers it again for the other tests.
            Options.MinorVersion++;
            try
            {
                Assert.Equal(50, new OptionsManager(container).Options.MusicVolume);
            }
            finally
            {
                Options.MinorVersion--;
            }

            // a damaged file gives the defaults, and the next save replaces it
            File.WriteAllBytes(Path.Combine(container.Path, "options"), new byte[] { 1 });
            // A file of one byte cannot be read as options, so the manager gives the defaults
            // instead of failing.
            OptionsManager damaged = new OptionsManager(container);
            Assert.Equal(50, damaged.Options.MusicVolume);
            damaged.Options.MusicVolume = 30;
            damaged.Save();
            Assert.Equal(30, new OptionsManager(container).Options.MusicVolume);
        }

        [Fact]
        public void HighScoresAreReadBackAndAFileOfAnotherVersionIsIgnored()
        {
            HighScoreManager written = new HighScoreManager(container, 3);
            Assert.True(written.Add("Graveyard", GameMode.Challenge, 1200, "Player 1", true));

            HighScore read = new HighScoreManager(container, 3).GetHighScoreData("Graveyard", GameMode.Challenge);
            Assert.Equal(1200u, read.Scores[(int)GameMode.Challenge].Score);
            Assert.Equal("Player 1", read.Scores[(int)GameMode.Challenge].GamerTag);
            // The true passed to Add comes back as a Completed value of 1.
            Assert.Equal(1, read.Scores[(int)GameMode.Challenge].Completed);

            // Only the first four bytes are overwritten, and that alone makes a new manager find
            // no data for the stage.
            using (BinaryWriter file = new BinaryWriter(File.Open(Path.Combine(container.Path, "highscores"), FileMode.Open)))
                file.Write(1);      // the major version of an older file
            Assert.Null(new HighScoreManager(container, 3).GetHighScoreData("Graveyard", GameMode.Challenge));

            // a damaged file is replaced by the next score
            File.WriteAllBytes(Path.Combine(container.Path, "highscores"), new byte[] { 1 });
            // Even with a damaged file, the score is accepted and the file rewritten, so a new
            // manager reads 5 back.
            Assert.True(new HighScoreManager(container, 3).Add("Graveyard", GameMode.Challenge, 5, "Player 1", false));
            Assert.Equal(5u, new HighScoreManager(container, 3).GetHighScoreData("Graveyard", GameMode.Challenge).Scores[(int)GameMode.Challenge].Score);
        }
    }
}

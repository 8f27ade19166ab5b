/*
 * Keeps the best score per stage and game mode in memory, keyed by stage name, and mirrors them to
 * a binary "highscores" file in an XNA storage container. The constructor builds the file path
 * only if the container's device is connected, then loads. Save rewrites the whole file each time.
 * Add creates a stage entry on first use, records wins and higher scores, and saves whenever it
 * changed something. File exceptions are swallowed, so a missing, mismatched or unreadable file
 * leaves the list empty or partly filled.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.IO;
using Microsoft.Xna.Framework.Storage;

#endregion


namespace Matchem.Logic
{
    public class HighScoreManager
    {
        /// <summary>
        /// Add cuts gamer tags to this many characters before storing them.
        /// </summary>
        public static readonly int MaxNameLength = 19;

        /// <summary>
        /// Written at the head of the file. Load reads the rest only when both numbers match these
        /// exactly, otherwise the file's contents are ignored and replaced on the next Save.
        /// </summary>
        private const int MajorFileVersion = 2;
        private const int MinorFileVersion = 1;

        /// <summary>
        /// Each key equals the StageName of the HighScore stored under it.
        /// </summary>
        private Dictionary<string, HighScore> HighScoreList;

        /// <summary>
        /// Set only when the storage device is connected at construction. Save and Load check that
        /// connection again before opening the file.
        /// </summary>
        private string HighScoreFileName;
        internal StorageContainer Storage; //XNA Save container

        public HighScoreManager(StorageContainer storage, int numStages)
        {
            Storage = storage;

            HighScoreList = new Dictionary<string, HighScore>(numStages);

            bool IsConnected = (this.Storage != null && this.Storage.StorageDevice.IsConnected);
            if (IsConnected)
            {
                HighScoreFileName = Path.Combine(this.Storage.Path, "highscores");
            }
            // Runs after the path is set, so an existing file is read when the device is
            // connected.
            Load();
        }

        public void Save()
        {
            if (Storage != null && Storage.StorageDevice.IsConnected)
            {
                try
                {
                    using Stream stream = File.Open(HighScoreFileName, FileMode.Create);
                    BinaryWriter _out = new BinaryWriter(stream);

                    // Layout: major, minor, stage count, then for each stage its name followed by
                    // one block per game mode (score, completed flag, six reserved ints, score
                    // text, gamer tag). Load reads the same fields in the same order and types.
                    _out.Write(MajorFileVersion);
                    _out.Write(MinorFileVersion);
                    _out.Write(HighScoreList.Count);

                    foreach (HighScore h in HighScoreList.Values)
                    {
                        _out.Write(h.StageName);


                        // Every stage stores exactly GameMode.Count blocks, so the file layout
                        // depends on that count and Load reads back the same number.
                        for (int i = 0; i < (int)GameMode.Count; ++i)
                        {
                            _out.Write(h.Scores[i].Score);
                            _out.Write(h.Scores[i].Completed);

                            _out.Write(h.Scores[i].Reserved0);
                            _out.Write(h.Scores[i].Reserved1);
                            _out.Write(h.Scores[i].Reserved2);
                            _out.Write(h.Scores[i].Reserved3);
                            _out.Write(h.Scores[i].Reserved4);
                            _out.Write(h.Scores[i].Reserved5);

                            _out.Write(h.Scores[i].ScoreString);
                            _out.Write(h.Scores[i].GamerTag);
                        }
                    }


                    _out.Close();
                    stream.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private void Load()
        {
            if (Storage != null && this.Storage.StorageDevice.IsConnected)
            {
                try
                {
                    if (File.Exists(HighScoreFileName))
                    {
                        using Stream stream = File.Open(HighScoreFileName, FileMode.Open);
                        BinaryReader _in = new BinaryReader(stream);

                        int major = _in.ReadInt32();
                        int minor = _in.ReadInt32();


                        // By default, we won't read anything in. The old file will be discarded.
                        if (major == MajorFileVersion && minor == MinorFileVersion)
                        {
                            // Tells the loop how many stage records follow, as written by Save.
                            int size = _in.ReadInt32();

                            for (int i = 0; i < size; ++i)
                            {
                                HighScore h = new HighScore();
                                h.StageName = _in.ReadString();
                                for (int g = 0; g < (int)GameMode.Count; ++g)
                                {
                                    h.Scores[g].Score = _in.ReadUInt32();
                                    h.Scores[g].Completed = _in.ReadInt32();

                                    h.Scores[g].Reserved0 = _in.ReadInt32();
                                    h.Scores[g].Reserved1 = _in.ReadInt32();
                                    h.Scores[g].Reserved2 = _in.ReadInt32();
                                    h.Scores[g].Reserved3 = _in.ReadInt32();
                                    h.Scores[g].Reserved4 = _in.ReadInt32();
                                    h.Scores[g].Reserved5 = _in.ReadInt32();

                                    h.Scores[g].ScoreString = _in.ReadString();
                                    h.Scores[g].GamerTag = _in.ReadString();
                                }
                                // A stage name appearing twice makes Add throw. The catch then
                                // ends loading, keeping only the stages read before it.
                                HighScoreList.Add(h.StageName, h);
                            }
                        }
                        _in.Close();
                        stream.Close();
                    }
                }
                catch (Exception)
                {
                    /// Read-only?
                }
            }
        }

        /// <summary>
        /// Returns true only when score strictly beats the stored score for that stage and mode.
        /// With 500 stored, a new 500 returns false and is saved only if won is set. A win sets
        /// Completed to 1, and nothing here clears it again.
        /// </summary>
        internal bool Add(string stageName, GameMode gameMode, uint score, string name, bool won)
        {
            bool success = false;

            if (HighScoreList.ContainsKey(stageName) == false)
            {
                HighScore h = new HighScore();

                h.StageName = stageName;
                for (int i = 0; i < (int)GameMode.Count; ++i)
                {
                    // A new stage starts every mode with empty score text and the placeholder tag
                    // until a score is recorded for it.
                    h.Scores[i].ScoreString = "";
                    h.Scores[i].GamerTag = "Not Set";
                }

                HighScoreList.Add(h.StageName, h);
            }

            HighScore tmp = HighScoreList[stageName];

            int mode = (int)gameMode;
            bool save = false;

            if (won)
            {
                tmp.Scores[mode].Completed = 1;
                save = true;
            }

            if (score > tmp.Scores[mode].Score)
            {
                success = true;
                tmp.Scores[mode].Score = score;
                tmp.Scores[mode].ScoreString = score.ToString();
                // A 25-character name is stored as its first 19 characters. Shorter names are kept
                // whole.
                tmp.Scores[mode].GamerTag = name.Length > HighScoreManager.MaxNameLength ? name.Substring(0, HighScoreManager.MaxNameLength) : name;
                save = true;
            }


            // A single Save covers a win and a new score together.
            if (save)
            {
                Save();
            }


            return success;
        }

        /// <summary>
        /// Get a high score stored for a stage and game mode
        /// </summary>
        /// <param name="stageName">Stage name</param>
        /// <param name="gameMode">Game mode for the stage</param>
        /// <returns>The high score listing, or null if the stage has none</returns>
        internal HighScore GetHighScoreData(string stageName, GameMode gameMode)
        {
            // The lookup is by stage name only, and the returned record holds the scores for every
            // game mode.
            HighScore retVal = null;

            if (HighScoreList.ContainsKey(stageName))
            {
                retVal = HighScoreList[stageName];
            }

            return retVal;
        }
    } /// End-class HighScoreManager
}

/*
 * Holds the player's settings (game mode, three volume levels, a lightning toggle and reserved
 * integers) and stores them in a binary "options" file in an XNA storage container. OptionsManager
 * reads the file in its constructor, but only when the device is connected, the file exists and
 * both version numbers match exactly. Save rewrites the whole file in the same field order. Any
 * I/O error is swallowed, so fields not read keep their defaults.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.IO;
using Microsoft.Xna.Framework.Storage;

using Matchem.Logic;
using RenderLib;
using AssetLib;

#endregion


namespace Matchem.Settings
{
    /// <summary>
    /// Holds our music/audio volume levels.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// Verion numbers:  Major = new features, Minor = new options, but backwards compatible.
        /// </summary>
        public static int MajorVersion = 3;
        /// <summary>
        /// Load compares both numbers for exact equality, so a file with any other minor number is
        /// ignored.
        /// </summary>
        public static int MinorVersion = 1;

        /// <summary>
        /// Stored in the file as its integer value.
        /// </summary>
        public GameMode GameMode;

        /// <summary>
        /// Defaults that stay in effect when no matching file is read.
        /// </summary>
        public int MusicVolume = 50;
        public int SoundVolume = 50;
        public int VoiceVolume = 50;

        public bool LightningEffect = true;

        /// reserved for future use just in case.
        public int Reserved0 = 0;
        /// <summary>
        /// These are written and read back unchanged, holding fixed slots at the end of the file.
        /// </summary>
        public int Reserved1 = 0;
        public int Reserved2 = 0;
        public int Reserved3 = 0;
        public int Reserved4 = 0;
        public int Reserved5 = 0;
        public int Reserved6 = 0;
        /// end of reserved.
    };

    public class OptionsManager
    {

        /// <summary>
        /// Set only when the device is connected during construction. Save relies on that same
        /// check before using it.
        /// </summary>
        private string FULLPATH;
        public Options Options = new Options();
        public StorageContainer Storage;

        public OptionsManager(StorageContainer storage)
        {
            Storage = storage;
            if (Storage != null && Storage.StorageDevice.IsConnected)
            {
                FULLPATH = Path.Combine(Storage.Path, "options");
                try
                {
                    if (File.Exists(FULLPATH))
                    {
                        using Stream stream = File.Open(FULLPATH, FileMode.Open);
                        BinaryReader _in = new BinaryReader(stream);

                            // Layout: major, minor, game mode, music, sound and voice volumes as
                            // ints, the lightning flag as one byte, then seven reserved ints. Save
                            // writes exactly this order.
                            int major		= _in.ReadInt32();
                            int minor		= _in.ReadInt32();

                            // By default, we won't read anything in. The old file will be discarded.
                            if (major == Options.MajorVersion && minor == Options.MinorVersion)
                            {
                                // The stored int is cast straight to GameMode.
                                Options.GameMode = (GameMode)_in.ReadInt32();
                                Options.MusicVolume = _in.ReadInt32();
                                Options.SoundVolume = _in.ReadInt32();
                                Options.VoiceVolume = _in.ReadInt32();
                                Options.LightningEffect = _in.ReadBoolean();

                                Options.Reserved0 = _in.ReadInt32();
                                Options.Reserved1 = _in.ReadInt32();
                                Options.Reserved2 = _in.ReadInt32();
                                Options.Reserved3 = _in.ReadInt32();
                                Options.Reserved4 = _in.ReadInt32();
                                Options.Reserved5 = _in.ReadInt32();
                                Options.Reserved6 = _in.ReadInt32();
                            }


                        _in.Close();
                        stream.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void Save()
        {
            if (Storage != null && Storage.StorageDevice.IsConnected)
            {
                try
                {
                    using Stream stream = File.Open(FULLPATH, FileMode.Create);
                    BinaryWriter _out = new BinaryWriter(stream);

                    // FileMode.Create truncates any existing file, so the file always holds only
                    // the current options.
                    _out.Write(Options.MajorVersion);
                    _out.Write(Options.MinorVersion);

                    _out.Write((int)Options.GameMode);
                    _out.Write(Options.MusicVolume);
                    _out.Write(Options.SoundVolume);
                    _out.Write(Options.VoiceVolume);
                    _out.Write(Options.LightningEffect);

                    _out.Write(Options.Reserved0);
                    _out.Write(Options.Reserved1);
                    _out.Write(Options.Reserved2);
                    _out.Write(Options.Reserved3);
                    _out.Write(Options.Reserved4);
                    _out.Write(Options.Reserved5);
                    _out.Write(Options.Reserved6);

                    _out.Close();
                    stream.Close();
                }
                catch (Exception)
                {
                    /// Read-only?
                }

            }
        }
    }
}

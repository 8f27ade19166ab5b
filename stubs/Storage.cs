// Stand-in for XNA 3.1 storage (Microsoft.Xna.Framework.Storage), which MonoGame does not
// have, and for the StorageDeviceManager game component that asks the player for a device:
// the one device is a folder on disk. Its root is a setting: the MATCHEM_STORAGE environment
// variable, or StorageDevice.RootFolder, else the user's local application data.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public static string RootFolder = Environment.GetEnvironmentVariable("MATCHEM_STORAGE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Matchem");

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string title_name)
        {
            string path = System.IO.Path.Combine(RootFolder, title_name);
            Directory.CreateDirectory(path);
            return new StorageContainer(this, path);
        }
    }

    public sealed class StorageContainer
    {
        internal StorageContainer(StorageDevice device, string path)
        {
            StorageDevice = device;
            Path = path;
        }

        public StorageDevice StorageDevice { get; private set; }
        public string Path { get; private set; }
    }

    public sealed class StorageDeviceEventArgs : EventArgs
    {
    }

    /// <summary>Asks for a storage device; the answer (this PC's folder) comes on the next update, as the guide's would.</summary>
    public sealed class StorageDeviceManager : GameComponent
    {
        bool prompted;

        public StorageDeviceManager(Game game)
            : base(game)
        {
        }

        public StorageDevice Device { get; private set; }

        public event EventHandler DeviceSelected;
        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;

        public void PromptForDevice()
        {
            prompted = true;
        }

        public override void Update(GameTime game_time)
        {
            if (prompted)
            {
                prompted = false;
                Device = new StorageDevice();
                DeviceSelected?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

// Stand-in for XNA 3.1's storage. A device is a folder per pad: a container opened on it is
// <root>/<titleName>/Player<N>, where root is $XNA_SAVEDGAMES, else SavedGames in the user's
// home. The folder is created on open; the game does the file IO itself. Devices stay connected.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly PlayerIndex player;
        internal StorageDevice(PlayerIndex player) { this.player = player; }

        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("XNA_SAVEDGAMES");
            if (string.IsNullOrEmpty(root))
                root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SavedGames");
            string path = System.IO.Path.Combine(root, titleName, "Player" + ((int)player + 1));
            Directory.CreateDirectory(path);
            return new StorageContainer(this, path);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(StorageDevice device, string path) { StorageDevice = device; Path = path; }
        public StorageDevice StorageDevice { get; private set; }
        public string Path { get; private set; }
        public void Dispose() { }
    }

    public class StorageDeviceNotConnectedException : Exception { }
}

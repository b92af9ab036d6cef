// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have: a small
// working replacement on real files. There is one device, the local disk, and a container is a
// folder named after it under the user's data folder ($XDG_DATA_HOME, else ~/.local/share).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>
        /// There is nothing to choose from, so the selector completes at once with the local disk.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), displayName);
            Directory.CreateDirectory(folder);
            return complete(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        private static IAsyncResult complete<T>(T value, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>(state);
            source.SetResult(value);
            if (callback != null)
            {
                callback(source.Task);
            }
            return source.Task;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string m_folder;

        internal StorageContainer(string folder)
        {
            m_folder = folder;
        }

        /// <summary>
        /// FileMode.Open on a missing file throws FileNotFoundException.
        /// </summary>
        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(m_folder, file), mode);
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for Xam.Plugin.Media: PickPhotoAsync returns the newest image in the gallery folder (the user's
// Pictures folder), or null, as a cancelled pick does, when there is none.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions { }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> current = new Lazy<IMedia>(() => new GalleryMedia());

        public static IMedia Current => current.Value;
    }

    class GalleryMedia : IMedia
    {
        static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png" };

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// The options and the token are ignored and no picker is shown, whereas the plugin lets
        /// the user choose and applies options such as resizing.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
        {
            var gallery = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify);
            var newest = Directory.Exists(gallery)
                ? new DirectoryInfo(gallery).GetFiles().Where(f => imageExtensions.Contains(f.Extension.ToLowerInvariant()))
                    .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
                : null;
            return Task.FromResult(newest == null ? null : new MediaFile(newest.FullName));
        }
    }
}

// Stand-in of File Browser PRO (crosstales): Crosstales.FB.FileBrowser and the CTToTexture extension.
// A desktop without a dialog: every pick is cancelled unless the stand-in-only FileBrowser.NextPaths was set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Crosstales
{
    public static class ExtensionMethods
    {
        /// <summary>Loads the image bytes into the given texture, or into a new one when it is null.</summary>
        public static Texture2D CTToTexture(this byte[] data, Texture2D texture = null)
        {
            texture ??= new Texture2D(2, 2);
            if (data != null) texture.LoadImage(data);
            return texture;
        }
    }
}

namespace Crosstales.FB
{
    /// <summary>Listeners get: selected, the single chosen path (or the first), all chosen paths.</summary>
    public class OpenFilesCompleteEvent
    {
        private readonly List<Action<bool, string, string[]>> listeners = new();

        public void AddListener(Action<bool, string, string[]> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(bool selected, string singleFile, string[] files)
        {
            foreach (var call in listeners.ToArray()) call(selected, singleFile, files);
        }
    }

    public class FileBrowser
    {
        private static FileBrowser instance;

        /// <summary>Stand-in only: the paths the next OpenSingleFile/OpenFiles answers with (then cleared).</summary>
        public static string[] NextPaths;

        public static FileBrowser Instance => instance ??= new FileBrowser();

        public bool canOpenMultipleFiles => true;
        public string[] CurrentOpenFiles { get; private set; } = new string[0];
        public byte[] CurrentOpenSingleFileData { get; private set; } = new byte[0];

        /// <summary>Raised on the next frame, so listeners added right after the Open* call hear it.</summary>
        public OpenFilesCompleteEvent OnOpenFilesCompleted { get; } = new OpenFilesCompleteEvent();

        public string OpenSingleFile(string title, string directory, string defaultName, params string[] extensions)
        {
            var paths = Take();
            Complete(paths.Length > 0 ? new[] { paths[0] } : paths);
            return CurrentOpenFiles.Length > 0 ? CurrentOpenFiles[0] : "";
        }

        public string[] OpenFiles(string title, string directory, string defaultName, params string[] extensions)
        {
            Complete(Take());
            return CurrentOpenFiles;
        }

        private static string[] Take()
        {
            var paths = (NextPaths ?? new string[0]).Where(p => !string.IsNullOrEmpty(p)).ToArray();
            NextPaths = null;
            return paths;
        }

        private void Complete(string[] paths)
        {
            CurrentOpenFiles = paths;
            var single = paths.Length > 0 ? paths[0] : "";
            CurrentOpenSingleFileData = File.Exists(single) ? File.ReadAllBytes(single) : new byte[0];
            UnityEngine.Engine.Post(() => OnOpenFilesCompleted.Invoke(paths.Length > 0, single, paths));
        }
    }
}

// Stand-in for Microsoft XNA Framework 3.1: content loading from the files under the root directory,
// with the extension of the type asked for.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal ContentManager() { RootDirectory = string.Empty; }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (loaded.TryGetValue(assetName, out asset)) return (T)asset;

            string sPath = Path.Combine(RootDirectory, assetName);
            if (typeof(T) == typeof(Texture2D)) sPath += ".png";
            else if (typeof(T) == typeof(SpriteFont)) sPath += ".spritefont";
            else if (typeof(T) == typeof(Effect)) sPath += ".fx";
            else if (typeof(T) == typeof(Video)) sPath += ".wmv";
            else throw new ContentLoadException("Error loading \"" + assetName + "\": no reader for " + typeof(T).Name + ".");

            if (!File.Exists(sPath)) throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");

            // Only a PNG's size, a font description and an effect's float names are read, and a
            // video comes back empty, where XNA loads the whole compiled asset.
            if (typeof(T) == typeof(Texture2D)) asset = Texture2D.FromPng(sPath);
            else if (typeof(T) == typeof(SpriteFont)) asset = new SpriteFont(sPath);
            else if (typeof(T) == typeof(Effect)) asset = Effect.FromFile(sPath);
            else asset = new Video();

            loaded[assetName] = asset;
            return (T)asset;
        }
    }
}

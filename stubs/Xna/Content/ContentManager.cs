// Stand-in for XNA 3.1's content pipeline. Load<T> maps '\' to '/' and looks for
// <program folder>/<RootDirectory>/<name>.xnb; a missing file throws ContentLoadException as XNA
// does. The files are blank placeholders, so every asset loads blank: textures 64x64, a Model
// without meshes, an Effect that hands out any parameter or technique, a SpriteFont with fixed
// metrics. Loaded assets are cached by name, as in XNA.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        internal ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal ContentManager() { RootDirectory = ""; }

        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            lock (loaded)
            {
                object asset;
                if (loaded.TryGetValue(name, out asset)) return (T)asset;
                string file = Path.Combine(AppContext.BaseDirectory, RootDirectory.Replace('\\', '/'), name + ".xnb");
                if (!File.Exists(file))
                    throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
                if (typeof(T) == typeof(Texture2D)) asset = new Texture2D(null, 64, 64);
                else if (typeof(T) == typeof(TextureCube)) asset = new TextureCube();
                else if (typeof(T) == typeof(Model)) asset = new Model();
                else if (typeof(T) == typeof(Effect)) asset = new Effect();
                else if (typeof(T) == typeof(SpriteFont)) asset = new SpriteFont();
                else throw new ContentLoadException("Error loading \"" + assetName + "\". No reader for " + typeof(T).Name + ".");
                loaded[name] = asset;
                return (T)asset;
            }
        }
    }
}

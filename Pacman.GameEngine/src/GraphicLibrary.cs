using System;
using System.Collections.Generic;
using System.Linq;
using SlimDX.Direct3D9;
using Pacman.DirectXFramework;
using System.IO;

namespace Pacman.GameEngine
{
    public class GraphicLibrary
    {
        protected Device _Device;
        protected string _LibrayRootDirectory;

        public Device Device
        {
            get { return _Device; }
            // Each setter reloads every texture, so changing the device, folder or extension
            // replaces the whole library.
            set { _Device = value; ReloadData(); }
        }
        public string LibraryRootDirectory
        {
            get { return _LibrayRootDirectory; }
            set { _LibrayRootDirectory = value; ReloadData(); }
        }

        public string GraphicFilesExtension
        {
            get { return _GraphicFilesExtension; }
            set { _GraphicFilesExtension = value; ReloadData(); }
        }

        private Dictionary<string, Texture> data = new Dictionary<string, Texture>();
        public Texture this[string name]
        {
            // A missing name returns null instead of throwing.
            get { if (data.ContainsKey(name)) return data[name]; else return null; }
            set { data[name] = value; }
        }
        public string[] Names { get { return data.Keys.ToArray(); } }
        protected string _GraphicFilesExtension = ".png";

        public GraphicLibrary() : this(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), Game.DefaultGraphicLibraryDirectoryName)) { }
        public GraphicLibrary(string librayRootDirectory) : this(null, librayRootDirectory) { }
        public GraphicLibrary(Device device) : this(device, Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), Game.DefaultGraphicLibraryDirectoryName)) { }
        /// <summary>
        /// Device is assigned last through its setter so the load runs after the root folder is
        /// set.
        /// </summary>
        public GraphicLibrary(Device device, string librayRootDirectory) { _LibrayRootDirectory = librayRootDirectory; Device = device; }

        protected void ReloadData()
        {
            // Old textures are disposed before any reload, and a null device leaves the library
            // empty.
            Clear();
            if (_Device == null)
                return;
            try
            {
                // CreateDirectory returns the existing folder or creates it; a folder that cannot
                // be read leaves the library empty or partly filled, and the error is reported.
                DirectoryInfo dir = Directory.CreateDirectory(_LibrayRootDirectory);
                LoadFromDir(dir);
            }
            catch (Exception ex) { Console.WriteLine("Couldn't load the graphic library from folder {0}.\nMESSAGE: {1}", _LibrayRootDirectory, ex.Message); }
        }

        private void LoadFromDir(DirectoryInfo dir)
        {
            foreach (DirectoryInfo d in dir.GetDirectories())
                LoadFromDir(d);

            // Textures are keyed by file name without extension, so equal names in subfolders
            // overwrite one another and the replaced texture is disposed; subfolders load before
            // the current folder, so its files take precedence. A file that cannot be loaded is
            // reported and skipped, and the others still load.
            foreach (FileInfo file in dir.GetFiles())
                if (file.Extension.Equals(_GraphicFilesExtension, StringComparison.OrdinalIgnoreCase))
                {
                    string name = Path.GetFileNameWithoutExtension(file.Name);
                    try
                    {
                        Texture texture = Texture.FromFile(_Device, file.FullName, -2, -2, 1, Usage.Dynamic, Format.A8R8G8B8, Pool.Default, Filter.Point, Filter.Point, 0);
                        if (data.ContainsKey(name)) data[name].Dispose();
                        data[name] = texture;
                    }
                    catch (Exception ex) { Console.WriteLine("Couldn't load the texture from file {0}.\nMESSAGE: {1}", file.FullName, ex.Message); }
                }
        }

        public bool ResourceExists(string name)
        {
            return data.ContainsKey(name);
        }

        /// <summary>
        /// Disposes every texture, so Texture references handed out earlier become unusable.
        /// </summary>
        public void Clear()
        {
            foreach (Texture t in data.Values)
                t.Dispose();
            data.Clear();
        }
    }
}

// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;

namespace TaleWorlds.Engine.GauntletUI
{
    public class GauntletLayer : ScreenLayer
    {
        public GauntletLayer(int localOrder, string categoryId = "GauntletLayer", bool shouldClear = false)
            : base(localOrder, categoryId)
        {
        }

        public List<GauntletMovie> Movies { get; } = new List<GauntletMovie>();

        // Loads GUI/Prefabs/<movieName>.xml from the first loaded module that has it; fails
        // when none has it.
        public IGauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            foreach (string folder in Utilities.ModuleFolders)
            {
                string path = Path.Combine(folder, "GUI", "Prefabs", movieName + ".xml");
                if (File.Exists(path))
                {
                    GauntletMovie movie = new GauntletMovie(movieName, dataSource, XDocument.Load(path));
                    Movies.Add(movie);
                    return movie;
                }
            }
            throw new FileNotFoundException("No loaded module has the movie " + movieName + ".");
        }

        public void ReleaseMovie(IGauntletMovie movie)
        {
            Movies.Remove((GauntletMovie)movie);
        }
    }

    // A loaded prefab bound to its view model: a reader shows the properties it binds and
    // calls the commands it names.
    public class GauntletMovie : IGauntletMovie
    {
        public GauntletMovie(string movieName, ViewModel dataSource, XDocument prefab)
        {
            MovieName = movieName;
            DataSource = dataSource;
            Prefab = prefab;
        }

        public string MovieName { get; }

        public ViewModel DataSource { get; }

        public XDocument Prefab { get; }
    }
}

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
    // calls the commands it names. A binding the view model lacks fails the load.
    public class GauntletMovie : IGauntletMovie
    {
        public GauntletMovie(string movieName, ViewModel dataSource, XDocument prefab)
        {
            MovieName = movieName;
            DataSource = dataSource;
            Prefab = prefab;
            Type type = dataSource.GetType();
            foreach (XAttribute attribute in prefab.Descendants().Attributes())
            {
                string value = attribute.Value;
                if (attribute.Name.LocalName.StartsWith("Command."))
                {
                    if (type.GetMethod(value, Type.EmptyTypes) == null)
                    {
                        throw new InvalidOperationException(movieName + " calls " + value + ", which " + type.Name + " lacks.");
                    }
                    Commands.Add(value);
                }
                else if (value.StartsWith("@") || value.StartsWith("{"))
                {
                    string name = value.Trim('@', '{', '}');
                    if (type.GetProperty(name) == null)
                    {
                        throw new InvalidOperationException(movieName + " binds " + name + ", which " + type.Name + " lacks.");
                    }
                    BoundProperties.Add(name);
                }
            }
        }

        public List<string> BoundProperties { get; } = new List<string>();

        public List<string> Commands { get; } = new List<string>();

        public string MovieName { get; }

        public ViewModel DataSource { get; }

        public XDocument Prefab { get; }
    }
}

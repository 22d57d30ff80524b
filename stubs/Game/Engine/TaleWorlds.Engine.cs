// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
    [Flags]
    public enum BodyFlags
    {
        None = 0,
        Disabled = 1,
        CommonFocusRayCastExcludeFlags = 2
    }

    // A placeholder scene entity: a name, tags, a frame and a parent; no mesh, no body.
    public class GameEntity
    {
        public GameEntity(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<string> Tags { get; } = new List<string>();

        public GameEntity Parent { get; set; }

        public Scene Scene { get; set; }

        public MatrixFrame Frame { get; set; } = MatrixFrame.Identity;

        public BodyFlags BodyFlag { get; set; }

        public bool IsVisible { get; private set; } = true;

        public uint? ContourColor { get; private set; }

        public Vec3 GlobalPosition => GetGlobalFrame().origin;

        public static GameEntity Instantiate(Scene scene, string prefabName, MatrixFrame frame)
        {
            GameEntity entity = new GameEntity(prefabName) { Frame = frame };
            scene.AddEntity(entity);
            return entity;
        }

        public MatrixFrame GetGlobalFrame()
        {
            return Parent == null ? Frame : Parent.GetGlobalFrame().TransformToParent(Frame);
        }

        public bool HasTag(string tag)
        {
            return Tags.Contains(tag);
        }

        public void SetLocalPosition(Vec3 position)
        {
            MatrixFrame frame = Frame;
            frame.origin = position;
            Frame = frame;
        }

        /// <summary>
        /// This stub only stores the colour and ignores alwaysVisible, whereas the engine uses that
        /// flag to decide whether the contour shows through other geometry.
        /// </summary>
        public void SetContourColor(uint? color, bool alwaysVisible = false)
        {
            ContourColor = color;
        }

        /// <summary>
        /// The entity is hidden at once and the interval is ignored, unlike the engine, which fades
        /// it out over that many seconds before any removal.
        /// </summary>
        public void FadeOut(float interval, bool isRemovingFromScene)
        {
            IsVisible = false;
            if (isRemovingFromScene)
            {
                Scene?.RemoveEntity(this);
            }
        }
    }

    // A placeholder scene: a list of entities. Engine scenes are not written, so a tag asked for
    // that no entity has gets a blank entity.
    public class Scene
    {
        public Scene(string name)
        {
            Name = name;
        }

        // The usable points a scene is made with, by scene name: each tag, how many agents can
        // use it and the name of the object it belongs to, if any (world data: scenes.xml).
        public static Dictionary<string, List<(string Tag, int Count, string Parent)>> UsablePoints { get; } = new Dictionary<string, List<(string Tag, int Count, string Parent)>>();

        public string Name { get; }

        public List<GameEntity> Entities { get; } = new List<GameEntity>();

        public Vec3 LastFinalRenderCameraPosition { get; set; }

        public MatrixFrame LastFinalRenderCameraFrame { get; set; } = MatrixFrame.Identity;

        public void AddEntity(GameEntity entity)
        {
            entity.Scene = this;
            Entities.Add(entity);
        }

        public void RemoveEntity(GameEntity entity)
        {
            Entities.Remove(entity);
            entity.Scene = null;
        }

        public void GetEntities(ref List<GameEntity> entities)
        {
            entities.AddRange(Entities);
        }

        public GameEntity FindEntityWithTag(string tag)
        {
            GameEntity entity = Entities.FirstOrDefault(e => e.HasTag(tag));
            if (entity == null)
            {
                entity = new GameEntity(tag);
                entity.Tags.Add(tag);
                AddEntity(entity);
            }
            return entity;
        }

        public bool RayCastForClosestEntityOrTerrain(Vec3 sourcePoint, Vec3 targetPoint, out float collisionDistance, float rayThickness = 0.01f, BodyFlags excludeBodyFlags = BodyFlags.None)
        {
            return RayCastForClosestEntityOrTerrain(sourcePoint, targetPoint, out collisionDistance, out GameEntity _, rayThickness, excludeBodyFlags);
        }

        // There is no terrain and entities have no bodies: a visible entity is hit when its
        // position lies within rayThickness of the segment.
        public bool RayCastForClosestEntityOrTerrain(Vec3 sourcePoint, Vec3 targetPoint, out float collisionDistance, out GameEntity collidedEntity, float rayThickness = 0.01f, BodyFlags excludeBodyFlags = BodyFlags.None)
        {
            collisionDistance = float.NaN;
            collidedEntity = null;
            Vec3 ray = targetPoint - sourcePoint;
            float length = ray.Length;
            if (length == 0f)
            {
                return false;
            }
            Vec3 direction = ray * (1f / length);
            foreach (GameEntity entity in Entities)
            {
                if (!entity.IsVisible || (entity.BodyFlag & excludeBodyFlags) != 0)
                {
                    continue;
                }
                Vec3 toEntity = entity.GlobalPosition - sourcePoint;
                float along = Vec3.DotProduct(toEntity, direction);
                if (along < 0f || along > length || (toEntity - direction * along).Length > rayThickness)
                {
                    continue;
                }
                if (collidedEntity == null || along < collisionDistance)
                {
                    collisionDistance = along;
                    collidedEntity = entity;
                }
            }
            return collidedEntity != null;
        }
    }

    // A sound with no audio: it keeps its name, position and whether it plays.
    public class SoundEvent
    {
        private static readonly List<string> _eventNames = new List<string>();

        private SoundEvent(string name, Scene scene)
        {
            Name = name;
            Scene = scene;
        }

        public string Name { get; }

        public Scene Scene { get; }

        public Vec3 Position { get; private set; }

        private bool _isPlaying;

        public static int GetEventIdFromString(string eventName)
        {
            int id = _eventNames.IndexOf(eventName);
            if (id < 0)
            {
                _eventNames.Add(eventName);
                id = _eventNames.Count - 1;
            }
            return id;
        }

        public static SoundEvent CreateEvent(int soundCodeId, Scene scene)
        {
            return new SoundEvent(_eventNames[soundCodeId], scene);
        }

        public void PlayInPosition(Vec3 position)
        {
            Position = position;
            Play();
        }

        public void Play()
        {
            _isPlaying = true;
        }

        public bool IsPlaying()
        {
            return _isPlaying;
        }

        public void Release()
        {
            _isPlaying = false;
        }
    }

    // Global sound parameters and a log of the one-shot sounds started.
    public static class SoundManager
    {
        public static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();

        public static readonly List<string> OneShotEvents = new List<string>();

        public static void SetGlobalParameter(string parameterName, float value)
        {
            GlobalParameters[parameterName] = value;
        }

        /// <summary>
        /// The position is ignored and only the event name is logged, while the engine plays the
        /// one-shot sound at that position.
        /// </summary>
        public static void StartOneShotEvent(string eventName, in Vec3 position)
        {
            OneShotEvents.Add(eventName);
        }
    }

    // The loaded modules: the host fills ModuleFolders (one Modules/<name> folder each).
    public static class Utilities
    {
        public static readonly List<string> ModuleFolders = new List<string>();

        public static string[] GetModulesNames()
        {
            return ModuleFolders.Select(folder => Path.GetFileName(Path.TrimEndingDirectorySeparator(folder))).ToArray();
        }
    }
}

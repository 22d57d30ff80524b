// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public abstract class GameType
    {
    }

    public class GameState
    {
    }

    public class Game
    {
        public Game(GameType gameType, MBObjectManager objectManager)
        {
            GameType = gameType;
            ObjectManager = objectManager;
            GameStateManager = new GameStateManager();
            Current = this;
        }

        public static Game Current { get; private set; }

        public GameType GameType { get; }

        public MBObjectManager ObjectManager { get; }

        public GameStateManager GameStateManager { get; }
    }

    public class GameStateManager
    {
        private readonly Stack<GameState> _states = new Stack<GameState>();

        public static GameStateManager Current => Game.Current?.GameStateManager;

        public GameState ActiveState => _states.Count > 0 ? _states.Peek() : null;

        /// <summary>
        /// Only pushes the state; the game's manager also activates the pushed state and
        /// deactivates the one below it, which never happens in this stub.
        /// </summary>
        public void PushState(GameState state)
        {
            _states.Push(state);
        }
    }

    public abstract class GameModel
    {
    }

    public interface IGameStarter
    {
    }

    public interface IDataStore
    {
        bool SyncData<T>(string key, ref T data);
    }

    public static class MBRandom
    {
        private static Random Random = new Random();

        // The host may seed it (the launcher's seed command) so that a run can be replayed.
        public static void SetSeed(int seed)
        {
            Random = new Random(seed);
        }

        public static float RandomFloat => (float)Random.NextDouble();

        public static float RandomFloatRanged(float min, float max)
        {
            return min + (max - min) * RandomFloat;
        }

        public static int RandomInt(int maxValue)
        {
            return Random.Next(maxValue);
        }

        public static int RandomInt(int minValue, int maxValue)
        {
            return Random.Next(minValue, maxValue);
        }

        public static int RoundRandomized(float value)
        {
            int floor = (int)Math.Floor(value);
            return RandomFloat < value - floor ? floor + 1 : floor;
        }

        public static T ChooseWeighted<T>(IReadOnlyList<(T, float)> weightList)
        {
            return ChooseWeighted(weightList, out _);
        }

        public static T ChooseWeighted<T>(IReadOnlyList<(T, float)> weightList, out int chosenIndex)
        {
            float total = 0f;
            foreach ((T, float) entry in weightList)
            {
                total += Math.Max(0f, entry.Item2);
            }
            float pick = RandomFloat * total;
            for (int i = 0; i < weightList.Count; i++)
            {
                float weight = Math.Max(0f, weightList[i].Item2);
                if (weight > 0f && pick < weight)
                {
                    chosenIndex = i;
                    return weightList[i].Item1;
                }
                pick -= weight;
            }
            chosenIndex = -1;
            return default(T);
        }
    }

    public static class MBInformationManager
    {
        public static string CurrentHint { get; private set; }

        public static List<TextObject> QuickInformations { get; } = new List<TextObject>();

        public static void ShowHint(string hint)
        {
            CurrentHint = hint;
        }

        public static void HideInformations()
        {
            CurrentHint = null;
        }

        /// <summary>
        /// Only queues the message and ignores extraTimeInMs, announcerCharacter and
        /// soundEventPath, whereas the game uses them for display time, a speaker portrait and a
        /// sound.
        /// </summary>
        public static void AddQuickInformation(TextObject message, int extraTimeInMs = 0, BasicCharacterObject announcerCharacter = null, string soundEventPath = "")
        {
            QuickInformations.Add(message);
        }

        // Shown in the same queue as the other inquiries, so HideInquiry closes it.
        public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data, bool pauseActiveState = false, bool destroyPauseActiveState = false)
        {
            InformationManager.ShowMultiSelectionInquiry(data, pauseActiveState);
        }
    }

    public static class GameTexts
    {
        private static readonly Dictionary<string, TextObject> Texts = new Dictionary<string, TextObject>();

        public static void AddText(string id, string variation, TextObject text)
        {
            Texts[Key(id, variation)] = text;
        }

        public static TextObject FindText(string id, string variation = null)
        {
            if (Texts.TryGetValue(Key(id, variation), out TextObject text))
            {
                return text;
            }
            return new TextObject(Key(id, variation));
        }

        private static string Key(string id, string variation)
        {
            return variation == null ? id : id + "." + variation;
        }
    }
}

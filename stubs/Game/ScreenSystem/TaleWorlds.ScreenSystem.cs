// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.ScreenSystem
{
    // A screen holds layers; the host keeps screens on ScreenManager's stack.
    public abstract class ScreenBase
    {
        public List<ScreenLayer> Layers { get; } = new List<ScreenLayer>();

        public void AddLayer(ScreenLayer layer)
        {
            Layers.Add(layer);
        }

        public void RemoveLayer(ScreenLayer layer)
        {
            Layers.Remove(layer);
            if (ScreenManager.FocusedLayer == layer)
            {
                ScreenManager.FocusedLayer = null;
            }
        }
    }

    public class ScreenLayer
    {
        public ScreenLayer(int localOrder, string categoryId)
        {
            LocalOrder = localOrder;
            CategoryId = categoryId;
        }

        public int LocalOrder { get; }

        public string CategoryId { get; }

        public bool IsFocusLayer { get; set; }

        public InputRestrictions InputRestrictions { get; } = new InputRestrictions();

        // Counts layout passes; there is no renderer.
        public int LayoutCount { get; private set; }

        public void UpdateLayout()
        {
            LayoutCount++;
        }
    }

    // What input a layer takes while it is up.
    public class InputRestrictions
    {
        public bool IsRestricted { get; private set; }

        public bool MouseVisibility { get; private set; }

        public InputUsageMask Mask { get; private set; }

        public void SetInputRestrictions(bool isMouseVisible = true, InputUsageMask mask = InputUsageMask.All)
        {
            IsRestricted = true;
            MouseVisibility = isMouseVisible;
            Mask = mask;
        }

        public void ResetInputRestrictions()
        {
            IsRestricted = false;
            MouseVisibility = false;
        }
    }

    public static class ScreenManager
    {
        private static readonly List<ScreenBase> _screens = new List<ScreenBase>();

        public static ScreenBase TopScreen => _screens.Count > 0 ? _screens[_screens.Count - 1] : null;

        public static ScreenLayer FocusedLayer { get; set; }

        /// <summary>
        /// Here pushing only appends the screen to the list; in the game, pushing a screen also
        /// initializes and activates it and deactivates the screen that was on top.
        /// </summary>
        public static void PushScreen(ScreenBase screen)
        {
            _screens.Add(screen);
        }

        public static void PopScreen()
        {
            if (_screens.Count > 0)
            {
                _screens.RemoveAt(_screens.Count - 1);
            }
        }

        public static void TrySetFocus(ScreenLayer layer)
        {
            if (layer.IsFocusLayer)
            {
                FocusedLayer = layer;
            }
        }
    }
}

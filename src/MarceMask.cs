/*
 * Attaches extra data to game objects without changing their classes. Each ConditionalWeakTable
 * maps a PlayerGraphics or a vulture mask to its own record, and that record lives only as long as
 * the object it belongs to.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using static VultureMask;

public static class YourGraphicsClass
    {
        public class YourGraphics
    {
        public bool isVisible;
        public string elementName;
        public Vector2 position;
        public Vector2 anchor;
        public float rotation;
        public float xScale = 1f;
        public float yScale = 1f;
    }
        private static readonly ConditionalWeakTable<PlayerGraphics, YourGraphics> CWT = new ConditionalWeakTable<PlayerGraphics, YourGraphics>();
        public static YourGraphics GetMaskGraph(this PlayerGraphics player) =>
    CWT.GetValue(player, _ => new YourGraphics());
    }

public static class YourMaskClass
    {
        public class YourClass
    {
        public bool isMarced = false;


    }
        /// <summary>
        /// GetValue creates a record on the first lookup, so isMarced reads false for any mask that
        /// has never been marked.
        /// </summary>
        private static readonly ConditionalWeakTable<AbstractVultureMask, YourClass> CWT = new ConditionalWeakTable<AbstractVultureMask, YourClass>();
        public static YourClass MaskData(this VultureMask.AbstractVultureMask mask) =>
    CWT.GetValue(mask, _ => new YourClass());
    }

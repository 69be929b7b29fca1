// Stand-in for the hook events that the game's hook generator makes (On.*): for each hooked method an orig_
// delegate, a hook_ delegate and an event. The game's stand-in method runs its hooks as a chain around its
// own body: the last hook added runs outermost, and each hook's orig calls the next one in.
using System;
using UnityEngine;
using SpriteLeaser = RoomCamera.SpriteLeaser;

namespace On
{
    static class Chain
    {
        /// <summary>
        /// Neither Chain nor the Around methods exist in the generated On.* classes, whose events
        /// install a detour on the game's method when a hook is added and keep no plain backing
        /// field; here each call rebuilds the chain from the field-like event's invocation list, so
        /// a hook added or removed counts from the next call on.
        /// </summary>
        public static O Around<H, O>(H hooks, O body, Func<H, O, O> wrap) where H : Delegate
        {
            if (hooks != null)
                foreach (H hook in hooks.GetInvocationList())
                    body = wrap(hook, body);
            return body;
        }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit;
        internal static orig_OnModsInit Around(orig_OnModsInit body) => Chain.Around(OnModsInit, body, (h, o) => s => h(o, s));
    }

    public static class Player
    {
        public delegate void orig_GrabUpdate(global::Player self, bool eu);
        public delegate void hook_GrabUpdate(orig_GrabUpdate orig, global::Player self, bool eu);
        public static event hook_GrabUpdate GrabUpdate;
        internal static orig_GrabUpdate Around(orig_GrabUpdate body) => Chain.Around(GrabUpdate, body, (h, o) => (s, eu) => h(o, s, eu));
    }

    public static class PlayerGraphics
    {
        public delegate void orig_ctor(global::PlayerGraphics self, PhysicalObject ow);
        public delegate void hook_ctor(orig_ctor orig, global::PlayerGraphics self, PhysicalObject ow);
        public static event hook_ctor ctor;
        internal static orig_ctor Around(orig_ctor body) => Chain.Around(ctor, body, (h, o) => (s, ow) => h(o, s, ow));

        public delegate void orig_Update(global::PlayerGraphics self);
        public delegate void hook_Update(orig_Update orig, global::PlayerGraphics self);
        public static event hook_Update Update;
        internal static orig_Update Around(orig_Update body) => Chain.Around(Update, body, (h, o) => s => h(o, s));

        public delegate void orig_InitiateSprites(global::PlayerGraphics self, SpriteLeaser sLeaser, RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, global::PlayerGraphics self, SpriteLeaser sLeaser, RoomCamera rCam);
        public static event hook_InitiateSprites InitiateSprites;
        internal static orig_InitiateSprites Around(orig_InitiateSprites body) => Chain.Around(InitiateSprites, body, (h, o) => (s, l, c) => h(o, s, l, c));

        public delegate void orig_AddToContainer(global::PlayerGraphics self, SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
        public delegate void hook_AddToContainer(orig_AddToContainer orig, global::PlayerGraphics self, SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
        public static event hook_AddToContainer AddToContainer;
        internal static orig_AddToContainer Around(orig_AddToContainer body) => Chain.Around(AddToContainer, body, (h, o) => (s, l, c, n) => h(o, s, l, c, n));

        public delegate void orig_DrawSprites(global::PlayerGraphics self, SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public delegate void hook_DrawSprites(orig_DrawSprites orig, global::PlayerGraphics self, SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public static event hook_DrawSprites DrawSprites;
        internal static orig_DrawSprites Around(orig_DrawSprites body) => Chain.Around(DrawSprites, body, (h, o) => (s, l, c, t, p) => h(o, s, l, c, t, p));

        public delegate void orig_ApplyPalette(global::PlayerGraphics self, SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
        public delegate void hook_ApplyPalette(orig_ApplyPalette orig, global::PlayerGraphics self, SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
        public static event hook_ApplyPalette ApplyPalette;
        internal static orig_ApplyPalette Around(orig_ApplyPalette body) => Chain.Around(ApplyPalette, body, (h, o) => (s, l, c, p) => h(o, s, l, c, p));
    }
}

namespace On.MoreSlugcats
{
    using Self = global::MoreSlugcats.VultureMaskGraphics;

    public static class VultureMaskGraphics
    {
        public delegate void orig_GenerateColor(Self self, int colorSeed);
        public delegate void hook_GenerateColor(orig_GenerateColor orig, Self self, int colorSeed);
        public static event hook_GenerateColor GenerateColor;
        internal static orig_GenerateColor Around(orig_GenerateColor body) => Chain.Around(GenerateColor, body, (h, o) => (s, seed) => h(o, s, seed));

        public delegate void orig_InitiateSprites(Self self, SpriteLeaser sLeaser, RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, Self self, SpriteLeaser sLeaser, RoomCamera rCam);
        public static event hook_InitiateSprites InitiateSprites;
        internal static orig_InitiateSprites Around(orig_InitiateSprites body) => Chain.Around(InitiateSprites, body, (h, o) => (s, l, c) => h(o, s, l, c));

        public delegate void orig_AddToContainer(Self self, SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
        public delegate void hook_AddToContainer(orig_AddToContainer orig, Self self, SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
        public static event hook_AddToContainer AddToContainer;
        internal static orig_AddToContainer Around(orig_AddToContainer body) => Chain.Around(AddToContainer, body, (h, o) => (s, l, c, n) => h(o, s, l, c, n));

        public delegate void orig_DrawSprites(Self self, SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public delegate void hook_DrawSprites(orig_DrawSprites orig, Self self, SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public static event hook_DrawSprites DrawSprites;
        internal static orig_DrawSprites Around(orig_DrawSprites body) => Chain.Around(DrawSprites, body, (h, o) => (s, l, c, t, p) => h(o, s, l, c, t, p));

        public delegate void orig_ApplyPalette(Self self, SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
        public delegate void hook_ApplyPalette(orig_ApplyPalette orig, Self self, SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
        public static event hook_ApplyPalette ApplyPalette;
        internal static orig_ApplyPalette Around(orig_ApplyPalette body) => Chain.Around(ApplyPalette, body, (h, o) => (s, l, c, p) => h(o, s, l, c, p));
    }
}

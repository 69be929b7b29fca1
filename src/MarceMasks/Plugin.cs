/*
 * Turns vulture masks held by a Gourmand into a recolored variant and draws two extra sprites for
 * it, all through BepInEx hooks on the game's own methods. A fresh press of pickup while holding
 * an unmarked, non-king mask calls Marcify, which recolors the mask graphics and sets the isMarced
 * flag kept per abstract mask. The color, palette and draw hooks check that flag and reapply the
 * look whenever the game rebuilds it. Each frame the player draw hook records the transform of the
 * player's sprite 9, and the mask draw hook copies it onto its face sprite while a player holds
 * the mask.
 */
using BepInEx;
using RWCustom;
using UnityEngine;
using System;
using MoreSlugcats;

namespace MarceMasks
{
    [BepInPlugin("alrorio.MarceMask", "MarceMask", "1.0.1")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static, so the OnModsInit body runs once per process even if OnModsInit fires again;
        /// this keeps the atlases from loading twice and mgDrawSprites from being hooked twice.
        /// </summary>
        public static bool AppliedAlready;

        /// <summary>
        /// These hooks attach on enable; the mask DrawSprites hook is attached later, in
        /// OnModsInit, after the atlases exist.
        /// </summary>
        public void OnEnable()
        {
            On.RainWorld.OnModsInit += RainWorld_OnModsInit;

            On.MoreSlugcats.VultureMaskGraphics.InitiateSprites += VultureMaskGraphics_InitiateSprites;
            On.MoreSlugcats.VultureMaskGraphics.AddToContainer += VultureMaskGraphics_AddToContainer;
            On.MoreSlugcats.VultureMaskGraphics.GenerateColor += VultureMaskGraphics_GenerateColor;
            On.MoreSlugcats.VultureMaskGraphics.ApplyPalette += VultureMaskGraphics_ApplyPalette;

            On.PlayerGraphics.DrawSprites += PlayerGraphics_DrawSprites;

            On.Player.GrabUpdate += Player_GrabUpdate;

            MarceWhiskers.Apply();
        }
        private void Player_GrabUpdate(On.Player.orig_GrabUpdate orig, Player self, bool eu)
        {
            orig(self, eu);
            // Every grasp is checked, so two unmarked masks held at once are both marked by the
            // same press, each playing the sound.
            for (int i = self.grasps.Length - 1; i >= 0; i--)
            {
                // input[0] is this frame and input[1] the last, so pckp true now and false before
                // means pickup was just pressed; holding the button marks a mask once, not every
                // frame.
                if (self.isGourmand && self.grasps[i] != null && self.grasps[i].grabbed is VultureMask mask
                    && !YourMaskClass.MaskData(mask.AbstrMsk).isMarced && !mask.AbstrMsk.scavKing && self.input[0].pckp && !self.input[1].pckp)
                {
                    Marcify(mask.maskGfx);
                    self.room?.PlaySound(SoundID.SS_AI_Give_The_Mark_Boom, 0f, 0.35f, 1f);
                }
            }
        }

        private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
        {
            orig(self);

            if (!AppliedAlready)
            {
                AppliedAlready = true;

                // Only MarceMaskAtlas is checked; if it is already present, none of the three
                // atlases are loaded.
                if (!Futile.atlasManager.DoesContainAtlas("MarceMaskAtlas"))
                {
                    Futile.atlasManager.LoadAtlas("atlases/MarceMaskAtlas");
                    Futile.atlasManager.LoadAtlas("atlases/MarceMaskUnderAtlas");
                    Futile.atlasManager.LoadAtlas("atlases/head");

                    Logger.LogInfo("Atlases loaded!");
                }
                else
                {
                    Logger.LogInfo("Atlases not loaded!");
                }

                // Hooked here rather than in OnEnable, behind the AppliedAlready guard.
                On.MoreSlugcats.VultureMaskGraphics.DrawSprites += mgDrawSprites;
            }
        }

        private void VultureMaskGraphics_GenerateColor(On.MoreSlugcats.VultureMaskGraphics.orig_GenerateColor orig, MoreSlugcats.VultureMaskGraphics self, int colorSeed)
        {
            // orig sets fresh colors, so Marcify runs afterwards to put the marked colors back;
            // the flag it sets is already true here.
            orig(self, colorSeed);

            if (self.attachedTo is VultureMask && YourMaskClass.MaskData((self.attachedTo as VultureMask).AbstrMsk).isMarced) Marcify(self);
        }

        private void VultureMaskGraphics_ApplyPalette(On.MoreSlugcats.VultureMaskGraphics.orig_ApplyPalette orig, MoreSlugcats.VultureMaskGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
            // Runs after orig so the gray replaces whatever blackColor the palette step left.
            orig(self, sLeaser, rCam, palette);

            if (self.attachedTo is VultureMask && YourMaskClass.MaskData((self.attachedTo as VultureMask).AbstrMsk).isMarced) self.blackColor = Color.gray;
        }

        /// <summary>
        /// Sets both mask colors to the same HSL value and grays the dark parts, then flags the
        /// abstract mask so later color, palette and draw hooks keep the look.
        /// </summary>
        public static void Marcify(MoreSlugcats.VultureMaskGraphics self)
        {
            self.ColorA = new HSLColor(1f, 1f, 1f);
            self.ColorB = new HSLColor(1f, 1f, 1f);
            self.blackColor = Color.gray;

            // Stored on the abstract mask rather than the graphics object, so the mark outlasts
            // the graphics being rebuilt.
            YourMaskClass.MaskData((self.attachedTo as VultureMask).AbstrMsk).isMarced = true;
        }

        private void mgDrawSprites(On.MoreSlugcats.VultureMaskGraphics.orig_DrawSprites orig, MoreSlugcats.VultureMaskGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            orig(self, sLeaser, rCam, timeStacker, camPos);

            if (self.attachedTo is VultureMask && YourMaskClass.MaskData((self.attachedTo as VultureMask).AbstrMsk).isMarced)
            {
                self.overrideSprite = "MarceMask";
                // These indices point at the two sprites appended in
                // VultureMaskGraphics_InitiateSprites.
                var addonIndex = self.BaseTotalSprites;
                var faceIndex = self.BaseTotalSprites + 1;

                FSprite headSpr = sLeaser.sprites[0];
                // Takes only the last character of the head sprite's element name, so a head
                // element "MarceMask5" selects "MarceMaskUnder5"; the under sprite then copies the
                // head's visibility and transform to overlay it.
                string sprMarceName = "MarceMaskUnder" + headSpr.element.name[headSpr.element.name.Length-1];
                sLeaser.sprites[addonIndex].element = Futile.atlasManager.GetElementWithName(sprMarceName);
                sLeaser.sprites[addonIndex].isVisible = headSpr.isVisible;
                sLeaser.sprites[addonIndex].SetPosition(headSpr.GetPosition());
                sLeaser.sprites[addonIndex].SetAnchor(headSpr.GetAnchor());
                sLeaser.sprites[addonIndex].scaleX = headSpr.scaleX;
                sLeaser.sprites[addonIndex].scaleY = headSpr.scaleY;
                sLeaser.sprites[addonIndex].rotation = headSpr.rotation;

                // Only the first grasp holding the mask is read; the face sprite takes the fixed
                // color and the sprite 9 data that PlayerGraphics_DrawSprites last stored for that
                // player.
                if (self.attachedTo.grabbedBy.Count > 0 && self.attachedTo.grabbedBy[0].grabber is Player grabber)
                {
                    PlayerGraphics grabberGraph = grabber.graphicsModule as PlayerGraphics;
                    sLeaser.sprites[faceIndex].isVisible = true;
                    sLeaser.sprites[faceIndex].color = new Color(0.92156863f, 0.53333336f, 0.9137255f);
                    sLeaser.sprites[faceIndex].element = Futile.atlasManager.GetElementWithName(global::YourGraphicsClass.GetMaskGraph(grabberGraph).elementName);
                    sLeaser.sprites[faceIndex].SetPosition(global::YourGraphicsClass.GetMaskGraph(grabberGraph).position);
                    sLeaser.sprites[faceIndex].SetAnchor(global::YourGraphicsClass.GetMaskGraph(grabberGraph).anchor);
                    sLeaser.sprites[faceIndex].scaleX = global::YourGraphicsClass.GetMaskGraph(grabberGraph).xScale;
                    sLeaser.sprites[faceIndex].scaleY = global::YourGraphicsClass.GetMaskGraph(grabberGraph).yScale;
                    sLeaser.sprites[faceIndex].rotation = global::YourGraphicsClass.GetMaskGraph(grabberGraph).rotation;
                    // Hidden when the mask is less than 0.6 donned, even though it was just made
                    // visible above.
                    if ((self.attachedTo as VultureMask).donned < 0.6f) sLeaser.sprites[faceIndex].isVisible = false;
                }
                else sLeaser.sprites[faceIndex].isVisible = false;

                // Worn past 0.6 in the default body mode, both layers switch to frame 0 and take
                // the face sprite's rotation; at exactly 0.6 the face shows but this swap does not
                // happen.
                if (self.attachedTo.grabbedBy.Count > 0 && self.attachedTo.grabbedBy[0].grabber is Player grabber2 && (self.attachedTo as VultureMask).donned > 0.6f
                    && grabber2.bodyMode == Player.BodyModeIndex.Default)
                {
                    sLeaser.sprites[0].element = Futile.atlasManager.GetElementWithName("MarceMask0");
                    sLeaser.sprites[addonIndex].element = Futile.atlasManager.GetElementWithName("MarceMaskUnder0");
                    sLeaser.sprites[0].rotation = sLeaser.sprites[faceIndex].rotation;
                    sLeaser.sprites[addonIndex].rotation = sLeaser.sprites[faceIndex].rotation;
                }
            }
        }

        private void PlayerGraphics_DrawSprites(On.PlayerGraphics.orig_DrawSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            orig(self, sLeaser, rCam, timeStacker, camPos);

            // Records sprite 9 after orig has positioned it, so the mask draw hook can line its
            // face sprite up with it.
            global::YourGraphicsClass.GetMaskGraph(self).elementName = sLeaser.sprites[9].element.name;
            global::YourGraphicsClass.GetMaskGraph(self).position = sLeaser.sprites[9].GetPosition();
            global::YourGraphicsClass.GetMaskGraph(self).anchor = sLeaser.sprites[9].GetAnchor();
            global::YourGraphicsClass.GetMaskGraph(self).xScale = sLeaser.sprites[9].scaleX;
            global::YourGraphicsClass.GetMaskGraph(self).yScale = sLeaser.sprites[9].scaleY;
            global::YourGraphicsClass.GetMaskGraph(self).rotation = sLeaser.sprites[9].rotation;
        }

        private void VultureMaskGraphics_InitiateSprites(On.MoreSlugcats.VultureMaskGraphics.orig_InitiateSprites orig, MoreSlugcats.VultureMaskGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            orig(self, sLeaser, rCam);
            // Every non-king mask gets the sprites, marked or not, so a mask marked later already
            // has them.
            if (self.attachedTo is VultureMask && !(self.attachedTo as VultureMask).AbstrMsk.scavKing)
            {
                // Two slots are appended after orig's sprites; the draw hook addresses them as
                // BaseTotalSprites and BaseTotalSprites + 1.
                System.Array.Resize(ref sLeaser.sprites, sLeaser.sprites.Length + 2);
                int newSprIndex = sLeaser.sprites.Length - 2;

                sLeaser.sprites[newSprIndex] = new FSprite("MarceMaskUnder8");
                // Placeholder element; mgDrawSprites replaces it with the player's recorded
                // element while a player holds the mask.
                sLeaser.sprites[newSprIndex + 1] = new FSprite("FaceA0");

                // Unmarked masks keep both sprites hidden until the draw hook shows them after
                // marking.
                if (!YourMaskClass.MaskData((self.attachedTo as VultureMask).AbstrMsk).isMarced)
                {
                    sLeaser.sprites[newSprIndex].isVisible = false;
                    sLeaser.sprites[newSprIndex + 1].isVisible = false;
                }
            }

        }
        private void VultureMaskGraphics_AddToContainer(On.MoreSlugcats.VultureMaskGraphics.orig_AddToContainer orig, MoreSlugcats.VultureMaskGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            // The length check means the extra sprites are only added to the requested container
            // (Items when none is given) when InitiateSprites actually appended them. Scavenger
            // king masks are skipped, matching the condition there.
            if (self.attachedTo is VultureMask && sLeaser.sprites.Length > self.BaseTotalSprites && !(self.attachedTo as VultureMask).AbstrMsk.scavKing)
            {
                // A null container falls back to Items, and that resolved container is also passed
                // on to orig.
                newContatiner = newContatiner ?? rCam.ReturnFContainer("Items");
                newContatiner.AddChild(sLeaser.sprites[self.BaseTotalSprites]);
                newContatiner.AddChild(sLeaser.sprites[self.BaseTotalSprites + 1]);
            }

            orig(self, sLeaser, rCam, newContatiner);
        }
    }
}

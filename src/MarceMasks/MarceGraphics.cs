/*
 * Gives selected slugcats four physics-driven whiskers and a rebuilt six-segment tail by hooking
 * PlayerGraphics. The constructor hook decides isMarce and builds the whisker scales and tail
 * segments. Update steers the whiskers, InitiateSprites adds eight whisker sprites and rebuilds
 * the tail mesh, AddToContainer layers the whiskers, DrawSprites places them and redraws the tail,
 * and ApplyPalette colours them. All per-object state lives in the record returned by GetGraph,
 * and each hook does its extra work only when isMarce is true.
 */
using MoreSlugcats;
using RWCustom;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.CompilerServices;
using static MarceMasks.YourGraphicsClass;
using static PlayerGraphics;

namespace MarceMasks
{
    public static class YourGraphicsClass
    {
        public class YourGraphics
        {
            /// <summary>
            /// This is the index in sLeaser.sprites of the first whisker sprite. The base sprites
            /// fill the next whiskCount slots, and the colour sprites fill the whiskCount slots
            /// after those.
            /// </summary>
            public int initialWhiskerIndex;
            public bool isMarce = false;
            public bool spritesReady = false;
            /// <summary>
            /// These arrays are sized from whiskCount when the record is created and are indexed by
            /// whisker number; the first half of the whiskers sits on one side of the head.
            /// </summary>
            public Vector2[] whiskBasePos = new Vector2[MarceWhiskers.whiskCount];
            public AxolotlScale[] whiskers = new AxolotlScale[MarceWhiskers.whiskCount];
            public float[] backwardsFactors = new float[MarceWhiskers.whiskCount];
            public string spriteName = "LizardScaleA3";
            public string colorSpriteName = "LizardScaleB3";
        }
        private static readonly ConditionalWeakTable<PlayerGraphics, YourGraphics> CWT = new ConditionalWeakTable<PlayerGraphics, YourGraphics>();
        public static YourGraphics GetGraph(this PlayerGraphics player) =>
    CWT.GetValue(player, _ => new YourGraphics());
    }
}

namespace MarceMasks
{
    public class MarceWhiskers
    {
        /// <summary>
        /// This value sets the number of whiskers and sprite slots, and in Update it also sets how
        /// far each whisker's target lies from the head.
        /// </summary>
        public static int whiskCount = 4;
        /// <summary>
        /// These are the tail radii for each segment. Index 0 is never read, because segment 0 is
        /// built with radius 10; the two charts differ only at index 1, giving Gourmand 8 and the
        /// others 7.
        /// </summary>
        static readonly float[] tailThickChart = { 10.0f, 8.0f, 6.0f, 5.0f, 3.370f, 1.0f };
        static readonly float[] tailThickChart2 = { 8.0f, 7.0f, 6.0f, 5.0f, 3.370f, 1.0f };
        public static void Apply()
        {
            On.PlayerGraphics.ctor += PlayerGraphics_ctor;
            On.PlayerGraphics.Update += PlayerGraphics_Update;

            On.PlayerGraphics.InitiateSprites += PlayerGraphics_InitiateSprites;
            On.PlayerGraphics.AddToContainer += PlayerGraphics_AddToContainer;
            On.PlayerGraphics.DrawSprites += PlayerGraphics_DrawSprites;
            On.PlayerGraphics.ApplyPalette += PlayerGraphics_ApplyPalette;
        }
        static void PlayerGraphics_ctor(On.PlayerGraphics.orig_ctor orig, PlayerGraphics self, PhysicalObject ow)
        {
            orig(self, ow);
            if (self.player.isGourmand || (!ModManager.MSC && (self.player.slugcatStats.name == SlugcatStats.Name.Yellow || self.player.slugcatStats.name == SlugcatStats.Name.White || self.player.slugcatStats.name == SlugcatStats.Name.Red) || self.player.slugcatStats.name == Watcher.WatcherEnums.SlugcatStatsName.Watcher))
                self.GetGraph().isMarce = true;

            // In co-op, player names override the default. If any player's name contains "marce"
            // (case is ignored), the look is cleared for everyone except players whose own name
            // matches. For example, with players named Marce and Bob, only Marce keeps it.
            if (ModManager.JollyCoop)
            {
                for (int j = 0; j < RWCustom.Custom.rainWorld.options.jollyPlayerOptionsArray.Length; j++)
                {
                    if (JollyCoop.JollyCustom.GetPlayerName(j).ToLower().Contains("marce"))
                        self.GetGraph().isMarce = false;
                }
                if (JollyCoop.JollyCustom.GetPlayerName(self.player.playerState.playerNumber).ToLower().Contains("marce"))
                    self.GetGraph().isMarce = true;
            }

            if (self.GetGraph().isMarce)
            {
                //Whiskers
                for (int i = 0; i < whiskCount; i++)
                {
                    self.GetGraph().whiskers[i] = new AxolotlScale(self);
                    // Whiskers 0 and 1 sit at x 0.7 and whiskers 2 and 3 at x -0.7; only whisker 1
                    // gets y 0.035.
                    self.GetGraph().whiskBasePos[i] = new Vector2(i < whiskCount / 2 ? 0.7f : -0.7f, 
                        i == 1 ? 0.035f : 0.026f);
                    self.GetGraph().backwardsFactors[i] = (i < 2 ? 0.064125806f : 0.16062498f);
                    float sizeFactor = 1.310689f;
                    float widthFactor = 0.1542603f;
                    float lengthFactor = 0.9722961f;
                    if (!(i < whiskCount / 2))
                        lengthFactor = 0.6056554f;
                    // With whiskCount 4: sizeFactor * lengthFactor gives about 1.274 for the first
                    // pair, so Lerp clamps length to 15; the second pair gets about 0.794, a length
                    // of about 12.4.
                    self.GetGraph().whiskers[i].length = Mathf.Lerp(2.5f, 15f, sizeFactor * lengthFactor);
                    // widthFactor * sizeFactor is about 0.202, giving a width of about 0.76.
                    self.GetGraph().whiskers[i].width = Mathf.Lerp(0.65f, 1.2f, widthFactor * sizeFactor);
                }

                // The tail is replaced with six segments. Segment 0 has a fixed radius of 10, and
                // each later segment chains to the one before it.
                self.tail = new TailSegment[6];
                self.tail[0] = new TailSegment(self, 10, 4, null, 0.85f, 1, 1, true);
                for (int i = 1; i < self.tail.Length; i++)
                {
                    if (self.player.isGourmand)
                        self.tail[i] = new TailSegment(self, tailThickChart[i], 7.0f, self.tail[i - 1], 0.85f, 1f, 0.5f, true);
                    else
                        self.tail[i] = new TailSegment(self, tailThickChart2[i], 7.0f, self.tail[i - 1], 0.85f, 1f, 0.5f, true);
                }
                // Every TailSegment already in bodyParts is removed and the new tail is appended,
                // so the list refers to the replacement segments while the other body parts keep
                // their order.
                List<BodyPart> tmpBodyPart = self.bodyParts.ToList();
                tmpBodyPart.RemoveAll(x => x is TailSegment);
                tmpBodyPart.AddRange(self.tail);
                self.bodyParts = tmpBodyPart.ToArray();
            }
        }
        static void PlayerGraphics_Update(On.PlayerGraphics.orig_Update orig, PlayerGraphics self)
        {
            orig(self);
            if (self.GetGraph().isMarce)
            {
                Vector2 neck = self.player.bodyChunks[1].pos;
                for (int i = 0; i < whiskCount; i++)
                {
                    Vector2 head = self.player.bodyChunks[0].pos;
                    float angleOffset = 0.0f;
                    float fanAngle = 90f;
                    // sideIndex is the whisker's position within its side (0 or 1), and angleStep
                    // spreads the 90 degree fan across each side: 45 degrees per whisker.
                    int sideIndex = i % (whiskCount / 2);
                    float angleStep = fanAngle / (whiskCount / 2);
                    // head is read afresh for each whisker, so each side is offset 5 to its own
                    // side: -5 for whiskers 0 and 1, +5 for whiskers 2 and 3.
                    if (!(i < whiskCount / 2))
                        head.x = head.x + 5f;
                    else
                        head.x = head.x - 5f;
                    // For sideIndex 0 and 1, fanDirection points at -45 and 0 degrees, and
                    // potentialMove points at 45 and 90 degrees, a quarter turn ahead of the fan.
                    Vector2 potentialMove = RWCustom.Custom.rotateVectorDeg(RWCustom.Custom.DegToVec(0.0f), sideIndex * angleStep - fanAngle / 2f + angleOffset + 90f);
                    float lookAngle = RWCustom.Custom.VecToDeg(self.lookDirection);
                    Vector2 fanDirection = RWCustom.Custom.rotateVectorDeg(RWCustom.Custom.DegToVec(0.0f), sideIndex * angleStep - fanAngle / 2f + angleOffset);
                    // Mathf.Lerp clamps its factor to the range 0 to 1. Once lookAngle is 1 degree
                    // or more either way, direction is entirely the neck-to-head vector, and the
                    // fan only blends in near zero.
                    Vector2 direction = Vector2.Lerp(fanDirection, RWCustom.Custom.DirVec(neck, head), Mathf.Abs(lookAngle));
                    // Every base y set in the constructor is below 0.2, so this branch always
                    // runs. For y 0.026 the weight is 0.87 squared times 2, about 1.51; for 0.035
                    // it is about 1.36.
                    if (self.GetGraph().whiskBasePos[i].y < 0.2f)
                    {
                        direction -= potentialMove * Mathf.Pow(Mathf.InverseLerp(0.2f, 0.0f, self.GetGraph().whiskBasePos[i].y), 2f) * 2f;
                    }
                    // Raising to the power 1 leaves the factor unchanged, so direction moves about
                    // 6% toward the fan for the first pair and about 16% for the second.
                    direction = Vector2.Lerp(direction, fanDirection, Mathf.Pow(self.GetGraph().backwardsFactors[i], 1f)).normalized;
                    Vector2 target = head + direction * whiskCount;
                    // A scale that has drifted more than half its length from the target is moved
                    // and pushed by the excess. For example, at length 15 a scale 10 units away
                    // moves 2.5 units.
                    if (!RWCustom.Custom.DistLess(self.GetGraph().whiskers[i].pos, target, self.GetGraph().whiskers[i].length / 2f))
                    {
                        Vector2 pullDirection = RWCustom.Custom.DirVec(self.GetGraph().whiskers[i].pos, target);
                        float distance = Vector2.Distance(self.GetGraph().whiskers[i].pos, target);
                        float maxDistance = self.GetGraph().whiskers[i].length / 2f;
                        self.GetGraph().whiskers[i].pos += pullDirection * (distance - maxDistance);
                        self.GetGraph().whiskers[i].vel += pullDirection * (distance - maxDistance);
                    }
                    // The pull toward the target, capped at 10, is divided by about 2.94; the
                    // damping on the next line then keeps about 88% of the velocity.
                    self.GetGraph().whiskers[i].vel += Vector2.ClampMagnitude(target - self.GetGraph().whiskers[i].pos, 10f) / Mathf.Lerp(5f, 1.5f, 0.5873646f);
                    self.GetGraph().whiskers[i].vel *= Mathf.Lerp(1f, 0.8f, 0.5873646f);
                    self.GetGraph().whiskers[i].ConnectToPoint(head, self.GetGraph().whiskers[i].length, true, 0f, new Vector2(0f, 0f), 0f, 0f);
                    self.GetGraph().whiskers[i].Update();
                }
            }
           
        }

        static void PlayerGraphics_InitiateSprites(On.PlayerGraphics.orig_InitiateSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            // spritesReady is cleared before the original runs, so any AddToContainer call made
            // during it skips the whisker slots, which only exist afterwards.
            if (self.GetGraph().isMarce)
                self.GetGraph().spritesReady = false;

            orig(self, sLeaser, rCam);

            if (self.GetGraph().isMarce)
            {
                // Whiskers
                self.GetGraph().initialWhiskerIndex = sLeaser.sprites.Length;
                // With N vanilla sprites, slots N to N+3 hold the base whiskers and slots N+4 to
                // N+7 hold their colour overlays.
                Array.Resize(ref sLeaser.sprites, sLeaser.sprites.Length + whiskCount * 2);
                for (int i = self.GetGraph().initialWhiskerIndex; i < self.GetGraph().initialWhiskerIndex + whiskCount * 2; ++i)
                {
                    var isColor = i >= self.GetGraph().initialWhiskerIndex + whiskCount;
                    // index maps each colour slot back to its base slot. This gives both groups
                    // the same mirroring: the first two of each group get scaleX -0.75 and the
                    // rest 0.75.
                    var index = i - (isColor ? whiskCount : 0);
                    sLeaser.sprites[i] = new FSprite(isColor ? self.GetGraph().colorSpriteName : self.GetGraph().spriteName)
                    {
                        scaleY = 25f / Futile.atlasManager.GetElementWithName(self.GetGraph().spriteName).sourcePixelSize.y,
                        scaleX = 0.75f * (index < self.GetGraph().initialWhiskerIndex + (whiskCount / 2) ? -1f : 1f),
                        anchorY = 0.1f
                    };
                }
                self.GetGraph().spritesReady = true;
                self.AddToContainer(sLeaser, rCam, null);
                // Sprite 2 is the tail mesh; its triangles are rebuilt to match the six-segment
                // tail.
                TriangleMesh triMesh = (TriangleMesh)sLeaser.sprites[2];
                // For 6 segments there are 5 strips of 4 triangles plus 1 tip triangle, 21 in all.
                // Strip k uses vertices 4k to 4k+5, and its last two triangles join the next
                // segment's first two vertices.
                TriangleMesh.Triangle[] triangles = new TriangleMesh.Triangle[(self.tail.Length - 1) * 4 + 1];
                for (int k = 0; k < self.tail.Length - 1; k++)
                {
                    int firstVertex = k * 4;
                    for (int j = 0; j < 4; j++)
                    {
                        triangles[firstVertex + j] = new TriangleMesh.Triangle(firstVertex + j, firstVertex + j + 1, firstVertex + j + 2);
                    }
                }
                triangles[(self.tail.Length - 1) * 4] = new TriangleMesh.Triangle((self.tail.Length - 1) * 4, (self.tail.Length - 1) * 4 + 1, (self.tail.Length - 1) * 4 + 2);
                triMesh.triangles = triangles;
                // The scan finds index 22, so each vertex array gets 23 entries, which are exactly
                // the vertices DMSTailRedraw moves.
                int highestIndex = 2;
                for (int t = 0; t < triMesh.triangles.Length; t++)
                {
                    if (triMesh.triangles[t].a > highestIndex)
                    {
                        highestIndex = triMesh.triangles[t].a;
                    }
                    if (triMesh.triangles[t].b > highestIndex)
                    {
                        highestIndex = triMesh.triangles[t].b;
                    }
                    if (triMesh.triangles[t].c > highestIndex)
                    {
                        highestIndex = triMesh.triangles[t].c;
                    }
                }
                triMesh.vertices = new Vector2[highestIndex + 1];
                triMesh.UVvertices = new Vector2[highestIndex + 1];
                for (int v = 0; v < highestIndex; v++)
                {
                    triMesh.vertices[v] = new Vector2(0f, 0f);
                    triMesh.UVvertices[v] = new Vector2(0f, 0f);
                }
                triMesh.Init(FFacetType.Triangle, triMesh.element, triangles.Length);
            }
        }

        static void PlayerGraphics_AddToContainer(On.PlayerGraphics.orig_AddToContainer orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            orig(self, sLeaser, rCam, newContatiner);
            if (self.GetGraph().isMarce)
            {
                if (self.GetGraph().spritesReady)
                {
                    FContainer container = rCam.ReturnFContainer("Midground");
                    // The whisker sprites are placed from last to first, each directly in front of
                    // sprite 3. They end up in ascending order ahead of it, with the colour
                    // overlays drawn over the base whiskers.
                    for (int i = self.GetGraph().initialWhiskerIndex + whiskCount * 2 - 1; i >= self.GetGraph().initialWhiskerIndex; i--)
                    {
                        container.AddChild(sLeaser.sprites[i]);
                        sLeaser.sprites[i].MoveInFrontOfOtherNode(sLeaser.sprites[3]);
                    }
                }
            }
        }

        static void PlayerGraphics_DrawSprites(On.PlayerGraphics.orig_DrawSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            orig(self, sLeaser, rCam, timeStacker, camPos);
            // This runs after the original draw, so it overrides that draw's choices. Sprite 3
            // switches to the element named "MarceSprites_" plus its current name, so that
            // prefixed element must exist for every name sprite 3 can carry.
            if (self.GetGraph().isMarce)
            {
                {
                    // Body
                    sLeaser.sprites[3].element = Futile.atlasManager.GetElementWithName("MarceSprites_" + sLeaser.sprites[3].element.name);

                    // Whiskers
                    for (int i = self.GetGraph().initialWhiskerIndex; i < self.GetGraph().initialWhiskerIndex + whiskCount; i++)
                    {
                        // Whiskers 0 and 1 get a rotation of 200 degrees and a root 7 units to the
                        // left of sprite 9; whiskers 2 and 3 get 145 degrees and a root 7 to the
                        // right. These are the same sides that Update offsets the head toward.
                        float rotationOffset = 200f;
                        Vector2 root = new Vector2(sLeaser.sprites[9].x + camPos.x, sLeaser.sprites[9].y + camPos.y);
                        if (i < self.GetGraph().initialWhiskerIndex + whiskCount / 2)
                        {
                            root.x -= 7f;
                        }
                        else
                        {
                            rotationOffset = 145f;
                            root.x += 7f;
                        }
                        int whisker = i - self.GetGraph().initialWhiskerIndex;
                        sLeaser.sprites[i].x = root.x - camPos.x;
                        sLeaser.sprites[i].y = root.y - camPos.y;
                        // Each whisker aims from its root to the whisker position interpolated
                        // between its last and current update.
                        sLeaser.sprites[i].rotation = rotationOffset + RWCustom.Custom.AimFromOneVectorToAnother(root, Vector2.Lerp(self.GetGraph().whiskers[whisker].lastPos, self.GetGraph().whiskers[whisker].pos, timeStacker));
                        sLeaser.sprites[i + whiskCount].x = sLeaser.sprites[i].x;
                        sLeaser.sprites[i + whiskCount].y = sLeaser.sprites[i].y;
                        sLeaser.sprites[i + whiskCount].rotation = sLeaser.sprites[i].rotation;
                    }

                    //Whole Tail
                    DMSTailRedraw(self, sLeaser, rCam, timeStacker, camPos);
                }
            }
            
        }

        /// <summary>
        /// This overwrites the tail mesh vertices after the original draw. Vertices 4s and 4s+1
        /// straddle the start of segment s, and 4s+2 and 4s+3 straddle its end; the last segment
        /// ends at a single point, so vertices 0 to 22 are all moved.
        /// </summary>
        public static void DMSTailRedraw(PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            TriangleMesh triMesh = (TriangleMesh)sLeaser.sprites[2];
            float breath = 0.5f + 0.5f * Mathf.Sin(Mathf.Lerp(self.lastBreath, self.breath, timeStacker) * Mathf.PI * 2f);
            float radiusFactor = 1f - 0.2f * self.malnourished;
            // The first segment starts at tail[0].rad wide, and each later segment starts at the
            // previous segment's StretchedRad, so adjacent edges meet.
            float radius = self.tail[0].rad;
            Vector2 bodyPos = Vector2.Lerp(self.drawPositions[0, 1], self.drawPositions[0, 0], timeStacker);
            Vector2 hipPos = Vector2.Lerp(self.drawPositions[1, 1], self.drawPositions[1, 0], timeStacker);
            // Above aerobic level 0.5, the body end sways along the hip-to-body line with the
            // breath, by up to 0.5 either way at level 1.
            if (self.player.aerobicLevel > 0.5f)
            {
                bodyPos += RWCustom.Custom.DirVec(hipPos, bodyPos) * Mathf.Lerp(-1f, 1f, breath) * Mathf.InverseLerp(0.5f, 1f, self.player.aerobicLevel) * 0.5f;
            }
            Vector2 segmentStart = (hipPos * 3f + bodyPos) / 4f;
            for (int segment = 0; segment < self.tail.Length; segment++)
            {
                Vector2 segmentEnd = Vector2.Lerp(self.tail[segment].lastPos, self.tail[segment].pos, timeStacker);
                Vector2 direction = (segmentEnd - segmentStart).normalized;
                Vector2 perpendicular = RWCustom.Custom.PerpendicularVector(direction);
                // Each segment after the first pulls its start vertices forward and its end
                // vertices back by a fifth of its length. For example, a 10-unit segment pulls
                // them 2 units each way.
                float overlap = Vector2.Distance(segmentEnd, segmentStart) / 5f;
                if (segment == 0)
                {
                    overlap = 0f;
                }
                triMesh.MoveVertice(segment * 4, segmentStart - perpendicular * radius * radiusFactor + direction * overlap - camPos);
                triMesh.MoveVertice(segment * 4 + 1, segmentStart + perpendicular * radius * radiusFactor + direction * overlap - camPos);
                // With 23 vertices, only the last segment (s = 5) takes the else branch, which
                // places the tip vertex 22.
                if (segment < self.tail.Length - 1 && segment * 4 + 3 < triMesh.vertices.Length)
                {
                    triMesh.MoveVertice(segment * 4 + 2, segmentEnd - perpendicular * self.tail[segment].StretchedRad * radiusFactor - direction * overlap - camPos);
                    triMesh.MoveVertice(segment * 4 + 3, segmentEnd + perpendicular * self.tail[segment].StretchedRad * radiusFactor - direction * overlap - camPos);
                }
                else
                {
                    triMesh.MoveVertice(segment * 4 + 2, segmentEnd - camPos);
                }
                radius = self.tail[segment].StretchedRad;
                segmentStart = segmentEnd;
            }
        }

        private static void PlayerGraphics_ApplyPalette(On.PlayerGraphics.orig_ApplyPalette orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
            orig(self, sLeaser, rCam, palette);
            if (self.GetGraph().isMarce)
            {
                Color bodyColor = sLeaser.sprites[0].color;
                Color pinkColor = new Color(0.9607843f, 0.27450982f, 1f);
                // The pink fades toward grey by 0.4 times the malnourishment, minus 0.005 once the
                // player is no longer Malnourished. For example, at 0.5 while recovering, t is
                // 0.495 and the pink moves about 20% toward grey.
                if (self.malnourished > 0f)
                {
                    float t = self.player.Malnourished ? self.malnourished : Mathf.Max(0f, self.malnourished - 0.005f);
                    pinkColor = Color.Lerp(pinkColor, Color.gray, 0.4f * t);
                }

                pinkColor = self.HypothermiaColorBlend(pinkColor);
                for (int i = self.GetGraph().initialWhiskerIndex; i < self.GetGraph().initialWhiskerIndex + whiskCount; i++)
                {
                    sLeaser.sprites[i].color = bodyColor;
                    sLeaser.sprites[i + whiskCount].color = pinkColor;
                }
            }
           
        }

    }
}

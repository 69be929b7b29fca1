// Stand-in for the game itself: its classes as the plug-in calls them, with plain bodies that do what the
// hooks expect of them (no physics engine, no rendering). Each hooked method runs its On.* hooks around
// its own body, written here as a static method that takes self, as the hooks' orig does.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RainWorld
{
    public Options options = new Options();

    public RainWorld() => RWCustom.Custom.rainWorld = this;

    public void OnModsInit() => On.RainWorld.Around(OnModsInitBody)(this);
    static void OnModsInitBody(RainWorld self) { }

    public class Options
    {
        public JollyCoop.JollyPlayerOptions[] jollyPlayerOptionsArray = Enumerable.Range(0, 4).Select(_ => new JollyCoop.JollyPlayerOptions()).ToArray();
    }
}

public static class ModManager
{
    public static bool MSC, JollyCoop;
}

namespace JollyCoop
{
    public class JollyPlayerOptions
    {
        public string customPlayerName;
    }

    public static class JollyCustom
    {
        public static string GetPlayerName(int playerNumber) =>
            RWCustom.Custom.rainWorld.options.jollyPlayerOptionsArray[playerNumber].customPlayerName ?? "Player " + (playerNumber + 1);
    }
}

namespace RWCustom
{
    // Angles are in degrees, 0 pointing up and growing clockwise.
    public static class Custom
    {
        public static RainWorld rainWorld;

        public static Vector2 DegToVec(float deg) => rotateVectorDeg(new Vector2(0f, 1f), deg);
        public static float VecToDeg(Vector2 v) => (float)(System.Math.Atan2(v.x, v.y) * 180.0 / System.Math.PI);
        public static Vector2 rotateVectorDeg(Vector2 vec, float degAng)
        {
            double rad = degAng * System.Math.PI / 180.0, cos = System.Math.Cos(rad), sin = System.Math.Sin(rad);
            return new Vector2((float)(vec.x * cos + vec.y * sin), (float)(vec.y * cos - vec.x * sin));
        }
        public static Vector2 DirVec(Vector2 a, Vector2 b) => (b - a).normalized;
        public static bool DistLess(Vector2 a, Vector2 b, float dist) => Vector2.Distance(a, b) < dist;
        public static float AimFromOneVectorToAnother(Vector2 a, Vector2 b) => VecToDeg(b - a);
        public static Vector2 PerpendicularVector(Vector2 v) => new Vector2(-v.y, v.x);
    }
}

public class SlugcatStats
{
    public Name name;
    public SlugcatStats(Name name) => this.name = name;

    public class Name
    {
        public readonly string value;
        public Name(string value) => this.value = value;
        public static readonly Name White = new Name("White"), Yellow = new Name("Yellow"), Red = new Name("Red");
    }
}

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class SlugcatStatsName
        {
            public static readonly SlugcatStats.Name Gourmand = new SlugcatStats.Name("Gourmand");
        }
    }
}

namespace Watcher
{
    public static class WatcherEnums
    {
        public static class SlugcatStatsName
        {
            public static readonly SlugcatStats.Name Watcher = new SlugcatStats.Name("Watcher");
        }
    }
}

public class SoundID
{
    public readonly string value;
    SoundID(string value) => this.value = value;
    public override string ToString() => value;
    public static readonly SoundID SS_AI_Give_The_Mark_Boom = new SoundID("SS_AI_Give_The_Mark_Boom");
}

// Keeps the sounds played in it, in place of playing them.
public class Room
{
    public readonly List<SoundID> playedSounds = new List<SoundID>();
    public void PlaySound(SoundID soundId, float pan, float vol, float pitch) => playedSounds.Add(soundId);
}

public struct RoomPalette
{
    public Color blackColor;
}

public struct HSLColor
{
    public float hue, saturation, lightness;
    public HSLColor(float hue, float saturation, float lightness) { this.hue = hue; this.saturation = saturation; this.lightness = lightness; }
}

public class RoomCamera
{
    /// <summary>
    /// This stub keeps only these five layers, so any other name throws a KeyNotFoundException; the
    /// game's camera has more, such as Water and Shortcuts.
    /// </summary>
    readonly Dictionary<string, FContainer> containers = new[] { "Background", "Midground", "Items", "Foreground", "HUD" }.ToDictionary(name => name, _ => new FContainer());

    public FContainer ReturnFContainer(string layerName) => containers[layerName];

    public class SpriteLeaser
    {
        public FSprite[] sprites;
    }
}

public class BodyChunk
{
    public Vector2 pos;
    public BodyChunk(Vector2 pos) => this.pos = pos;
}

public class PhysicalObject
{
    public BodyChunk[] bodyChunks;
    public Room room;
    public GraphicsModule graphicsModule;
    public List<Creature.Grasp> grabbedBy = new List<Creature.Grasp>();
}

public class Creature : PhysicalObject
{
    public Grasp[] grasps = new Grasp[2];

    public void Grab(PhysicalObject obj, int graspUsed)
    {
        grasps[graspUsed] = new Grasp(this, obj);
        obj.grabbedBy.Add(grasps[graspUsed]);
    }

    public class Grasp
    {
        public Creature grabber;
        public PhysicalObject grabbed;
        public Grasp(Creature grabber, PhysicalObject grabbed) { this.grabber = grabber; this.grabbed = grabbed; }
    }
}

public class PlayerState
{
    public int playerNumber;
}

public class Player : Creature
{
    public SlugcatStats slugcatStats;
    public PlayerState playerState;
    // input[0] is this frame's, input[1] the last frame's.
    public InputPackage[] input = new InputPackage[10];
    public BodyModeIndex bodyMode = BodyModeIndex.Default;
    public float aerobicLevel, Hypothermia;
    public bool Malnourished;
    public bool isGourmand => slugcatStats.name == MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Gourmand;

    // Stands with its head chunk (0) above its hip chunk (1).
    public Player(SlugcatStats.Name name, int playerNumber)
    {
        slugcatStats = new SlugcatStats(name);
        playerState = new PlayerState { playerNumber = playerNumber };
        bodyChunks = new[] { new BodyChunk(new Vector2(100f, 117f)), new BodyChunk(new Vector2(100f, 100f)) };
    }

    // The game's own picking up, throwing and eating are not stood in for.
    public void GrabUpdate(bool eu) => On.Player.Around(GrabUpdateBody)(this, eu);
    static void GrabUpdateBody(Player self, bool eu) { }

    public struct InputPackage
    {
        public bool pckp;
    }

    public class BodyModeIndex
    {
        public static readonly BodyModeIndex Default = new BodyModeIndex(), Crawl = new BodyModeIndex();
    }
}

public class GraphicsModule
{
    public PhysicalObject owner;
    public BodyPart[] bodyParts;

    public GraphicsModule(PhysicalObject owner)
    {
        this.owner = owner;
        owner.graphicsModule = this;
    }
}

public class BodyPart
{
    public GraphicsModule owner;
    public Vector2 pos, lastPos, vel;

    public BodyPart(GraphicsModule owner)
    {
        this.owner = owner;
        pos = lastPos = owner.owner.bodyChunks[0].pos;
    }

    public virtual void Update()
    {
        lastPos = pos;
        pos += vel;
    }

    // Keeps the part no further than connectionRad from pnt (and no nearer, when push is set), moving it and
    // its speed by the elastic part of the gap, then taking up hostVel by adaptVel.
    public void ConnectToPoint(Vector2 pnt, float connectionRad, bool push, float elasticity, Vector2 hostVel, float adaptVel, float exaggerateVel)
    {
        float dist = Vector2.Distance(pos, pnt);
        if (!push && dist <= connectionRad)
            return;
        Vector2 move = RWCustom.Custom.DirVec(pos, pnt) * ((dist - connectionRad) * (1f - elasticity));
        pos += move;
        vel = Vector2.Lerp(vel + move, hostVel, adaptVel);
    }
}

public class TailSegment : BodyPart
{
    public float rad, connectionRad;
    public TailSegment connectedSegment;

    public TailSegment(GraphicsModule ow, float rad, float conRad, TailSegment connectedSegment, float surfaceFric, float airFriction, float affectPrevious, bool pullInPreviousPosition) : base(ow)
    {
        this.rad = rad;
        connectionRad = conRad;
        this.connectedSegment = connectedSegment;
    }

    public float StretchedRad => rad;

    // Falls, and hangs from the segment before it, the first one from the hip chunk.
    public override void Update()
    {
        vel.y -= 0.9f;
        base.Update();
        ConnectToPoint(connectedSegment?.pos ?? owner.owner.bodyChunks[1].pos, connectionRad, false, 0f, new Vector2(0f, 0f), 0f, 0f);
    }
}

// Sprites 0 to 11: 2 is the tail mesh (a four-segment tail), 3 the head and 9 the face.
public class PlayerGraphics : GraphicsModule
{
    public Player player;
    public TailSegment[] tail;
    public Vector2 lookDirection;
    public float breath, lastBreath, malnourished;
    public Vector2[,] drawPositions;

    public PlayerGraphics(PhysicalObject ow) : base(ow) => On.PlayerGraphics.Around(Ctor)(this, ow);
    static void Ctor(PlayerGraphics self, PhysicalObject ow)
    {
        self.player = (Player)ow;
        self.drawPositions = new Vector2[ow.bodyChunks.Length, 2];
        self.tail = new TailSegment[4];
        for (int i = 0; i < self.tail.Length; i++)
            self.tail[i] = new TailSegment(self, 6f - i, 4f, i > 0 ? self.tail[i - 1] : null, 0.85f, 1f, 0.5f, true);
        self.bodyParts = new[] { new BodyPart(self) }.Concat(self.tail).ToArray();
    }

    public void Update() => On.PlayerGraphics.Around(UpdateBody)(this);
    static void UpdateBody(PlayerGraphics self)
    {
        self.malnourished = self.player.Malnourished ? 1f : 0f;
        self.lastBreath = self.breath;
        self.breath += 0.0125f;
        for (int i = 0; i < self.player.bodyChunks.Length; i++)
        {
            self.drawPositions[i, 1] = self.drawPositions[i, 0];
            self.drawPositions[i, 0] = self.player.bodyChunks[i].pos;
        }
        foreach (BodyPart part in self.bodyParts)
            part.Update();
    }

    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => On.PlayerGraphics.Around(InitiateSpritesBody)(this, sLeaser, rCam);
    static void InitiateSpritesBody(PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[12];
        for (int i = 0; i < sLeaser.sprites.Length; i++)
            sLeaser.sprites[i] = new FSprite(i == 3 ? "HeadA0" : i == 9 ? "FaceA0" : "Futile_White");
        sLeaser.sprites[2] = new TriangleMesh("Futile_White", Enumerable.Range(0, 13).Select(i => new TriangleMesh.Triangle(i, i + 1, i + 2)).ToArray());
        self.AddToContainer(sLeaser, rCam, null);
    }

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) => On.PlayerGraphics.Around(AddToContainerBody)(this, sLeaser, rCam, newContatiner);
    static void AddToContainerBody(PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner = newContatiner ?? rCam.ReturnFContainer("Midground");
        for (int i = 0; i < 12; i++)
            newContatiner.AddChild(sLeaser.sprites[i]);
    }

    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) => On.PlayerGraphics.Around(DrawSpritesBody)(this, sLeaser, rCam, timeStacker, camPos);
    /// <summary>
    /// This stub always sets HeadA0 and FaceA0 and places only the head and face sprites, at the
    /// head chunk; the game's own draw picks varying head and face frames and places every sprite.
    /// </summary>
    static void DrawSpritesBody(PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        Vector2 head = Vector2.Lerp(self.drawPositions[0, 1], self.drawPositions[0, 0], timeStacker) - camPos;
        sLeaser.sprites[3].element = Futile.atlasManager.GetElementWithName("HeadA0");
        sLeaser.sprites[9].element = Futile.atlasManager.GetElementWithName("FaceA0");
        sLeaser.sprites[3].SetPosition(head);
        sLeaser.sprites[9].SetPosition(head);
    }

    public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) => On.PlayerGraphics.Around(ApplyPaletteBody)(this, sLeaser, rCam, palette);
    /// <summary>
    /// Paints all twelve sprites white for every slugcat, where the game colours them with the
    /// slugcat's body colour.
    /// </summary>
    static void ApplyPaletteBody(PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
        for (int i = 0; i < 12; i++)
            sLeaser.sprites[i].color = new Color(1f, 1f, 1f);
    }

    public Color HypothermiaColorBlend(Color oldCol) => Color.Lerp(oldCol, new Color(0.2f, 0.3f, 0.9f), player.Hypothermia);

    public class AxolotlScale : BodyPart
    {
        public float length, width;
        public AxolotlScale(GraphicsModule cosmeticOwner) : base(cosmeticOwner) { }
    }
}

public class VultureMask : PhysicalObject
{
    public AbstractVultureMask AbstrMsk;
    public MoreSlugcats.VultureMaskGraphics maskGfx;
    public float donned;
    // The way the mask faces: sprite 0's frame goes from 0 (up) to 8 (down).
    public Vector2 rotation = new Vector2(0f, 1f);

    public VultureMask(AbstractVultureMask abstractMask)
    {
        AbstrMsk = abstractMask;
        bodyChunks = new[] { new BodyChunk(new Vector2(100f, 110f)) };
        maskGfx = new MoreSlugcats.VultureMaskGraphics(this, abstractMask.colorSeed);
    }

    public class AbstractVultureMask
    {
        public bool scavKing;
        public int colorSeed;
    }
}

namespace MoreSlugcats
{
    public class VultureMaskGraphics
    {
        public PhysicalObject attachedTo;
        public HSLColor ColorA, ColorB;
        public Color blackColor;
        public string overrideSprite;
        public int BaseTotalSprites => 4;

        public VultureMaskGraphics(PhysicalObject attachedTo, int colorSeed)
        {
            this.attachedTo = attachedTo;
            GenerateColor(colorSeed);
        }

        public void GenerateColor(int colorSeed) => On.MoreSlugcats.VultureMaskGraphics.Around(GenerateColorBody)(this, colorSeed);
        static void GenerateColorBody(VultureMaskGraphics self, int colorSeed)
        {
            System.Random random = new System.Random(colorSeed);
            self.ColorA = new HSLColor((float)random.NextDouble(), 0.6f, 0.5f);
            self.ColorB = new HSLColor((float)random.NextDouble(), 0.6f, 0.6f);
            self.blackColor = new Color(0f, 0f, 0f);
        }

        public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => On.MoreSlugcats.VultureMaskGraphics.Around(InitiateSpritesBody)(this, sLeaser, rCam);
        static void InitiateSpritesBody(VultureMaskGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) =>
            sLeaser.sprites = Enumerable.Range(0, self.BaseTotalSprites).Select(_ => new FSprite("KrakenMask0")).ToArray();

        public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) => On.MoreSlugcats.VultureMaskGraphics.Around(AddToContainerBody)(this, sLeaser, rCam, newContatiner);
        static void AddToContainerBody(VultureMaskGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            newContatiner = newContatiner ?? rCam.ReturnFContainer("Items");
            for (int i = 0; i < self.BaseTotalSprites; i++)
                newContatiner.AddChild(sLeaser.sprites[i]);
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) => On.MoreSlugcats.VultureMaskGraphics.Around(DrawSpritesBody)(this, sLeaser, rCam, timeStacker, camPos);
        static void DrawSpritesBody(VultureMaskGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            int frame = (int)(Mathf.Abs(RWCustom.Custom.VecToDeg(((VultureMask)self.attachedTo).rotation)) / 22.5f + 0.5f);
            for (int i = 0; i < self.BaseTotalSprites; i++)
                sLeaser.sprites[i].SetPosition(self.attachedTo.bodyChunks[0].pos - camPos);
            sLeaser.sprites[0].element = Futile.atlasManager.GetElementWithName((self.overrideSprite ?? "KrakenMask") + frame);
        }

        public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) => On.MoreSlugcats.VultureMaskGraphics.Around(ApplyPaletteBody)(this, sLeaser, rCam, palette);
        static void ApplyPaletteBody(VultureMaskGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) => self.blackColor = palette.blackColor;
    }
}

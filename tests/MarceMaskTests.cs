/*
 * Runs xUnit checks of the plug-in against the stubbed game. The tests share the "Game"
 * collection, so one GameFixture enables the plug-in, runs OnModsInit and captures the console
 * once for all of them. Each test builds slugcats and vulture masks with the helpers below and
 * calls the hooked stub methods as the game would. It then reads back tail and whisker parts,
 * sprite names, order and colours, and whether a mask is marked. The hook events, the atlas
 * manager, the fixture's options and the ModManager flags are static or shared, and the
 * constructor resets the flags before each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MarceMasks;
using UnityEngine;
using Xunit;

// The host's part, once for the whole run: the hook events and Plugin.AppliedAlready are static.
public class GameFixture
{
    /// <summary>
    /// Gathers every console line, including the plug-in's Logger lines, which the BepInEx stub
    /// writes there.
    /// </summary>
    public readonly StringWriter Log = new StringWriter();
    public readonly RainWorld RainWorld = new RainWorld();

    public GameFixture()
    {
        // Set before the plug-in is made, so its log lines land in Log.
        Console.SetOut(Log);
        new Plugin().OnEnable();
        RainWorld.OnModsInit();
    }
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> { }

[Collection("Game")]
public class MarceMaskTests
{
    static readonly SlugcatStats.Name Gourmand = MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Gourmand;
    static readonly Color Pink = new Color(0.9607843f, 0.27450982f, 1f);
    readonly GameFixture game;
    readonly RoomCamera camera = new RoomCamera();

    public MarceMaskTests(GameFixture game)
    {
        this.game = game;
        // Tests change these static flags themselves, so each test starts with More Slugcats on
        // and Jolly Coop off.
        ModManager.MSC = true;
        ModManager.JollyCoop = false;
    }

    static PlayerGraphics Slugcat(SlugcatStats.Name name, int playerNumber = 0) => new PlayerGraphics(new Player(name, playerNumber) { room = new Room() });

    static VultureMask Mask(bool scavKing = false) => new VultureMask(new VultureMask.AbstractVultureMask { scavKing = scavKing });

    static bool Marked(VultureMask mask) => YourMaskClass.MaskData(mask.AbstrMsk).isMarced;

    static void Press(Player player, bool pickUp)
    {
        // Shifts the last state into input[1] first, so two calls with pickUp true read as a press
        // and then a hold.
        player.input[1] = player.input[0];
        player.input[0].pckp = pickUp;
        player.GrabUpdate(false);
    }

    RoomCamera.SpriteLeaser Sprites(PlayerGraphics graphics)
    {
        RoomCamera.SpriteLeaser sLeaser = new RoomCamera.SpriteLeaser();
        graphics.InitiateSprites(sLeaser, camera);
        return sLeaser;
    }

    static VultureMask MarkedMask(Player player)
    {
        VultureMask mask = Mask();
        // A new player's inputs are all false, so this one Press is a fresh press.
        player.Grab(mask, 0);
        Press(player, true);
        return mask;
    }

    // The mask's holder is drawn first, as its face is read from there; the mask turned sideways (frame 4).
    RoomCamera.SpriteLeaser DrawnTwice(VultureMask mask, float donned)
    {
        // Null when nothing holds the mask, and then no holder is drawn.
        PlayerGraphics holder = (PlayerGraphics)mask.grabbedBy.FirstOrDefault()?.grabber.graphicsModule;
        holder?.DrawSprites(Sprites(holder), camera, 1f, default);
        RoomCamera.SpriteLeaser sLeaser = Sprites(mask);
        mask.donned = donned;
        // Sideways gives frame 4: VecToDeg of (1, 0) is 90, and 90 / 22.5 + 0.5 = 4.5 is cut to 4
        // by the stub's draw.
        mask.rotation = new Vector2(1f, 0f);
        mask.maskGfx.DrawSprites(sLeaser, camera, 1f, default);
        mask.maskGfx.DrawSprites(sLeaser, camera, 1f, default);
        return sLeaser;
    }

    RoomCamera.SpriteLeaser Sprites(VultureMask mask)
    {
        RoomCamera.SpriteLeaser sLeaser = new RoomCamera.SpriteLeaser();
        mask.maskGfx.InitiateSprites(sLeaser, camera);
        mask.maskGfx.AddToContainer(sLeaser, camera, null);
        return sLeaser;
    }

    [Fact]
    public void Start_loads_the_three_atlases_and_adds_the_mask_draw_hook_once()
    {
        game.RainWorld.OnModsInit();

        // The stub keeps atlas names by file name, in loading order, and would list one again if
        // it were loaded again, so three names show the second OnModsInit above loaded nothing.
        Assert.Equal(new[] { "MarceMaskAtlas", "MarceMaskUnderAtlas", "head" }, Futile.atlasManager.atlasNames);
        foreach (string name in new[] { "MarceMask8", "MarceMaskUnder0", "MarceSprites_HeadA17" })
            Assert.Equal(name, Futile.atlasManager.GetElementWithName(name).name);
        Assert.Single(game.Log.ToString().Split('\n'), line => line.Contains("Atlases loaded!"));
        // The stub's event is field-like, so its backing field has the event's name; one entry
        // means the second OnModsInit added no hook.
        Delegate drawHooks = (Delegate)typeof(On.MoreSlugcats.VultureMaskGraphics).GetField("DrawSprites", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.Single(drawHooks.GetInvocationList());
    }

    [Fact]
    public void Gourmand_and_Watcher_get_the_look_and_White_without_More_Slugcats()
    {
        Assert.Equal(6, Slugcat(Gourmand).tail.Length);
        Assert.Equal(6, Slugcat(Watcher.WatcherEnums.SlugcatStatsName.Watcher).tail.Length);
        ModManager.MSC = false;
        Assert.Equal(6, Slugcat(SlugcatStats.Name.White).tail.Length);
    }

    [Fact]
    public void White_with_More_Slugcats_keeps_its_tail_and_gets_no_whiskers()
    {
        PlayerGraphics graphics = Slugcat(SlugcatStats.Name.White);

        Assert.Equal(4, graphics.tail.Length);
        Assert.Equal(12, Sprites(graphics).sprites.Length);
    }

    [Fact]
    public void Jolly_Coop_gives_the_look_only_to_players_named_marce()
    {
        ModManager.JollyCoop = true;
        // Index 0 is player number 0; player 1 has no custom name, so JollyCustom calls it Player
        // 2 and its Gourmand keeps the stub's four segments.
        game.RainWorld.options.jollyPlayerOptionsArray[0].customPlayerName = "Marce";

        Assert.Equal(6, Slugcat(SlugcatStats.Name.White, 0).tail.Length);
        Assert.Equal(4, Slugcat(Gourmand, 1).tail.Length);
    }

    [Fact]
    public void Whiskers_follow_the_head_on_their_own_sides_and_six_tail_segments_replace_the_old()
    {
        PlayerGraphics graphics = Slugcat(Gourmand);
        PlayerGraphics.AxolotlScale[] whiskers = graphics.GetGraph().whiskers;

        Assert.Equal(new[] { 15f, 15f, 12.4f, 12.4f }, whiskers.Select(w => (float)Math.Round(w.length, 1)));
        Assert.Equal(graphics.tail, graphics.bodyParts.OfType<TailSegment>());
        // Seven is the stub's one plain part plus the six segments, so the whiskers are not in
        // bodyParts, though Update moves them.
        Assert.Equal(7, graphics.bodyParts.Length);
        for (int frame = 0; frame < 40; frame++)
            graphics.Update();
        // After 40 frames whiskers 2 and 3 lie more than 5 right of 0 and 1, one pair on each
        // side.
        Assert.True(whiskers[2].pos.x > whiskers[0].pos.x + 5f);
        Assert.True(whiskers[3].pos.x > whiskers[1].pos.x + 5f);

        // The body jumps 60 right; 40 more frames must bring each whisker back within its length
        // plus 6 of the head chunk.
        foreach (BodyChunk chunk in graphics.player.bodyChunks)
            chunk.pos += new Vector2(60f, 0f);
        for (int frame = 0; frame < 40; frame++)
            graphics.Update();
        Assert.All(whiskers, w => Assert.True(Vector2.Distance(w.pos, graphics.player.bodyChunks[0].pos) < w.length + 6f));
    }

    [Fact]
    public void Whisker_sprites_stand_in_front_of_the_head_and_the_new_head_and_tail_are_drawn()
    {
        PlayerGraphics graphics = Slugcat(Gourmand);
        RoomCamera.SpriteLeaser sLeaser = Sprites(graphics);
        TriangleMesh tailMesh = (TriangleMesh)sLeaser.sprites[2];
        var midground = camera.ReturnFContainer("Midground").children;

        // Twenty is the twelve stub sprites plus eight whisker sprites, which follow the head
        // sprite, sprite 3, in Midground.
        Assert.Equal(20, sLeaser.sprites.Length);
        Assert.Equal(sLeaser.sprites.Skip(12), midground.Skip(midground.IndexOf(sLeaser.sprites[3]) + 1).Take(8));
        // The stub mesh sizes its vertices as the highest triangle index plus one, so index 22 is
        // the last, checked against the tail's end below.
        Assert.Equal(21, tailMesh.triangles.Length);
        Assert.Equal(23, tailMesh.vertices.Length);

        graphics.Update();
        graphics.DrawSprites(sLeaser, camera, 1f, default);
        graphics.DrawSprites(sLeaser, camera, 1f, default);
        // The stub's draw sets HeadA0, and the plug-in's head element replaces it.
        Assert.Equal("MarceSprites_HeadA0", sLeaser.sprites[3].element.name);
        Assert.Equal(sLeaser.sprites[9].x - 7f, sLeaser.sprites[12].x);
        Assert.Equal(sLeaser.sprites[9].x + 7f, sLeaser.sprites[15].x);
        Assert.Equal(graphics.tail[5].pos, tailMesh.vertices[22]);
        // The plug-in keeps the face element name per PlayerGraphics; the mask's draw reads it.
        Assert.Equal("FaceA0", global::YourGraphicsClass.GetMaskGraph(graphics).elementName);

        graphics.ApplyPalette(sLeaser, camera, new RoomPalette());
        Assert.Equal(sLeaser.sprites[0].color, sLeaser.sprites[12].color);
        Assert.Equal(Pink, sLeaser.sprites[16].color);
    }

    [Fact]
    public void Whisker_colour_greys_when_malnourished()
    {
        PlayerGraphics graphics = Slugcat(Gourmand);
        RoomCamera.SpriteLeaser sLeaser = Sprites(graphics);
        graphics.player.Malnourished = true;
        graphics.Update();

        graphics.ApplyPalette(sLeaser, camera, new RoomPalette());

        // The stub's Update sets malnourished to 1 here, and the pink is blended 0.4 of the way to
        // grey.
        Assert.Equal(Color.Lerp(Pink, Color.gray, 0.4f), sLeaser.sprites[16].color);
    }

    [Fact]
    public void A_fresh_press_by_the_Gourmand_marks_every_held_mask()
    {
        Player player = Slugcat(Gourmand).player;
        VultureMask[] masks = { Mask(), Mask() };
        player.Grab(masks[0], 0);
        player.Grab(masks[1], 1);

        // One fresh press marks both held masks and plays the mark sound once for each.
        Press(player, true);

        Assert.All(masks, mask =>
        {
            Assert.True(Marked(mask));
            Assert.Equal(new HSLColor(1f, 1f, 1f), mask.maskGfx.ColorA);
            Assert.Equal(new HSLColor(1f, 1f, 1f), mask.maskGfx.ColorB);
            Assert.Equal(Color.gray, mask.maskGfx.blackColor);
        });
        Assert.Equal(new[] { SoundID.SS_AI_Give_The_Mark_Boom, SoundID.SS_AI_Give_The_Mark_Boom }, player.room.playedSounds);
    }

    [Fact]
    public void Nothing_is_marked_by_a_held_button_another_slugcat_or_a_king_mask()
    {
        Player held = Slugcat(Gourmand).player, white = Slugcat(SlugcatStats.Name.White).player, king = Slugcat(Gourmand).player;
        VultureMask heldMask = Mask(), whiteMask = Mask(), kingMask = Mask(scavKing: true);
        // Pressed before the grab, so the next Press is a hold.
        Press(held, true);
        held.Grab(heldMask, 0);
        white.Grab(whiteMask, 0);
        king.Grab(kingMask, 0);

        Press(held, true);
        Press(white, true);
        Press(king, true);

        Assert.False(Marked(heldMask) || Marked(whiteMask) || Marked(kingMask));
        Assert.Empty(held.room.playedSounds.Concat(white.room.playedSounds).Concat(king.room.playedSounds));
        // Unlike a plain mask's six, the king mask keeps only the stub's four sprites.
        Assert.Equal(kingMask.maskGfx.BaseTotalSprites, Sprites(kingMask).sprites.Length);
    }

    [Fact]
    public void A_marked_mask_stays_white_with_grey_black_through_GenerateColor_and_ApplyPalette()
    {
        VultureMask mask = MarkedMask(Slugcat(Gourmand).player);

        // A new colour roll and the palette's black both leave a marked mask white with grey
        // black.
        mask.maskGfx.GenerateColor(3);
        Assert.Equal(new HSLColor(1f, 1f, 1f), mask.maskGfx.ColorA);
        Assert.Equal(Color.gray, mask.maskGfx.blackColor);
        mask.maskGfx.ApplyPalette(new RoomCamera.SpriteLeaser(), camera, new RoomPalette());
        Assert.Equal(Color.gray, mask.maskGfx.blackColor);
    }

    [Fact]
    public void A_marked_mask_worn_by_the_player_draws_as_MarceMask_front_on_with_the_face()
    {
        VultureMask plain = Mask();
        RoomCamera.SpriteLeaser unmarked = Sprites(plain);
        // A plain mask gets two sprites beyond the stub's four, hidden and, with no container
        // given, put in Items with the rest.
        Assert.Equal(6, unmarked.sprites.Length);
        Assert.All(unmarked.sprites.Skip(4), sprite =>
        {
            Assert.False(sprite.isVisible);
            Assert.Same(camera.ReturnFContainer("Items"), sprite.container);
        });
        plain.maskGfx.AddToContainer(unmarked, camera, camera.ReturnFContainer("Foreground"));
        Assert.All(unmarked.sprites, sprite => Assert.Same(camera.ReturnFContainer("Foreground"), sprite.container));

        RoomCamera.SpriteLeaser maskSprites = DrawnTwice(MarkedMask(Slugcat(Gourmand).player), 1f);

        // Worn by a standing player, the marked mask shows frame 0 though turned sideways, and
        // sprite 5 shows the face its holder drew.
        Assert.Equal("MarceMask0", maskSprites.sprites[0].element.name);
        Assert.Equal("MarceMaskUnder0", maskSprites.sprites[4].element.name);
        Assert.True(maskSprites.sprites[5].isVisible);
        Assert.Equal("FaceA0", maskSprites.sprites[5].element.name);
    }

    [Fact]
    public void A_marked_mask_keeps_its_frame_and_hides_the_face_unless_worn_by_a_player_standing()
    {
        Player player = Slugcat(Gourmand).player;
        VultureMask mask = MarkedMask(player);

        RoomCamera.SpriteLeaser maskSprites = DrawnTwice(mask, 0.5f);
        // Half donned, the mask keeps the sideways frame 4 on both layers and hides the face.
        Assert.Equal("MarceMask4", maskSprites.sprites[0].element.name);
        Assert.Equal("MarceMaskUnder4", maskSprites.sprites[4].element.name);
        Assert.False(maskSprites.sprites[5].isVisible);

        player.bodyMode = Player.BodyModeIndex.Crawl;
        // Crawling, fully donned, it still keeps frame 4, with the face shown.
        maskSprites = DrawnTwice(mask, 1f);
        Assert.Equal("MarceMask4", maskSprites.sprites[0].element.name);
        Assert.True(maskSprites.sprites[5].isVisible);

        mask.grabbedBy.Clear();
        Assert.False(DrawnTwice(mask, 1f).sprites[5].isVisible);
    }
}

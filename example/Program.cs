// The start: does the host's part, as the mod loader and the game would, and prints what came out.
using System;
using System.Linq;
using MarceMasks;

ModManager.MSC = true;
RainWorld rainWorld = new RainWorld();
new Plugin().OnEnable();
rainWorld.OnModsInit();

Player player = new Player(MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Gourmand, 0) { room = new Room() };
PlayerGraphics graphics = new PlayerGraphics(player);
VultureMask mask = new VultureMask(new VultureMask.AbstractVultureMask());
RoomCamera camera = new RoomCamera();
RoomCamera.SpriteLeaser playerLeaser = new RoomCamera.SpriteLeaser(), maskLeaser = new RoomCamera.SpriteLeaser();
graphics.InitiateSprites(playerLeaser, camera);
mask.maskGfx.InitiateSprites(maskLeaser, camera);
mask.maskGfx.AddToContainer(maskLeaser, camera, null);
player.Grab(mask, 0);
mask.donned = 1f;

// Pick-up is up on the first frame, pressed on the second and held on the third.
for (int frame = 0; frame < 3; frame++)
{
    player.input[1] = player.input[0];
    player.input[0].pckp = frame > 0;
    player.GrabUpdate(false);
    graphics.Update();
    graphics.DrawSprites(playerLeaser, camera, 1f, default);
    mask.maskGfx.DrawSprites(maskLeaser, camera, 1f, default);
}
graphics.ApplyPalette(playerLeaser, camera, new RoomPalette());
mask.maskGfx.ApplyPalette(maskLeaser, camera, new RoomPalette());

Console.WriteLine($"Head sprite: {playerLeaser.sprites[3].element.name}");
Console.WriteLine($"Whiskers: {graphics.GetGraph().whiskers.Length}, whisker sprites: {playerLeaser.sprites.Length - 12}, tail segments: {graphics.tail.Length}");
Console.WriteLine($"Sounds played: {string.Join(", ", player.room.playedSounds)}");
Console.WriteLine($"Mask marked: {YourMaskClass.MaskData(mask.AbstrMsk).isMarced}");
Console.WriteLine($"Mask sprites: {string.Join(", ", maskLeaser.sprites.Select(s => s.element.name + (s.isVisible ? "" : " (hidden)")))}");

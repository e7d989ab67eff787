/*
 * Runs the example scenes through Host and checks them: each test starts with Begin, holds
 * controls for counted frames through Host.Play, then looks up components in the running scene,
 * reads TextMeshPro texts, or searches the console lines the stubs print into output. Frames last
 * 1/60 s and physics steps 0.02 s, so frame counts convert to seconds. Join, Hit and Spawned wrap
 * the usual press, shot and count.
 */
using System.IO;
using System.Linq;
using SinputSystems;
using UnityEngine;
using Xunit;

// The stand-ins keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the scenes that example/ builds on the stand-ins' frame loop and input, from a fresh scene each test.
/// </summary>
public class JobTests
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own empty
    /// writer; Begin routes the console into it.
    /// </summary>
    StringWriter output = new StringWriter();

    /// <summary>
    /// The first of the two frames applies the queued scene, building it and running Start.
    /// Time.time is never reset, so each test's timings count from its own start.
    /// </summary>
    void Begin(string scene){
        System.Console.SetOut(output);
        Host.Start(scene);
        Host.Play(2);
    }

    static T[] All<T>(){ return Object.FindObjectsOfType<T>(); }
    static T One<T>(){ return Object.FindObjectOfType<T>(); }
    static string[] Texts(){ return All<TMPro.TextMeshPro>().Select(t => t.text).ToArray(); }

    /// <summary>
    /// One frame with the control held makes a press; the empty frame releases it so the next Join
    /// can press again. Ships come back in creation order, so the newest is last, and a refused
    /// join returns the previous last ship.
    /// </summary>
    static MedicController Join(string control){
        Host.Play(1, control);
        Host.Play(1);
        return All<MedicController>().Last();
    }

    // A bullet from just ahead of the ship, then time for the invulnerability to pass.
    static void Hit(MedicController ship){
        // With the ship still, spheres of radius 0.5 and 0.15 meet once the bullet has covered
        // 0.35 units, about two 0.02 s physics steps at 10 units a second; the 30 frames last half
        // a second.
        One<BulletSpawner>().SpawnBullet(ship.transform.position + Vector3.forward, Vector3.back * 10);
        Host.Play(30);
    }

    /// <summary>
    /// Counts bullets present after the frames and not before, so a bullet that spawns and is
    /// destroyed within them is missed.
    /// </summary>
    static Bullet[] Spawned(int frames){
        Bullet[] before = All<Bullet>();
        Host.Play(frames);
        return All<Bullet>().Except(before).ToArray();
    }

    [Fact]
    public void TitleStartsRebindsOrQuits(){
        Begin("Title");
        Host.Play(1, "gamepad2:Fire");
        Host.Play(1);
        Assert.NotNull(One<BulletSpawner>());
        Begin("Title");
        Host.Play(1, "keyboard:Reset");
        Host.Play(1);
        Assert.NotNull(One<RebindQuit>());
        Begin("Title");
        Host.Play(1, "keyboard:Cancel");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void TitleTakesOneActionAFrameFireFirst(){
        Begin("Title");
        // All three pressed in one frame and Fire wins; without Fire, Reset wins over Cancel and
        // the game does not quit.
        Host.Play(1, "keyboard:Cancel", "keyboard:Reset", "keyboard:Fire");
        Host.Play(1);
        Assert.NotNull(One<BulletSpawner>());
        Begin("Title");
        Host.Play(1, "keyboard:Cancel", "keyboard:Reset");
        Host.Play(1);
        Assert.NotNull(One<RebindQuit>());
        Assert.False(Engine.quit);
    }

    [Fact]
    public void RebindingButtonReturnsToTitle(){
        Begin("Rebinding");
        // Build set click for the Rebinding scene during Begin's frames.
        Host.click();
        Host.Play(1);
        Assert.NotNull(One<Title>());
    }

    [Fact]
    public void ResetDuringPlayReturnsToTitle(){
        Begin("Game");
        Host.Play(1, "keyboard:Reset");
        Host.Play(1);
        Assert.NotNull(One<Title>());
    }

    [Fact]
    public void FirePressJoinsAShipForItsSlot(){
        Begin("Game");
        Host.Play(1, "gamepad1:Fire");
        MedicController ship = One<MedicController>();
        Assert.Equal(InputDeviceSlot.gamepad1, ship.slot);
        // One frame after the press the ship exists, at scale 0.01, in the first free material.
        Assert.Equal(0.01f, ship.transform.localScale.x);
        Assert.Equal("red", ship.material.name);
    }

    [Fact]
    public void JoiningTakesOneShipASlotTheFirstFreeMaterialAndOnlyDuringThePause(){
        Begin("Game");
        MedicController first = Join("gamepad1:Fire");
        // A second press on the same slot adds no ship, and the P2 keyboard join gets slot
        // gamepad16.
        Join("gamepad1:Fire");
        MedicController p2 = Join("keyboard:FireP2Keyboard");
        Assert.Equal(2, All<MedicController>().Length);
        Assert.Equal(InputDeviceSlot.gamepad16, p2.slot);
        Assert.Equal("blue", p2.material.name);

        Host.Play(30, "keyboard:HorizontalP2Keyboard=1");
        // Five hits destroy the first ship and free red, which the next join takes; blue is still
        // held, so the join after gets green.
        for (int i = 0; i < 5; i++){
            Hit(first);
        }
        Assert.Equal("red", Join("gamepad2:Fire").material.name);
        Assert.Equal("green", Join("gamepad1:Fire").material.name);

        // After 300 frames, five seconds, a new press no longer adds a ship.
        Host.Play(300);
        Join("gamepad3:Fire");
        Assert.Equal(3, All<MedicController>().Length);
    }

    [Fact]
    public void ShipsFlyOnTheirSlotsGrowAndWearTheirMaterial(){
        Begin("Game");
        MedicController p2 = Join("keyboard:FireP2Keyboard");
        // The gamepad16 ship ends near z -3 although gamepad16:Vertical=1 is held at the same
        // time.
        Host.Play(30, "keyboard:VerticalP2Keyboard=-1", "gamepad16:Vertical=1");
        MedicController one = Join("keyboard:Fire");
        Host.Play(30, "keyboard:Horizontal=1");
        // Thirty frames are half a second, so about 3 units means about 6 units a second.
        Assert.InRange(one.transform.position.x, 2.8f, 3.2f);
        Assert.InRange(p2.transform.position.z, -3.2f, -2.8f);
        Assert.Equal(0, p2.transform.position.x);
        Assert.Equal(0.25f, p2.transform.localScale.x, 0.01f);
        Assert.All(p2.GetComponentsInChildren<Renderer>(), r => Assert.Equal("red", r.material.name));
    }

    [Fact]
    public void ShipsCloserThanOneUnitPushApart(){
        Begin("Game");
        MedicController one = Join("keyboard:Fire"), two = Join("gamepad1:Fire");
        Host.Play(3, "gamepad1:Horizontal=1");
        Host.Play(60);
        Assert.InRange(Vector3.Distance(one.transform.position, two.transform.position), 1, 1.1f);
    }

    [Fact]
    public void HealShotRepairsAnotherShip(){
        Begin("Game");
        MedicController healer = Join("keyboard:Fire"), hurt = Join("gamepad1:Fire");
        // At about 6 units a second, 20 frames put the hurt ship about 2 units further along z
        // than the healer.
        Host.Play(20, "gamepad1:Vertical=1");
        Hit(hurt);
        Host.Play(1, "keyboard:Fire");
        HealBullet shot = One<HealBullet>();
        // The shot wears the healer's material, red for the first ship to join.
        Assert.Equal("red", shot.GetComponentInChildren<Renderer>().material.name);
        Host.Play(30, "keyboard:Fire");
        Assert.True(hurt.shards[0].activeSelf);
        Assert.False(shot);
        Host.Play(50, "keyboard:Fire");
        Assert.Empty(All<HealBullet>());
        Host.Play(15, "keyboard:Fire");
        Assert.Single(All<HealBullet>());
    }

    [Fact]
    public void RepairPassesTheShooterRestoresTheLatestShardAndLocksATenthOfASecond(){
        Begin("Game");
        MedicController hurt = Join("gamepad1:Fire");
        Host.Play(20, "gamepad1:Vertical=1");
        Join("keyboard:Fire");
        Join("gamepad2:Fire");
        Host.Play(2, "keyboard:Horizontal=-1");
        Hit(hurt);
        Hit(hurt);
        // Both healers fire at once; only shard 1, the last one lost, comes back, and one shot is
        // left.
        Host.Play(30, "keyboard:Fire", "gamepad2:Fire");
        Assert.False(hurt.shards[0].activeSelf);
        Assert.True(hurt.shards[1].activeSelf);
        Assert.Single(All<HealBullet>());
    }

    [Fact]
    public void BulletsDamageAndTheFifthHitKills(){
        Begin("Game");
        MedicController ship = Join("keyboard:Fire");
        Hit(ship);
        Assert.False(ship.shards[0].activeSelf);
        Assert.Empty(All<Bullet>());
        // Emit and PlayOneShot each print a line, so the text shows the burst came before the
        // sound.
        Assert.Contains("emit 20\nplay damaged", output.ToString());
        for (int i = 0; i < 4; i++){
            Hit(ship);
        }
        Assert.False(ship);
        Assert.Contains("emit 20\nemit 80\nplay explode", output.ToString());
        GameObject burst = One<ParticleSystem>().gameObject;
        Assert.Empty(One<MedicSpawner>().usedSlots);
        // The burst, sound and all, is gone 10 s later.
        Host.Play(601);
        // 601 frames run just past the 10 s.
        Assert.False(burst);
    }

    [Fact]
    public void HitsWithinInvulnerabilityDoNotCount(){
        Begin("Game");
        MedicController ship = Join("keyboard:Fire");
        One<BulletSpawner>().SpawnBullet(ship.transform.position + Vector3.forward, Vector3.back * 10);
        // The first bullet lands within these 6 frames; the next Hit's bullet arrives a few frames
        // later, inside the invulnerability, and the Hit after it, half a second on, counts.
        Host.Play(6);
        Hit(ship);
        Assert.True(ship.shards[1].activeSelf);
        Hit(ship);
        Assert.False(ship.shards[1].activeSelf);
    }

    [Fact]
    public void LevelsRunInTurnAndEndAtTheTitle(){
        Begin("Game");
        Join("keyboard:Fire");
        // Out of the patterns' reach.
        Host.Play(100, "keyboard:Horizontal=1");
        Assert.Equal(new[]{ ".redundancy.", "fire to join" }, Texts());
        Assert.True(One<TMPro.TextMeshPro>().transform.position.z < 8);
        Host.Play(50 * 60);
        Assert.Contains("..heartbreak..", Texts());
        Host.Play(61 * 60);
        Assert.Contains("...existence...", Texts());
        // Each level adds its own join text and the earlier ones stay.
        Assert.Equal(3, Texts().Count(t => t == "fire to join"));
        Assert.Contains("play track2", output.ToString());
        Assert.Contains("play track3", output.ToString());
        Host.Play(65 * 60);
        Assert.Contains("~complete~", Texts());
        Assert.Equal(3, Texts().Count(t => t == "fire to join"));
        Host.Play(9 * 60);
        Assert.NotNull(One<BulletSpawner>());
        Host.Play(60);
        Assert.NotNull(One<Title>());
    }

    [Fact]
    public void EmptyLevelsRestartAndTheFifthInARowReturnsToTitle(){
        Begin("Game");
        MedicController ship = Join("keyboard:Fire");
        // Shot down once the level runs, so its level restarts.
        Host.Play(310);
        for (int i = 0; i < 5; i++){
            Hit(ship);
        }
        Assert.False(ship);
        var shown = new System.Collections.Generic.HashSet<string>();
        while (!One<Title>()){
            shown.UnionWith(Texts());
            Host.Play(1);
        }
        Assert.Superset(new[]{ "fire to join\nreset in 3", "fire to join\nreset in 2", "fire to join\nreset in 1" }.ToHashSet(), shown);
        // Counts occurrences: text with six plays of track1 splits into seven parts.
        Assert.Equal(6, output.ToString().Split("play track1").Length - 1);
    }

    [Fact]
    public void PatternsSweepLineUpAndLeaveGaps(){
        Begin("Game");
        Join("keyboard:Fire");
        Host.Play(100, "keyboard:Horizontal=1");
        Host.Play(300);
        // Sixty frames of the first pattern give about ten bullets, all moving -4 in z with varied
        // x.
        Bullet[] sine = Spawned(60);
        Assert.InRange(sine.Length, 9, 11);
        Assert.All(sine, b => Assert.Equal(-4, b.GetComponent<Rigidbody>().velocity.z));
        Assert.True(sine.Select(b => b.GetComponent<Rigidbody>().velocity.x).Distinct().Count() > 5);

        Host.Play(600);
        Bullet[] lines = Spawned(30);
        Assert.All(lines, b => Assert.Equal(Vector3.back * 5, b.GetComponent<Rigidbody>().velocity));
        Assert.InRange(lines.Max(b => b.transform.position.x) - lines.Min(b => b.transform.position.x), 4, 6);

        Host.Play(1200);
        // One Spawned call per frame for 100 frames; only frames that spawned bullets count, and
        // each such row has 7.
        int[] rows = Enumerable.Range(0, 100).Select(i => Spawned(1).Length).Where(n => n > 0).ToArray();
        Assert.InRange(rows.Length, 1, 2);
        Assert.All(rows, n => Assert.Equal(7, n));
    }

    [Fact]
    public void ShotsPastFifteenUnitsDespawn(){
        Begin("Game");
        Join("keyboard:Fire");
        Host.Play(1, "keyboard:Fire");
        HealBullet heal = One<HealBullet>();
        // From x 14 at 5 units a second the bullet passes 15 after 0.2 s, 12 frames: alive at 10
        // frames, gone by 16.
        One<BulletSpawner>().SpawnBullet(Vector3.right * 14, Vector3.right * 5);
        Bullet bullet = One<Bullet>();
        Host.Play(10);
        Assert.True(bullet);
        Host.Play(6);
        Assert.False(bullet);
        Host.Play(154);
        Assert.True(heal);
        Host.Play(20);
        Assert.False(heal);
    }

    [Fact]
    public void LetterboxCropsToACentredSquare(){
        Begin("Game");
        Camera cam = One<Camera>();
        // 1080/1920 = 0.5625 of the width, centred, leaves (1 - 0.5625) / 2 = 0.21875 on each
        // side; portrait swaps the axes.
        Assert.Equal(new Rect(0.21875f, 0, 0.5625f, 1), cam.rect);
        Screen.width = 1080;
        Screen.height = 1920;
        // Screen is static, so finally restores the size for later tests.
        try {
            Host.Play(1);
            Assert.Equal(new Rect(0, 0.21875f, 1, 0.5625f), cam.rect);
        } finally {
            Screen.width = 1920;
            Screen.height = 1080;
        }
    }

    [Fact]
    public void GroundTurnsEachPhysicsStep(){
        Begin("Game");
        Transform ground = One<SpinGround>().transform;
        float before = ground.rotation.eulerAngles.y;
        // 60 frames are one second, about 50 physics steps of 0.02 s, so a turn of 1.46 to 1.54
        // means about 0.03 a step.
        Host.Play(60);
        Assert.InRange(ground.rotation.eulerAngles.y - before, 1.46f, 1.54f);
    }
}

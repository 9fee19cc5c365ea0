using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The tests share the stand-in's scene, clock and console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new scene for each test, and the host's moves that the tests share.
/// </summary>
public abstract class LevelTest
{
    /// <summary>
    /// Collects everything the run prints, including the [sound], [scene] and [application] lines
    /// that Count searches.
    /// </summary>
    protected readonly StringWriter output = new StringWriter();

    protected LevelTest()
    {
        // Reset comes before the console and prefs are set, so every test starts on an empty scene
        // and a fresh clock.
        Engine.Reset();
        Console.SetOut(output);
        PlayerPrefs.SetString("nowMap", "Map3"); // as the map screen sets them
        PlayerPrefs.SetString("nowLevel", "levelL5");
    }

    /// <summary>
    /// A mouse point offset from the sling's middle; Pull(level, -2f, 0f) is two units to its left,
    /// the pull most tests launch with.
    /// </summary>
    protected static Vector3 Pull(Level level, float dx, float dy)
    {
        return level.middlePos.position + new Vector3(dx, dy, 0f);
    }

    /// <summary>
    /// Turns seconds into Step calls at 0.02 s each, rounded to the nearest count: 0.26 gives 13
    /// steps, 2.84 gives 142, and 7.884 gives 394.2, so 394.
    /// </summary>
    protected static void Run(Level level, float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / 0.02f); i++)
        {
            level.Step();
        }
    }

    protected static Rigidbody2D Body(Component part)
    {
        return part.GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Only active scene objects are searched, and clones are found by the name Instantiate gives
    /// them, such as boom(Clone).
    /// </summary>
    protected static bool Exists(string name)
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.gameObject.name == name);
    }

    /// <summary>
    /// Counts non-overlapping occurrences by splitting the whole captured output: text found twice
    /// cuts it into three pieces, giving 2.
    /// </summary>
    protected int Count(string text)
    {
        return output.ToString().Split(text).Length - 1;
    }

    // A level with one plant of the type on the sling and one pig far off.
    protected static Level OnSling(string plantType, out Plant plant)
    {
        // The plant starts at x = -8 and the pig far to the right at x = 20; one Step runs before
        // the test acts.
        Level level = new Level();
        plant = level.AddPlant(plantType, -8f);
        level.AddPig("Pig", "Pig", 20f, 3f, 50f);
        level.Step();
        return level;
    }

    protected static GameObject BulletOf(string bulletType)
    {
        // bulletType sets what the bullet does on contact: RuleTests measure 21 damage for
        // PeaShooter and 3.45 for SunFlower on a plain pig.
        GameObject go = Level.Thing("bullet", "Bullet", 0f, 10f);
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<Bullet>().bulletType = bulletType;
        return go;
    }
}

/// <summary>
/// One test a job of the game, through the game's classes as the level's scene joins them.
/// </summary>
public class JobTests : LevelTest
{
    [Fact]
    public void DragAndReleaseLaunchesThePlant()
    {
        // Press on the plant, step, then drag two units left of the middle. The plant and the
        // inner end of both bands then sit at x = -7.2, a seat clone shows, and a 35-point
        // trajectory preview is drawn.
        Level level = OnSling("PeaShooter", out Plant plant);
        level.MouseTo(plant.transform.position);
        Input.Press(plant.gameObject);
        level.Step();
        level.MouseTo(Pull(level, -2f, 0f));
        level.Step();
        Assert.Equal(-7.2f, plant.transform.position.x, 3);
        Assert.Equal(-7.2f, plant.leftRenderer.GetPosition(1).x, 3);
        Assert.Equal(-7.2f, plant.rightRenderer.GetPosition(1).x, 3);
        Assert.True(Exists("seat(Clone)"));
        Assert.Equal(35, plant.TrajectoryLineRenderer.positionCount);

        // Release launches on the next Step. flied becomes 1 and the speed is 16.8 along x with no
        // y part, matching the purely horizontal pull. The right band snaps back to its anchor and
        // the seat clone is gone.
        Input.Release();
        level.Step();
        Assert.Equal(1, plant.flied);
        Assert.Equal(16.8f, Body(plant).velocity.x, 3);
        Assert.Equal(0f, Body(plant).velocity.y, 3);
        Assert.Equal(plant.rightPos.position.x, plant.rightRenderer.GetPosition(1).x, 3);
        Assert.False(Exists("seat(Clone)"));
        Assert.Equal(1, Count("[sound] fly"));
    }

    [Fact]
    public void PeaShooterFiresThreeBulletsAtTheMouse()
    {
        Level level = OnSling("PeaShooter", out Plant plant);
        level.Launch(plant, Pull(level, -2f, 0f));
        // The first bullet leaves at once, at speed 10 straight up toward the click five units
        // above. The second appears between 0.26 s and 0.30 s (steps 13 to 15), and the third by
        // 0.60 s.
        level.Click(plant.transform.position + new Vector3(0f, 5f, 0f));
        Assert.Single(GameObject.FindGameObjectsWithTag("Bullet"));
        Run(level, 0.26f);
        Assert.Single(GameObject.FindGameObjectsWithTag("Bullet"));
        Assert.Equal(10f, Body(GameObject.FindGameObjectsWithTag("Bullet")[0].transform).velocity.y, 3);
        Run(level, 0.04f);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Bullet").Length);
        Run(level, 0.3f);
        Assert.Equal(3, GameObject.FindGameObjectsWithTag("Bullet").Length);
    }

    [Fact]
    public void SunFlowerStopsAndEachOfItsTwelveBulletsComesToRest()
    {
        // A click anywhere stops the plant dead. Over the next 100 steps (2 s), each new
        // Bullet-tagged object is timed from the step it is first seen to the first later step it
        // stands still. For all twelve, that must take 0.39 to 0.83 s.
        Level level = OnSling("SunFlower", out Plant plant);
        level.Launch(plant, Pull(level, -2f, 0f));
        level.Click(Vector3.forward);
        Assert.Equal(0f, Body(plant).velocity.magnitude);
        var fired = new System.Collections.Generic.Dictionary<GameObject, float>();
        var rested = new System.Collections.Generic.Dictionary<GameObject, float>();
        for (int i = 0; i < 100; i++)
        {
            level.Step();
            foreach (GameObject bullet in GameObject.FindGameObjectsWithTag("Bullet"))
            {
                if (!fired.ContainsKey(bullet))
                {
                    fired[bullet] = Time.time;
                }
                else if (Body(bullet.transform).velocity.magnitude == 0f && !rested.ContainsKey(bullet))
                {
                    rested[bullet] = Time.time;
                }
            }
        }
        Assert.Equal(12, fired.Count);
        Assert.Equal(12, rested.Count);
        Assert.All(fired.Keys, bullet => Assert.InRange(rested[bullet] - fired[bullet], 0.39f, 0.83f));
        Assert.Equal(0, Count("Invoke:"));
    }

    [Fact]
    public void BullNutGrowsAndGainsMassAfterLaunch()
    {
        Level level = OnSling("BullNut", out Plant plant);
        level.Launch(plant, Pull(level, -2f, 0f));
        // The scale is still 1 after 0.26 s and has grown by 0.32 s.
        Run(level, 0.26f);
        Assert.Equal(1f, plant.transform.localScale.x);
        Run(level, 0.06f);
        // k is the scale over a base of 0.5. Either a factor from 2.2 to 2.8 or exactly 8 passes,
        // and mass must be 1.5 per unit of k: a scale of 1.25 gives k = 2.5 and mass 3.75.
        float k = plant.transform.localScale.x / 0.5f;
        Assert.True(k >= 2.2f && k <= 2.8f || k == 8f, "k = " + k);
        Assert.Equal(1.5f * k, Body(plant).mass, 3);
    }

    [Fact]
    public void SpikeweedSlidesOnTheGroundAndBreaks()
    {
        Level level = OnSling("Spikeweed", out Plant plant);
        level.Launch(plant, Pull(level, -2f, 0f));
        // Touching the ground turns the plant kinematic at a fixed 8.5 along x; it survives 0.3 s
        // of sliding and is gone within the next 0.2 s.
        Physics2D.Contact(plant.gameObject, level.ground);
        level.Step();
        Assert.True(Body(plant).isKinematic);
        Assert.Equal(8.5f, Body(plant).velocity.x);
        Run(level, 0.3f);
        Assert.False(plant == null);
        Run(level, 0.2f);
        Assert.True(plant == null);
    }

    [Fact]
    public void LandedPlantBreaksAndTheNextTakesTheSling()
    {
        Level level = OnSling("PeaShooter", out Plant plant);
        Plant next = level.AddPlant("SunFlower", -9f);
        level.Launch(plant, Pull(level, -2f, 0f));
        // Right after this ground contact flied reads 2.
        Physics2D.Contact(plant.gameObject, level.ground, true);
        Assert.Equal(2, plant.flied);
        Run(level, 2.9f);
        Assert.False(plant == null);
        // A single 0.2 s frame carries the clock from 2.9 s past the moment the plant breaks. Then
        // one boom clone exists, the next plant sits on the sling and the camera has moved to x 12
        // to 13.5.
        Engine.Frame(0.2f); // one slow frame
        Assert.True(plant == null);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.gameObject.name == "boom(Clone)");
        Assert.Equal(level.middlePos.position.x, next.transform.position.x);
        Assert.InRange(Camera.main.transform.position.x, 12f, 13.5f);
    }

    [Fact]
    public void PigIsHurtOnceThenBreaks()
    {
        Level level = OnSling("PeaShooter", out Plant plant);
        Pig pig = level.manager.pigs[0];
        // The plant's velocity before each Contact sets the strength of the hit. At speed 10 the
        // pig drops to 20 blood and shows its hurt sprite, at speed 1 it loses 3 more, and only
        // one hurt sound plays for the two hits.
        Body(plant).velocity = new Vector2(10f, 0f);
        Physics2D.Contact(pig.gameObject, plant.gameObject);
        Assert.Equal(20f, pig.pigBlood, 3);
        Assert.Same(pig.hurtSprite, pig.GetComponent<SpriteRenderer>().sprite);
        Body(plant).velocity = new Vector2(1f, 0f);
        Physics2D.Contact(pig.gameObject, plant.gameObject);
        Assert.Equal(17f, pig.pigBlood, 3);
        Assert.Equal(1, Count("[sound] Pig hurt"));

        Body(plant).velocity = new Vector2(10f, 0f);
        Physics2D.Contact(pig.gameObject, plant.gameObject);
        // The killing hit takes the pig out of the manager's list at once. Since Destroy waits for
        // the end of the frame, the object itself lasts until the next Step, which leaves a boom
        // clone and one death sound.
        Assert.Empty(level.manager.pigs);
        Assert.False(pig == null);
        level.Step();
        Assert.True(pig == null);
        Assert.True(Exists("boom(Clone)"));
        Assert.Equal(1, Count("[sound] Pig dead"));
    }

    [Fact]
    public void CapPigsObjectsOrbitItAndBreakWithIt()
    {
        Level level = new Level();
        Pig capPig = level.AddPig("CapPig", "SuperPig", 10f, 2f, 10f);
        // The three cap objects are set before the first Step, after which Cap-tagged objects are
        // in the scene.
        capPig.skillObjects = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            capPig.skillObjects[i] = Level.Thing("cap", "Cap", 0f, 0f, true);
        }
        level.Step();
        GameObject cap = GameObject.FindGameObjectsWithTag("Cap")[0];
        Vector3 before = cap.transform.position;
        Run(level, 0.5f);
        // After 0.5 s the cap sits exactly 2 from the pig yet has moved more than 1 unit, so it
        // circles rather than stays put.
        Assert.Equal(2f, Vector3.Distance(cap.transform.position, capPig.transform.position), 3);
        Assert.True(Vector3.Distance(cap.transform.position, before) > 1f);

        // One PeaShooter bullet breaks the cap pig, and its caps are gone with it after the next
        // Step.
        Physics2D.Contact(capPig.gameObject, BulletOf("PeaShooter"));
        level.Step();
        Assert.True(capPig == null);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Cap"));
    }

    [Fact]
    public void BangPigJumpsOnceWhenAPlantOrBulletComesNear()
    {
        Level level = new Level();
        Pig bangPig = level.AddPig("BangPig", "SuperPig", 10f, 2f, 50f);
        Pig second = level.AddPig("BangPig", "SuperPig", 30f, 2f, 50f);
        // Both pigs share one object array. The plant starts 3.1 from the first pig and a bullet
        // 3.9 from the second, and neither pig jumps on the first Step.
        bangPig.skillObjects = second.skillObjects = new GameObject[] { Level.Thing("bang", "Untagged", 0f, 0f, true) };
        GameObject plant = Level.Thing("plant", "Plant", 13.1f, 2f);
        Level.Thing("bullet", "Bullet", 33.9f, 2f);
        level.Step();
        Assert.Equal(0f, Body(bangPig).velocity.magnitude);
        Transform bang = UnityEngine.Object.FindObjectsOfType<Transform>().First(t => t.parent == bangPig.transform);
        float angle = bang.eulerAngles.z;

        // Moving the plant to 2.9 from the first pig sets off a jump: vertical speed 10 to 13.5
        // and horizontal speed one tenth of that. The second pig jumps in the same step, though
        // nothing near it moved.
        plant.transform.position = new Vector3(12.9f, 2f, 0f);
        level.Step();
        Assert.InRange(Body(bangPig).velocity.y, 10f, 13.5f);
        Assert.Equal(Body(bangPig).velocity.y / 10f, Math.Abs(Body(bangPig).velocity.x), 3);
        Assert.InRange(Body(second).velocity.y, 10f, 13.5f);
        Run(level, 0.3f);
        // Folds the change of angle into 0 to 180 across the wrap: going from 10 to 350 degrees
        // gives (340 + 540) % 360 - 180 = -20, so 20.
        float turned = Math.Abs(((bang.eulerAngles.z - angle) % 360f + 540f) % 360f - 180f);
        Assert.InRange(turned, 55f, 75f);

        // With the pig stopped, even a plant on top of it gives no second jump; the two bucket
        // sounds are one per pig.
        Body(bangPig).velocity = new Vector2(0f, 0f);
        plant.transform.position = bangPig.transform.position;
        level.Step();
        Assert.Equal(0f, Body(bangPig).velocity.magnitude);
        Assert.Equal(2, Count("[sound] bucket"));
    }

    [Fact]
    public void BucketPigPutsBucketsOnPigsUntilOneIsLeft()
    {
        Level level = new Level();
        Pig bucketPig = level.AddPig("BucketPig", "SuperPig", 10f, 2f, 50f);
        Animator anim = bucketPig.gameObject.AddComponent<Animator>();
        bucketPig.skillObjects = new GameObject[] { Level.Thing("bucket", "Untagged", 0f, 0f, true) };
        level.AddPig("Pig", "Pig", 14f, 2f, 50f);
        level.AddPig("Pig", "Pig", 18f, 2f, 50f);
        level.Step();
        // At 5.1 s isCreateBucket is set but no SoldierPig exists yet. After 142 more steps the
        // flag is off again, one soldier with 125 blood has appeared and a bucket clone shows.
        Run(level, 5.1f);
        Assert.True(anim.GetBool("isCreateBucket"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("SoldierPig"));
        Run(level, 2.84f);
        Assert.False(anim.GetBool("isCreateBucket"));
        GameObject soldier = Assert.Single(GameObject.FindGameObjectsWithTag("SoldierPig"));
        Assert.Equal(125f, soldier.GetComponent<Pig>().pigBlood);
        Assert.True(Exists("bucket(Clone)"));
        // After 394 more steps the second plain pig is a soldier too, and 5.5 s later the flag is
        // off.
        Run(level, 7.884f);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("SoldierPig").Length);
        Run(level, 5.5f);
        Assert.False(anim.GetBool("isCreateBucket"));
    }

    [Fact]
    public void EggVanishesAfterTouchingAPig()
    {
        Level level = new Level();
        Pig egg = level.AddPig("Egg", "Egg", 10f, 2f, 20f, false);
        Pig pig = level.AddPig("Pig", "Pig", 14f, 2f, 50f);
        level.Step();
        // The egg survives three steps after the contact and is gone after six, leaving only the
        // plain pig in the manager's list.
        Physics2D.Contact(egg.gameObject, pig.gameObject);
        Run(level, 0.06f);
        Assert.False(egg == null);
        Run(level, 0.06f);
        Assert.True(egg == null);
        Assert.Single(level.manager.pigs);
    }

    [Fact]
    public void WinShowsAStarForTheWinAndOneForEachUnusedPlant()
    {
        Level level = OnSling("PeaShooter", out Plant plant);
        level.AddPlant("SunFlower", -9f);
        // Blood 20 is below the 21 a PeaShooter bullet does, so this contact breaks the only pig.
        // With the SunFlower unused, no star shows before ShowStar and the first two show after
        // it.
        level.manager.pigs[0].pigBlood = 20f;
        Physics2D.Contact(level.manager.pigs[0].gameObject, BulletOf("PeaShooter"));
        level.Launch(plant, Pull(level, -2f, 0f));
        Run(level, 5.1f);
        Assert.True(level.manager.winPanel.activeSelf);
        Assert.All(level.manager.stars, star => Assert.False(star.activeSelf));
        level.manager.winPanel.GetComponent<Win>().ShowStar();
        Assert.Equal(new[] { true, true, false }, level.manager.stars.Select(star => star.activeSelf));
    }

    [Fact]
    public void LevelLabelReadsMapAndLevel()
    {
        Level level = new Level();
        // The label comes from the nowMap and nowLevel prefs: Map3 and levelL5 give 3 - 5, while
        // Map666 gives the endless-mode text.
        level.Step();
        Assert.Equal("3 - 5", level.label.text);

        // Reset clears the scene for the second Level; only nowMap is set again here.
        Engine.Reset();
        PlayerPrefs.SetString("nowMap", "Map666");
        level = new Level();
        level.Step();
        Assert.Equal("无尽模式", level.label.text);
    }

    [Fact]
    public void StartScreenShowsOneBackgroundAndItsButtonsWork()
    {
        ShowBackground screen = new GameObject("start").AddComponent<ShowBackground>();
        screen.bird1 = new GameObject("bird1");
        screen.plant1 = new GameObject("plant1");
        // A screen without plant1 must leave its bird1 as it was, inactive.
        ShowBackground unset = new GameObject("start").AddComponent<ShowBackground>();
        unset.bird1 = new GameObject("bird1");
        unset.bird1.SetActive(false);
        Engine.Frame();
        Assert.NotEqual(screen.bird1.activeSelf, screen.plant1.activeSelf);
        Assert.False(unset.bird1.activeSelf);

        // The host prints each request, so the buttons are checked by counting lines. The count is
        // two loads of scene 1, one load of scene 0 right after the start-screen line, two quits,
        // one link opened and one click sound.
        screen.InGame();
        screen.ReturnMap();
        screen.ReturnStartGame();
        screen.OutGame();
        screen.OnExitGame();
        screen.ToEmotionCenter();
        screen.AudioPlay(new AudioClip { name = "click" });
        Assert.Equal(2, Count("[scene] load 1"));
        Assert.Equal(1, Count("开始界面\n[scene] load 0"));
        Assert.Equal(2, Count("[application] quit"));
        Assert.Equal(1, Count("[application] open https://"));
        Assert.Equal(1, Count("[sound] click"));
    }
}

/*
 * Builds a slingshot level from bare objects and drives it. The constructor lays out the camera,
 * label, game manager with hidden panels and stars, the sling's anchors and bands, and the ground;
 * AddPlant and AddPig add bodies that share those sling parts and join the manager's lists. Step
 * runs one engine frame, then works out contacts from circle overlaps and heights, reporting a
 * pair only on the step it first touches. Launch and Click drive the mouse across frames. The
 * lists must be filled before the next engine frame, since GameManager's Start, run in that frame,
 * calls Next, which shows the win panel at once when no pig is listed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine's part for one level: lays out its objects and sets their fields as the scene would,
/// moves the mouse, reports contacts and runs frames. The game's behaviour stays in src/.
/// </summary>
public class Level
{
    /// <summary>
    /// Height of the ground line: Step counts a circle whose lowest point is at or below it as
    /// touching the ground, and AddPlant stands plants 0.6 above it.
    /// </summary>
    public const float groundY = -4f;
    public readonly GameManager manager;
    public readonly Text label;
    public readonly Transform middlePos;
    public readonly GameObject ground;
    private readonly Transform leftPos;
    private readonly Transform rightPos;
    private readonly LineRenderer leftLine;
    private readonly LineRenderer rightLine;
    private readonly LineRenderer trajectory;
    /// <summary>
    /// One seat and one boom object are shared by every plant, and boom by every pig as well.
    /// </summary>
    private readonly GameObject seat = new GameObject("seat", true);
    private readonly GameObject boom = new GameObject("boom", true);
    /// <summary>
    /// Ordered pairs that were touching at the last check; a pair leaves when it separates, so its
    /// next touch is reported again.
    /// </summary>
    private readonly HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();

    // The camera, label, GameManager with its panels, the sling and the ground, with no plant or pig.
    public Level()
    {
        // MouseTo converts through this camera at x = -3.2, so moving it shifts every screen point
        // that Launch and Click produce.
        Thing("Main Camera", "MainCamera", -3.2f, 0f).AddComponent<Camera>().transform.position = new Vector3(-3.2f, 0f, -10f);
        label = Thing("label", "Untagged", 0f, 4f).AddComponent<Text>();
        label.gameObject.AddComponent<SetPage>().textShow = label;
        manager = Thing("GameManager", "Untagged", 0f, 0f).AddComponent<GameManager>();
        manager.pigs = new List<Pig>();
        manager.birds = new List<Plant>();
        manager.winPanel = Thing("win panel", "Untagged", 0f, 0f);
        manager.winPanel.AddComponent<Win>();
        // Both panels start hidden, so the result printed later depends on which one
        // GameManager.Next turns on.
        manager.winPanel.SetActive(false);
        manager.losePanel = Thing("lose panel", "Untagged", 0f, 0f);
        manager.losePanel.SetActive(false);
        manager.stars = new GameObject[3];
        for (int i = 0; i < manager.stars.Length; i++)
        {
            // Stars stand at x = -1, 0 and 1 (i - 1 for i = 0, 1, 2) and start hidden; WinLevel
            // lights them from the first one onward.
            manager.stars[i] = Thing("star" + (i + 1), "Untagged", i - 1f, 1f);
            manager.stars[i].SetActive(false);
        }
        // The sling: middlePos is where Next places the plant to launch, with the two anchors 0.3
        // to either side and 0.2 higher.
        middlePos = Thing("middlePos", "Untagged", -6f, -1f).transform;
        leftPos = Thing("leftPos", "Untagged", -6.3f, -0.8f).transform;
        rightPos = Thing("rightPos", "Untagged", -5.7f, -0.8f).transform;
        // Each band starts as a zero-length line with both points on its anchor.
        leftLine = Line("left line", leftPos.position);
        rightLine = Line("right line", rightPos.position);
        trajectory = Thing("trajectory", "Untagged", 0f, 0f).AddComponent<LineRenderer>();
        ground = Thing("ground", "Ground", 0f, groundY);
        // The ground has a plain Collider2D rather than a circle, so Step never finds it among the
        // circles and tests it by height alone.
        ground.AddComponent<Collider2D>();
    }

    // The level that the example plays.
    public static Level Sample()
    {
        Level level = new Level();
        string[] plantTypes = { "PeaShooter", "SunFlower", "BullNut", "Spikeweed" };
        for (int i = 0; i < plantTypes.Length; i++)
        {
            // Plants go to x = -8, -9, -10 and -11 in this order, which is also their order in
            // birds and so the order they reach the sling.
            level.AddPlant(plantTypes[i], -8f - i);
        }
        // Four counted pigs: Pig, CapPig, BangPig and BucketPig; Mood and Egg below pass isPig
        // false and stay out of manager.pigs.
        level.AddPig("Pig", "Pig", 5f, -3.4f, 100f);
        Pig capPig = level.AddPig("CapPig", "SuperPig", 9f, -3.4f, 80f);
        capPig.skillObjects = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            capPig.skillObjects[i] = Thing("cap" + (i + 1), "Cap", 0f, 0f, true);
            capPig.skillObjects[i].AddComponent<CircleCollider2D>().radius = 0.3f;
        }
        Pig bangPig = level.AddPig("BangPig", "SuperPig", 0f, -3.4f, 50f);
        bangPig.skillObjects = new GameObject[] { Thing("bang", "Untagged", 0f, 0f, true) };
        Pig bucketPig = level.AddPig("BucketPig", "SuperPig", 13f, -3.4f, 50f);
        bucketPig.gameObject.AddComponent<Animator>();
        bucketPig.skillObjects = new GameObject[] { Thing("bucket", "Untagged", 0f, 0f, true) };
        bucketPig.createBucketClip = Sound(bucketPig.gameObject, "create bucket");
        level.AddPig("Mood", "Mood", 11f, -3.4f, 50f, false);
        // The egg stands 1.2 above BangPig at x = 0; both circles keep the default radius (sum
        // 1.0), so they don't touch at the start.
        level.AddPig("Egg", "Egg", 0f, -2.2f, 20f, false).GetComponent<Rigidbody2D>().mass = 2f;
        return level;
    }

    public static GameObject Thing(string name, string tag, float x, float y, bool prefab = false)
    {
        GameObject go = new GameObject(name, prefab);
        go.tag = tag;
        go.transform.position = new Vector3(x, y, 0f);
        return go;
    }

    public static AudioSource Sound(GameObject go, string clip)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        // Each call adds another AudioSource to the object, so a plant or plain pig carries four,
        // told apart only by their clips' names.
        source.clip = new AudioClip { name = clip };
        return source;
    }

    private static LineRenderer Line(string name, Vector3 from)
    {
        LineRenderer line = Thing(name, "Untagged", from.x, from.y).AddComponent<LineRenderer>();
        line.positionCount = 2;
        line.SetPosition(0, from);
        line.SetPosition(1, from);
        return line;
    }

    public Plant AddPlant(string plantType, float x)
    {
        // At y = -3.4 with a 0.4 radius the plant's lowest point is -3.8, above groundY (-4), so
        // Step reports no ground contact at the start.
        GameObject go = Thing(plantType, "Plant", x, groundY + 0.6f);
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CircleCollider2D>().radius = 0.4f;
        Plant plant = go.AddComponent<Plant>();
        plant.plantType = plantType;
        plant.middlePos = middlePos;
        plant.leftPos = leftPos;
        plant.rightPos = rightPos;
        // Every plant shares the same anchors, band lines, trajectory line, seat and boom; only
        // its sounds and its bullet are its own.
        plant.leftRenderer = leftLine;
        plant.rightRenderer = rightLine;
        plant.TrajectoryLineRenderer = trajectory;
        plant.seatGameObject = seat;
        plant.boomPrefab = boom;
        plant.select = Sound(go, "select");
        plant.fly = Sound(go, "fly");
        plant.AttackMusic = Sound(go, plantType + " skill");
        plant.specialVoice = Sound(go, "surprise");
        // Each plant gets its own Bullet-tagged template at the origin carrying the plant's type;
        // Program finds a plant's bullets by that match.
        GameObject bullet = Thing(plantType + " bullet", "Bullet", 0f, 0f, true);
        bullet.AddComponent<Rigidbody2D>();
        bullet.AddComponent<CircleCollider2D>().radius = 0.1f;
        bullet.AddComponent<Bullet>().bulletType = plantType;
        plant.bullet = bullet;
        // birds keeps call order, and GameManager.Next always takes birds[0].
        manager.birds.Add(plant);
        return plant;
    }

    // A pig, or with isPig false a wood block or an egg, which GameManager does not count.
    public Pig AddPig(string pigType, string tag, float x, float y, float blood, bool isPig = true)
    {
        GameObject go = Thing(pigType, tag, x, y);
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<SpriteRenderer>();
        Pig pig = go.AddComponent<Pig>();
        // The circle keeps its default radius, which Step then uses for this body's contacts.
        pig.collider2D = go.AddComponent<CircleCollider2D>();
        pig.pigType = pigType;
        pig.isPig = isPig;
        pig.pigBlood = blood;
        // hurtBlood is half the starting blood: 100 gives 50, 80 gives 40.
        pig.hurtBlood = blood / 2f;
        pig.hurtSprite = new Sprite { name = pigType + " hurt" };
        pig.boomPrefab = boom;
        pig.hurtClip = Sound(go, pigType + " hurt");
        pig.dead = Sound(go, pigType + " dead");
        pig.hitClip = Sound(go, "hit");
        pig.bucketClip = Sound(go, "bucket");
        // Only counted pigs enter manager.pigs, whose emptiness Next takes as a win, so blocks and
        // eggs never hold the level open.
        if (isPig)
        {
            manager.pigs.Add(pig);
        }
        return pig;
    }

    // One frame, then a contact for each pair of colliders that has just come to touch.
    public void Step()
    {
        Engine.Frame();
        // Contacts are found after the frame, so they use positions after bodies moved, and the
        // handlers they trigger run after that frame's Update.
        CircleCollider2D[] circles = Object.FindObjectsOfType<CircleCollider2D>();
        for (int i = 0; i < circles.Length; i++)
        {
            Vector3 at = circles[i].transform.position;
            // A pig at y = -3.4 with radius 0.5 reaches -3.9, above -4, so it isn't touching; its
            // centre must drop to -3.5 or lower.
            Touch(circles[i].gameObject, ground, at.y - circles[i].radius <= groundY);
            for (int j = i + 1; j < circles.Length; j++)
            {
                // Each unordered pair is tested once (j > i); both positions become Vector2, so z
                // is ignored, and two 0.5 circles touch only when less than 1.0 apart.
                Touch(circles[i].gameObject, circles[j].gameObject, Vector2.Distance(at, circles[j].transform.position) < circles[i].radius + circles[j].radius);
            }
        }
    }

    private void Touch(GameObject a, GameObject b, bool near)
    {
        // HashSet.Add succeeds only for a pair not yet held, so messages go out once per run of
        // touching steps; removing the pair on separation makes a later touch new.
        if (!near)
        {
            touching.Remove((a, b));
        }
        else if (touching.Add((a, b)))
        {
            // A plant carries a trigger beside its body.
            if (a.tag == "Plant" || b.tag == "Plant")
            {
                // A pair involving a plant gets the trigger message first, then the collision
                // message, in the same step.
                Physics2D.Contact(a, b, true);
            }
            Physics2D.Contact(a, b);
        }
    }

    public void MouseTo(Vector3 world)
    {
        // Example: with the camera at (-3.2, 0) and size 5 (108 pixels per unit over 1080 rows),
        // middlePos (-6, -1) becomes (657.6, 432).
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
    }

    // Presses on the plant, drags it to the point and lets go.
    public void Launch(Plant plant, Vector3 pull)
    {
        // Press names the plant itself, and the engine sends OnMouseDown to that object in the
        // next frame.
        MouseTo(plant.transform.position);
        Input.Press(plant.gameObject);
        // Three frames: the press, one with the button still held and the mouse at the pull point,
        // then the release, where the plant gets OnMouseUp; the down and up flags last one frame
        // each.
        Step();
        MouseTo(pull);
        Step();
        Input.Release();
        Step();
    }

    public void Click(Vector3 world)
    {
        MouseTo(world);
        // Pressing on nothing sends no OnMouseDown or OnMouseUp, but GetMouseButtonDown(0) reads
        // true in the first frame and GetMouseButtonUp(0) in the second.
        Input.Press(null);
        Step();
        Input.Release();
        Step();
    }
}

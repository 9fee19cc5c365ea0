/*
 * Pins the rules beneath the jobs with exact numbers: when the sling takes hold, when a loss is
 * shown, and how much blood a contact takes by tag, pig type, mass and speed. Damage measures one
 * contact as blood before minus blood after. Mover builds a falling body of a chosen tag, mass and
 * speed to hit with.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on, where a fault could hide.
/// </summary>
public class RuleTests : LevelTest
{
    private static float Damage(Pig pig, GameObject other)
    {
        float before = pig.pigBlood;
        Physics2D.Contact(pig.gameObject, other);
        return before - pig.pigBlood;
    }

    private static GameObject Mover(string tag, float mass, float speed)
    {
        // Name and tag are both the given tag, and the body falls straight down, so only the tag,
        // speed and mass vary between hits.
        GameObject go = Level.Thing(tag, tag, 0f, 10f);
        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.mass = mass;
        body.velocity = new Vector2(0f, -speed);
        return go;
    }

    [Fact]
    public void PressAwayFromTheSlingOrWhilePausedDoesNothing()
    {
        Level level = OnSling("PeaShooter", out Plant plant);
        // A press 1.3 to the right of the middle does not take hold, so release launches nothing
        // and the plant stays centred.
        level.MouseTo(Pull(level, 1.3f, 0f));
        Input.Press(plant.gameObject);
        level.Step();
        Input.Release();
        level.Step();
        Assert.Equal(0, plant.flied);
        Assert.Equal(level.middlePos.position.x, plant.transform.position.x);

        // With timeScale 0 even a full launch leaves flied at 0 and the plant in place.
        Time.timeScale = 0f;
        level.Launch(plant, Pull(level, -1f, 0f));
        Assert.Equal(0, plant.flied);
        Assert.Equal(level.middlePos.position.x, plant.transform.position.x);
    }

    [Fact]
    public void LoseShowsWhenNoPlantIsLeft()
    {
        Level level = OnSling("PeaShooter", out Plant plant);
        level.Launch(plant, Pull(level, -2f, 0f));
        // The loss shows between 4.9 s and 5.1 s after the launch, and the win panel stays off.
        Run(level, 4.9f);
        Assert.False(level.manager.losePanel.activeSelf);
        Run(level, 0.2f);
        Assert.True(level.manager.losePanel.activeSelf);
        Assert.False(level.manager.winPanel.activeSelf);
    }

    [Fact]
    public void GroundBulletAndCapDamageByTagAndPigType()
    {
        Level level = new Level();
        Pig pig = level.AddPig("Pig", "Pig", 10f, 2f, 1000f);
        Pig mood = level.AddPig("Mood", "Mood", 14f, 2f, 1000f, false);
        Pig egg = level.AddPig("Egg", "Egg", 18f, 2f, 1000f, false);
        level.Step();
        foreach (Pig fallen in new[] { pig, mood, egg })
        {
            // All three fall at 12. On the ground a Pig loses 3, the same on a second bounce, a
            // Mood 1.5 times that and an Egg 0.75 times.
            Body(fallen).velocity = new Vector2(0f, -12f);
        }
        Assert.Equal(3f, Damage(pig, level.ground), 3);
        Assert.Equal(3f, Damage(pig, level.ground), 3); // a second bounce weighs the same
        Assert.Equal(4.5f, Damage(mood, level.ground), 3);
        Assert.Equal(2.25f, Damage(egg, level.ground), 3);

        Assert.Equal(21f, Damage(pig, BulletOf("PeaShooter")), 3);
        Assert.Equal(3.45f, Damage(pig, BulletOf("SunFlower")), 3);
        // A falling cap does nothing to a plain pig but takes 75 from a Mood or an Egg.
        Assert.Equal(0f, Damage(pig, Mover("Cap", 1f, 5f)), 3);
        Assert.Equal(75f, Damage(mood, Mover("Cap", 1f, 5f)), 3);
        Assert.Equal(75f, Damage(egg, Mover("Cap", 1f, 5f)), 3);
    }

    [Fact]
    public void EggAndBullNutWeights()
    {
        Level level = OnSling("BullNut", out Plant plant);
        Pig egg = level.AddPig("Egg", "Egg", 10f, 2f, 1000f, false);
        Pig bucketPig = level.AddPig("BucketPig", "SuperPig", 14f, 2f, 1000f);
        level.Step();
        // An egg landing on an egg does nothing, yet it takes 150 from a bucket pig.
        Assert.Equal(0f, Damage(egg, Mover("Egg", 2f, 5f)), 3);
        Assert.Equal(150f, Damage(bucketPig, Mover("Egg", 2f, 5f)), 3);
        Body(plant).mass = 3f;
        Body(plant).velocity = new Vector2(2f, 0f);
        // The BullNut at mass 3 and speed 2 takes 27 from the sling pig.
        Assert.Equal(27f, Damage(level.manager.pigs[0], plant.gameObject), 3);
    }
}

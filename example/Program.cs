/*
 * Plays the start screen and the sample level frame by frame as a user would, printing what
 * happens. Main steps the start screen once and calls its handlers, then stores the map and level
 * choices before building the level and recording each Pig's blood. Each plant is launched toward
 * its aim, clicked in flight where its type calls for it, and followed until destroyed, while Run
 * steps frames and prints blood changes and destroyed pigs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The engine's part: lays out the start screen and one level, and plays them frame by frame as a
/// user would. What happens is printed by the game's own code and the stand-in; this adds the pigs'
/// blood, each launch, the stars and the result.
/// </summary>
public static class Program
{
    private static readonly Dictionary<Pig, float> bloods = new Dictionary<Pig, float>();

    public static void Main()
    {
        ShowBackground start = new GameObject("start screen").AddComponent<ShowBackground>();
        start.bird1 = new GameObject("bird1");
        start.plant1 = new GameObject("plant1");
        Engine.Frame();
        Console.WriteLine("start screen shows " + (start.bird1.activeSelf ? "bird1" : "plant1"));
        start.AudioPlay(new AudioClip { name = "button" });
        start.ToEmotionCenter();
        start.InGame();

        // Stored before Level.Sample and its first frame, so scripts that read them at Awake or
        // Start find them.
        PlayerPrefs.SetString("nowMap", "Map3");
        PlayerPrefs.SetString("nowLevel", "levelL5");
        Level level = Level.Sample();
        // FindObjectsOfType<Pig> also finds Mood and Egg, so their blood is printed though
        // GameManager doesn't count them.
        foreach (Pig pig in UnityEngine.Object.FindObjectsOfType<Pig>())
        {
            bloods[pig] = pig.pigBlood;
        }
        Run(level, 1);
        Console.WriteLine("level " + level.label.text);

        // Where each plant is aimed and, for a skill that needs it, where the mouse clicks in flight.
        Vector3[] aims = { new Vector3(5f, -3.4f, 0f), new Vector3(4f, 3f, 0f), new Vector3(5f, -3.4f, 0f), new Vector3(13f, -3.4f, 0f) };
        Vector3 capPig = new Vector3(9f, -3.4f, 0f);
        // A snapshot of birds, so changes to the list during play don't shift this loop; aims
        // needs an entry for each plant.
        Plant[] plants = level.manager.birds.ToArray();
        for (int i = 0; i < plants.Length; i++)
        {
            Plant plant = plants[i];
            // The pull point lies 2 units from middlePos opposite the aim: for aim (5, -3.4) from
            // (-6, -1) the direction is (0.977, -0.213), giving (-7.95, -0.57).
            level.Launch(plant, level.middlePos.position - (aims[i] - level.middlePos.position).normalized * 2f);
            Console.WriteLine("launch " + plant.plantType + " at velocity " + plant.GetComponent<Rigidbody2D>().velocity);
            if (plant.plantType == "PeaShooter" || plant.plantType == "SunFlower")
            {
                // Five frames, 0.1 s of game time at timeScale 1, of flight before the click.
                Run(level, 5);
                Console.WriteLine("click in flight");
                level.Click(capPig);
            }
            // A destroyed Unity object compares equal to null while its fields stay readable,
            // which the printing below relies on.
            while (plant != null)
            {
                Run(level, 1);
            }
            Console.WriteLine(plant.plantType + " broke at " + Time.time.ToString("0.00") + " s");
            GameObject[] bullets = Array.FindAll(GameObject.FindGameObjectsWithTag("Bullet"), b => b.GetComponent<Bullet>().bulletType == plant.plantType);
            if (bullets.Length > 0)
            {
                Console.WriteLine(plant.plantType + " bullets at rest: " + Array.FindAll(bullets, b => b.GetComponent<Rigidbody2D>().velocity.magnitude == 0f).Length + " of " + bullets.Length);
            }
        }

        if (level.manager.winPanel.activeSelf)
        {
            level.manager.winPanel.GetComponent<Win>().ShowStar();
            Console.WriteLine("stars shown: " + Array.FindAll(level.manager.stars, star => star.activeSelf).Length);
        }
        Console.WriteLine("result: " + (level.manager.winPanel.activeSelf ? "win" : level.manager.losePanel.activeSelf ? "lose" : "none"));
        start.OutGame();
    }

    private static void Run(Level level, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            level.Step();
            // A copy of the keys, because removing from the dictionary while enumerating it would
            // throw.
            foreach (Pig pig in new List<Pig>(bloods.Keys))
            {
                if (pig == null)
                {
                    Console.WriteLine(pig.pigType + " broke");
                    bloods.Remove(pig);
                }
                else if (pig.pigBlood != bloods[pig])
                {
                    // "0.##" drops trailing zeros: 37.5 prints as 37.5, 50 as 50.
                    Console.WriteLine(pig.pigType + " blood " + pig.pigBlood.ToString("0.##"));
                    bloods[pig] = pig.pigBlood;
                }
            }
        }
    }
}

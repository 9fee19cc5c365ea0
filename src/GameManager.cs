/*
 * Keeps the level's pigs and waiting plants and settles the outcome: Awake sets the shared
 * instance, Start calls Next once, and Next shows the win panel with no pigs listed, moves the
 * first plant onto the sling while plants remain, else shows the lose panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public List<Pig> pigs; //场景内的猪
    public List<Plant> birds; //等待发射的植物
    public GameObject winPanel;
    public GameObject losePanel;
    public GameObject[] stars;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        Next();
    }

    /// <summary>
    /// 没有猪就胜利，还有植物就把下一个放上弹弓，否则失败
    /// </summary>
    public void Next()
    {
        if (pigs.Count <= 0)
        {
            winPanel.SetActive(true);
        }
        else if (birds.Count > 0)
        {
            birds[0].transform.position = birds[0].middlePos.position;
            birds[0].GetComponent<Rigidbody2D>().isKinematic = true; //拖动前停在弹弓上
        }
        else
        {
            losePanel.SetActive(true);
        }
    }

    /// <summary>
    /// 胜利一颗星，每剩一个植物再加一颗
    /// </summary>
    public void WinLevel()
    {
        // With 1 plant left, i runs 0 and 1, lighting two stars; stars.Length caps the count.
        for (int i = 0; i <= birds.Count && i < stars.Length; i++)
        {
            stars[i].SetActive(true);
        }
    }
}

/*
 * Shows one of two start-screen backgrounds at random, and provides button handlers for quitting,
 * scene changes and opening a web page.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShowBackground : MonoBehaviour
{
    /// <summary>
    /// 挂载在开始游戏时候的面板，加载的时候随机出现两个背景
    /// </summary>
    public GameObject bird1; //用于有无效，随机
    public GameObject plant1; //用于有无效，随机

    private void Awake()
    {
        if(null != bird1 && null != plant1)
        {
            // The integer Random.Range(0, 3) gives 0, 1 or 2, so bird1 shows one time in three and
            // plant1 two times in three.
            int randomNum = Random.Range(0, 3);

            if(randomNum == 0)
            {
                bird1.SetActive(true);
                plant1.SetActive(false);
            }
            else
            {
                bird1.SetActive(false);
                plant1.SetActive(true);
            }
        }
    }

    public void OutGame()
    {
        OnExitGame();
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    public void OnExitGame()
    {
        // Application.Quit has no effect inside the editor.
        Application.Quit();
    }

    /// <summary>
    /// 进入游戏
    /// </summary>
    public void InGame()
    {
        // InGame and ReturnMap both load build index 1.
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// 返回地图
    /// </summary>
    public void ReturnMap()
    {
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// 返回主界面
    /// </summary>
    public void ReturnStartGame()
    {
        print("开始界面");
        // Build index 0 is loaded for the start screen.
        SceneManager.LoadScene(0);
    }

    public void ToEmotionCenter()
    {
        // Opens an external page in the system browser.
        Application.OpenURL("https://emotion-center.example/space");
    }

    public void AudioPlay(AudioClip clip)
    {
        AudioSource.PlayClipAtPoint(clip, transform.position);
    }
}

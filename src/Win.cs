/*
 * Animation-event hook that tells GameManager the level is won.
 */
using UnityEngine;

public class Win : MonoBehaviour
{
    /// <summary>
    /// 挂载在animation事件上，用于在动画完成的时候显示出来加载出来的Win面板.
    /// </summary>
    public void ShowStar()
    {
        GameManager.instance.WinLevel();
    }
}

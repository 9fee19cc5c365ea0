/*
 * Builds a "map - level" label from the map and level names saved in PlayerPrefs, or a fixed label
 * for one special map.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPage : MonoBehaviour
{

    public Text textShow;

    private void Awake()
    {
        string nowMap = PlayerPrefs.GetString("nowMap");
        // Keeps the text after "Map", e.g. "Map3" gives "3".
        string nowMapCharacter = nowMap.Substring(nowMap.IndexOf("Map") + 3);

        string nowLevel = PlayerPrefs.GetString("nowLevel");
        string nowLevelCharacter = nowLevel.Substring(nowLevel.IndexOf("levelL") + 6);

        if(nowMap == "Map666")
        {
            textShow.text = "无尽模式";
        }
        else
        {
            textShow.text = nowMapCharacter + " - " +  nowLevelCharacter;
        }

    }
}

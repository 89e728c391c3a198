using UnityEngine;

public class ActiveKeySave : MonoBehaviour
{
    public string saveKey;
    public int saveNum;

    // Start is called before the first frame update
    void Start()
    {
        var saveInt = PlayerPrefs.GetInt(saveKey, 0);

        // Only ever raises the saved value, so reaching an earlier point never lowers progress.
        if (saveNum > saveInt)
        {
            PlayerPrefs.SetInt(saveKey, saveNum);
            PlayerPrefs.Save();
        }
    }
}

using UnityEngine;

public class NotR18Manager : MonoBehaviour
{
    public GameSystemManager gameSystem;

    // Start is called before the first frame update
    void Start()
    {
    }

    void R18Check()
    {
    }
}

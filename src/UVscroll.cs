using UnityEngine;

public class UVscroll : MonoBehaviour
{
    public float scrollSpeedX = 0.5f;
    public float scrollSpeedY = 0.5f;
    public int materialId;

    Renderer rend;
    // Start is called before the first frame update
    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // Offset comes from total elapsed time rather than per-frame steps, so it keeps growing
        // without accumulated error.
        float scrollX = Time.time * scrollSpeedX;
        float scrollY = Time.time * scrollSpeedY;
        // Renderer.materials gives this renderer's own instances, so other objects sharing the
        // material do not scroll.
        rend.materials[materialId].SetTextureOffset("_MainTex", new Vector2(scrollX, scrollY));
    }
}

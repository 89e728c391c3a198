/*
 * At start, makes two copies of FootCollider, attaches one to each humanoid foot bone at zero
 * local offset, and activates both, so the prefab may be stored inactive.
 */
using UnityEngine;

public class FootSetManager : MonoBehaviour
{
    public GameObject FootCollider;
    public Animator Anim;

    void Start()
    {

        GameObject newObj = Instantiate(FootCollider);
        GameObject newObj2 = Instantiate(FootCollider);

        Transform rightFoot = Anim.GetBoneTransform(HumanBodyBones.RightFoot);
        Transform leftFoot = Anim.GetBoneTransform(HumanBodyBones.LeftFoot);

        // Setting parent this way keeps the world rotation; only the position is reset onto the
        // bone.
        newObj.transform.parent = rightFoot;
        newObj.transform.localPosition = Vector3.zero;

        newObj2.transform.parent = leftFoot;
        newObj2.transform.localPosition = Vector3.zero;

        newObj.SetActive(true);
        newObj2.SetActive(true);
    }
}

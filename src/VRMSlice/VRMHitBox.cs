using UnityEngine;

namespace VRMSlice
{
    /// <summary>
    /// 切断判定用の見えない子 BoxCollider。
    /// VRMAnimatedBoneColliders が各 CapsuleCollider ごとに自動生成・管理する。
    /// </summary>
    public class VRMHitBox : MonoBehaviour
    {
        [HideInInspector]
        public VRMAnimatedBoneColliders owner;
    }
}

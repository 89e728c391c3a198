/*
 * Turns fast blade motion into mesh cuts on VRM targets. Each frame, Update measures how far the
 * tip moved since the last frame. When that speed reaches minimumCutSpeed and the cooldown has
 * passed, TryCut sweeps a capsule between base and tip looking for VRMHitBox colliders. The first
 * hitbox with an owner goes to ExecuteSlice, which builds a cut plane from the blade direction and
 * the swing direction, prepares the owner, and passes three points on that plane to the
 * TurboSlicer singleton.
 */
using NobleMuffins.TurboSlicer;
using UnityEngine;

namespace VRMSlice
{
    /// <summary>
    /// 刀オブジェクトにアタッチして使用。
    /// WireframeSabre 内の Blade Transform を Inspector で指定する。
    /// </summary>
    public class VRMSliceBlade : MonoBehaviour
    {
        [Header("Blade Transforms")]
        [Tooltip("刃先 Transform (未指定時は transform.position + forward * bladeLength)")]
        public Transform bladeTip;

        [Tooltip("刃元 Transform (未指定時は transform.position)")]
        public Transform bladeBase;

        [Tooltip("bladeTip/bladeBase 未指定時の刃の長さ (m)")]
        public float bladeLength = 0.7f;

        [Header("Detection")]
        [Tooltip("VRMHitBox が含まれるレイヤー")]
        public LayerMask detectionLayers = ~0;

        [Tooltip("OverlapCapsule の半径 (m)")]
        public float bladeRadius = 0.08f;

        [Header("Cut Threshold")]
        [Tooltip("切断に必要な刃先速度 (m/s)。低すぎると誤検出。")]
        public float minimumCutSpeed = 0.2f;

        [Tooltip("同じ対象への連続切断を防ぐクールダウン (秒)")]
        public float cutCooldown = 0.5f;

        [Header("Slice Physics")]
        [Tooltip("切断後の破片の質量")]
        public float slicedMass = 5f;

        [Tooltip("切断後の破片の空気抵抗")]
        public float slicedDrag = 0.5f;

        [Tooltip("切断後の破片の回転抵抗")]
        public float slicedAngularDrag = 3f;

        [Tooltip("重力倍率 (1=通常、3なら3倍の速さで落下)")]
        public float slicedGravityMultiplier = 3f;

        /// <summary>
        /// Starts far in the past so the cooldown never blocks the first cut. There is only one
        /// timestamp, so the cooldown applies across all targets.
        /// </summary>
        private float lastCutTime = -999f;
        private Vector3 prevTipWorld;
        private Vector3 prevBaseWorld;

        private Vector3 TipPosition() =>
            bladeTip != null ? bladeTip.position : transform.position + transform.forward * bladeLength;

        private Vector3 BasePosition() =>
            bladeBase != null ? bladeBase.position : transform.position;

        void Start()
        {
            // Seeds the previous positions so the first Update measures real motion rather than a
            // jump from the origin.
            prevTipWorld  = TipPosition();
            prevBaseWorld = BasePosition();
        }

        void Update()
        {
            Vector3 tip  = TipPosition();
            Vector3 bas  = BasePosition();

            // Speed is the tip's displacement over the frame time. For example, 0.01 m in 1/60 s
            // gives 0.6 m/s, which passes the default 0.2 threshold.
            float tipSpeed = Vector3.Distance(tip, prevTipWorld) / Time.deltaTime;

            if (tipSpeed >= minimumCutSpeed && CanCut())
            {
                TryCut(tip, bas);
            }

            // Updated every frame whether or not a cut happened, so speed always reflects only the
            // latest frame.
            prevTipWorld  = tip;
            prevBaseWorld = bas;
        }

        private bool CanCut() => Time.time - lastCutTime >= cutCooldown;

        private void TryCut(Vector3 tip, Vector3 @base)
        {
            // Collide is needed so hitboxes set up as triggers are still returned.
            Collider[] hits = Physics.OverlapCapsule(
                @base, tip, bladeRadius,
                detectionLayers,
                QueryTriggerInteraction.Collide);

            foreach (Collider c in hits)
            {
                VRMHitBox hitBox = c.GetComponent<VRMHitBox>();
                if (hitBox == null || hitBox.owner == null) continue;

                ExecuteSlice(hitBox.owner, tip, c.bounds.center);
                // At most one target is sliced per frame, and lastCutTime changes only when a
                // slice actually runs.
                break;
            }
        }

        private void ExecuteSlice(VRMAnimatedBoneColliders target, Vector3 currentTip, Vector3 hitCenter)
        {
            // 刃の向きベクトル（base→tip）
            Vector3 bladeDir = currentTip - BasePosition();
            if (bladeDir.sqrMagnitude < 0.000001f)
            {
                bladeDir = transform.forward;
            }
            bladeDir = bladeDir.normalized;

            // 刃先の移動方向（前フレーム→現在）
            Vector3 tipMoveDir = currentTip - prevTipWorld;
            if (tipMoveDir.sqrMagnitude < 0.000001f)
            {
                tipMoveDir = -transform.right;
            }
            tipMoveDir = tipMoveDir.normalized;

            // 切断平面の法線 = bladeDir × tipMoveDir
            Vector3 cutNormal = Vector3.Cross(bladeDir, tipMoveDir);
            if (cutNormal.sqrMagnitude < 0.000001f)
            {
                cutNormal = transform.up;
            }
            cutNormal = cutNormal.normalized;

            // 直交する2軸（TurboSlicer 用三角形生成）
            Vector3 tempUp = Vector3.Cross(cutNormal, Vector3.up);
            // When the normal is nearly parallel to world up, crossing it with up almost vanishes,
            // so world right is used instead. For normal (0,-1,0) this gives tempUp (0,0,1) and
            // tempRight (-1,0,0).
            if (tempUp.sqrMagnitude < 0.01f)
            {
                tempUp = Vector3.Cross(cutNormal, Vector3.right);
            }
            tempUp = tempUp.normalized;
            Vector3 tempRight = Vector3.Cross(cutNormal, tempUp).normalized;

            // These are three points 0.5 m apart on the plane through hitCenter, and together they
            // define the plane that SliceByTriangle receives.
            Vector3 p0 = hitCenter;
            Vector3 p1 = hitCenter + tempUp    * 0.5f;
            Vector3 p2 = hitCenter + tempRight * 0.5f;

            // 切断平面と物理パラメータを先に設定
            target.SetSlicePlane(cutNormal, hitCenter);
            target.SetPhysicsConfig(slicedMass, slicedDrag, slicedAngularDrag, slicedGravityMultiplier);
            target.FixNamesBeforeSlice();
            target.CaptureSkinWeights();   // スキン重み保存 → 斬れた断片の UV/法線を正しく保つ
            target.DisableAllHitBoxes();

            GameObject targetObject = target.gameObject;

            // 3 点指定で切断平面を決定
            Vector3[] cutPoly = new Vector3[] { p0, p1, p2 };
            TurboSlicerSingleton.Instance.SliceByTriangle(targetObject, cutPoly, true);

            // Set after slicing so the cooldown counts from this cut.
            lastCutTime = Time.time;
            Debug.Log($"[VRMSliceBlade] SliceByTriangle hitCenter={hitCenter} normal={cutNormal} → {target.name}", target);
        }

        void OnDrawGizmosSelected()
        {
            // Draws the capsule that OverlapCapsule sweeps, using the same fallback positions as
            // at runtime.
            Vector3 tip  = TipPosition();
            Vector3 bas  = BasePosition();
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(bas, tip);
            Gizmos.color = new Color(0f, 1f, 1f, 0.3f);
            Gizmos.DrawWireSphere(tip, bladeRadius);
            Gizmos.DrawWireSphere(bas, bladeRadius);
        }
    }
}

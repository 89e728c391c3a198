/*
 * Drives the player each frame from the keyboard. WASD moves relative to the camera's flattened
 * view, Left Shift crouches and shrinks the capsule, and Space jumps when a short downward ray
 * hits a Floor-tagged collider. Moving turns the model to face the input, translates it along its
 * own forward and sets the walk, crouch and jump Animator parameters. The static MovementLocked
 * flag, set by PlayerMovementLock, stops all input handling, and a short block after entering the
 * CrouchEnd state pauses translation while the model stands up.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    public float speed;//プレイヤー移動速度
    public Animator anim;
    /// <summary>
    /// Speed multiplier: 0.5 while crouching and moving, 1 otherwise.
    /// </summary>
    private float speedAdj = 1;

    public float jumpForce = 5f;//ジャンプ力
    public float groundCheckDistance = 0.15f;

    [Tooltip("しゃがみ時に当たり判定の高さを何倍にするか")]
    public float crouchColliderScale = 0.5f;
    
    /// <summary>
    /// Seconds left in which translation is skipped; set to 0.2 when CrouchEnd begins.
    /// </summary>
    private float moveBlockTimer;
    /// <summary>
    /// Holds last frame's CrouchEnd result, so the block starts only on the frame the state is
    /// entered.
    /// </summary>
    private bool wasInCrouchEnd;
    public GameObject operationUI;
    private Rigidbody rb;
    private CapsuleCollider capsule;
    private float standHeight;
    private Vector3 standCenter;
    private PlayerRetryManager retry;

    /// <summary>
    /// Static, so all PlayerController instances share it; PlayerMovementLock sets and clears it.
    /// </summary>
    public static bool MovementLocked;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        retry = GetComponent<PlayerRetryManager>();
        capsule = GetComponent<CapsuleCollider>();

        if (capsule != null)
        {
            // The standing size is recorded once and serves as the base for every crouch resize.
            standHeight = capsule.height;
            standCenter = capsule.center;
        }
    }

    private void ApplyCrouchCollider(bool crouching)
    {
        if (capsule == null)
        {
            return;
        }

        // 足元の位置を変えずに高さだけ縮める
        float feetY = standCenter.y - standHeight * 0.5f;
        // Height 2 with center y 1 puts the feet at 0; a scale of 0.5 gives height 1 and center y
        // 0.5, so the bottom stays at 0.
        float height = standHeight * (crouching ? crouchColliderScale : 1f);
        capsule.height = height;
        capsule.center = new Vector3(standCenter.x, feetY + height * 0.5f, standCenter.z);
    }

    void OnDisable()
    {
        // Stops the walk animation when the controller is disabled.
        if(anim) anim.SetBool("walk", false);
    }

    void Update()
    {
        if (!anim)
        {
            return;
        }

        // クリア時などは入力を受けず、止める。
        if (MovementLocked)
        {
            anim.SetBool("walk", false);
            if (operationUI.activeSelf)
            {
                operationUI.SetActive(false);
            }
            return;
        }

        // カメラが向いている床面の向きを基準に移動する。
        // forward は、手前・向かい合い・横・俯瞰・見上げのどの状態でも
        // 必ず床と平行な 1 つの向きになる。
        // 傾いている向き (視線の向き) をそのまま使うと、見上げたり見下ろしたりしたとき
        // 入力と逆へ進んだり、移動方向とモデルの向きがずれたりするので使わない。
        Camera cam = Camera.main;
        // Without a main camera, world +z and +x are used instead.
        Vector3 forward = cam != null
            ? Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up).normalized
            : Vector3.forward;
        Vector3 right = cam != null
            ? Vector3.ProjectOnPlane(cam.transform.right, Vector3.up).normalized
            : Vector3.right;

        Vector3 move = Vector3.zero;

        //Wが押されたら
        if (Input.GetKey(KeyCode.W))
        {
            move += forward;
        }

        //Sが押されたら
        if (Input.GetKey(KeyCode.S))
        {
            move -= forward;
        }

        //Aが押されたら
        if (Input.GetKey(KeyCode.A))
        {
            move -= right;
        }

        //Dが押されたら
        if (Input.GetKey(KeyCode.D))
        {
            move += right;
        }

        bool crouching = Input.GetKey(KeyCode.LeftShift);

        anim.SetBool("crouch", crouching);
        // Applied every frame, so the capsule follows Shift at once while the animation blends on
        // its own.
        ApplyCrouchCollider(crouching);

        // 立ち上がりに戻る瞬間だけ移動を一時停止し、スムーズに戻す。
        bool inCrouchEnd = anim.GetCurrentAnimatorStateInfo(0).IsName("CrouchEnd");
        if (inCrouchEnd && !wasInCrouchEnd)
        {
            moveBlockTimer = 0.2f;
        }
        wasInCrouchEnd = inCrouchEnd;

        // Counts down by the frame time and never drops below 0.
        moveBlockTimer = Mathf.Max(0f, moveBlockTimer - Time.deltaTime);

        //もし何か押されたら
        if (move.sqrMagnitude > 0.001f)
        {
            // Normalized so diagonals are no faster: W+D gives a length of about 1.41 before this
            // step and 1 after; the player is then turned to face this direction.
            move = move.normalized;

            //移動方向を向く
            transform.rotation = Quaternion.LookRotation(move);

            // Translate works in local space by default, so Vector3.forward is the facing
            // direction; at speed 4 with speedAdj 0.5, that is 2 units per second.
            if (moveBlockTimer <= 0f)
            {
                //向いた方向に移動する
                transform.Translate(Vector3.forward * speed * speedAdj * Time.deltaTime);
            }
            

            //歩く速さを調整
            speedAdj = crouching ? 0.5f : 1f;

            //Animatorの変数walkをfalseからtrueに
            anim.SetBool("walk", true);

            // リトライオーバー後は操作UIを再表示しない
            bool gameOver = retry != null && retry.IsDead;
            if (!operationUI.activeSelf && !gameOver)
            {
                operationUI.SetActive(true);
            }
        }
        else
        {
            anim.SetBool("walk", false);
            speedAdj = 1;
        }
        //足元判定
        bool isGrounded = Physics.Raycast(transform.position + Vector3.up * 0.05f, Vector3.down, out RaycastHit hit, groundCheckDistance + 0.05f)
            && hit.collider.CompareTag("Floor");
        // ジャンプ
        if (Input.GetKeyDown(KeyCode.Space) && rb != null && isGrounded)
        {
            // isGrounded comes from a ray that starts 0.05 above the pivot and reaches 0.05 past
            // groundCheckDistance, so Floor-tagged ground up to groundCheckDistance below the
            // pivot counts. Impulse changes velocity at once by jumpForce divided by mass.
            rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
            anim.SetTrigger("jump");
        }
    }
}

using UnityEngine;

/// <summary>
/// Движение игрока на Rigidbody: ходьба, прыжок, управление в воздухе
/// и отдача от выстрела.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlayerController : MonoBehaviour
{
    [Header("Движение")]
    public float moveSpeed = 6f;
    public float groundAcceleration = 50f;
    public float airAcceleration = 4f;
    public float jumpSpeed = 3f;

    [Header("Отдача")]
    public float recoilControlLockTime = 0.4f;

    public bool IsGrounded { get; private set; }
    public bool IsRecoilFlight { get; private set; }

    /// <summary>
    /// Полная скорость тела.
    /// </summary>
    public Vector3 Velocity
    {
        get { return rb.linearVelocity; }
        set { rb.linearVelocity = value; }
    }

    [Header("Проверка земли")]
    public float checkRadius = 0.4f;
    public float checkDistance = 0.75f;
    public LayerMask groundMask = ~0;

    [Header("Ссылки")]
    public Transform cameraTransform;

    Rigidbody rb;
    PlayerHealth health;
    Vector2 moveInput;
    bool jumpPressed;
    float recoilTimer;   // пока > 0, наземное управление не гасит отдачу

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        health = GetComponent<PlayerHealth>();
        rb.freezeRotation = true;

        if (cameraTransform == null && Camera.main != null)
            cameraTransform = Camera.main.transform;
    }

    /// <summary>Мгновенный толчок отдачи. Делится на массу тела,
    /// поэтому тяжёлое тело отбрасывается слабее.</summary>
    public void ApplyRecoil(Vector3 impulse)
    {
        // Dividing by mass makes this a true impulse: impulse 14 on a 2 kg body adds 7 m/s.
        Velocity += impulse / rb.mass;
        // На короткое время наземное управление не гасит скорость отдачи.
        recoilTimer = recoilControlLockTime;
        IsRecoilFlight = true;
    }

    public void ResetMotion()
    {
        // Setting velocity on a kinematic body is not allowed, so it is skipped.
        if (!rb.isKinematic)
            Velocity = Vector3.zero;

        recoilTimer = 0;
        IsRecoilFlight = false;
        jumpPressed = false;
    }

    void Update()
    {
        if (health != null && health.IsDead)
        {
            // Clearing input stops the last direction or a queued jump from carrying over into
            // respawn.
            moveInput = Vector2.zero;
            jumpPressed = false;
            return;
        }

        moveInput = new Vector2(
            Input.GetAxisRaw("Horizontal"),
            Input.GetAxisRaw("Vertical"));
        // Clamping stops diagonal input from moving faster than straight input.
        moveInput = Vector2.ClampMagnitude(moveInput, 1f);

        if (Input.GetKeyDown(KeyCode.Space))
            jumpPressed = true;   // прыжок фиксируется и выполняется в FixedUpdate
    }

    void FixedUpdate()
    {
        if (health != null && health.IsDead) return;

        IsGrounded = Physics.SphereCast(
            transform.position,
            checkRadius,
            Vector3.down,
            out RaycastHit _,
            checkDistance,
            groundMask,
            QueryTriggerInteraction.Ignore);

        // The timer is counted in physics steps so the lock length does not depend on frame rate.
        if (recoilTimer > 0) recoilTimer -= Time.fixedDeltaTime;

        // Тело поворачивается по горизонтали вслед за камерой;
        // от этого поворота зависит направление ввода.
        Quaternion yaw = Quaternion.Euler(0f, cameraTransform.eulerAngles.y, 0f);
        rb.MoveRotation(yaw);

        Vector3 wishDir = yaw * new Vector3(moveInput.x, 0f, moveInput.y);

        Vector3 vel = Velocity;
        Vector3 horizontalVel = new Vector3(vel.x, 0f, vel.z);

        // On the ground the speed snaps toward the input, which would cancel recoil at once, so
        // recoil time uses air control instead.
        if (IsGrounded && recoilTimer <= 0)
        {
            horizontalVel = Vector3.MoveTowards(
                horizontalVel,
                wishDir * moveSpeed,
                groundAcceleration * Time.fixedDeltaTime);
        }
        else
        {
            // In the air input only adds to speed without a cap, so recoil momentum is preserved.
            horizontalVel += wishDir * airAcceleration * Time.fixedDeltaTime;
        }

        vel.x = horizontalVel.x;
        vel.z = horizontalVel.z;

        // The jump flag is always cleared, so a press made in the air is dropped rather than
        // stored until landing.
        if (jumpPressed && IsGrounded)
            vel.y = jumpSpeed;
        jumpPressed = false;

        Velocity = vel;

        // Полёт от отдачи заканчивается после приземления,
        // когда блокировка управления уже истекла.
        if (IsRecoilFlight && IsGrounded && recoilTimer <= 0)
            IsRecoilFlight = false;
    }
}

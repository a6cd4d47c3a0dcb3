using UnityEngine;

/// <summary>
/// Пылевая пушка пришельца.
///
///   ЗАЖАТА ЛЕВАЯ: прицел зелёный — под прицелом обычная пыль,
///     ком растёт со временем. Прицел красный — под прицелом
///     тяжёлый объект (с тегом Heavy), ком не растёт.
///   ОТПУСТИЛИ: выстрел комом набранного размера; чем больше ком,
///     тем сильнее отдача.
/// Если держать ком слишком долго, игрок начинает получать урон.
/// </summary>
public class DustGun : MonoBehaviour
{
    [Header("Ком")]
    public float growTime = 3f;
    public float minDiameter = 0.3f;
    public float maxDiameter = 1.8f;

    [Header("Сбор")]
    public float collectRange = 10f;
    public string heavyTag = "Heavy";

    [Header("Выстрел")]
    public DustProjectile projectilePrefab;
    public float projectileSpeed = 30f;
    public float minFireSize = 0.1f;
    public AnimationCurve recoilBySize = new AnimationCurve(
        new Keyframe(0f, 2f, 0, 8f),
        new Keyframe(0.5f, 6f, 8f, 16f),
        new Keyframe(1f, 14f, 16f, 0));
    public AnimationCurve damageBySize = AnimationCurve.Linear(0f, 1f, 1f, 10f);

    [Header("Прицеливание")]
    public float minAimDistance = 3f;
    [Range(0.5f, 1f)]
    public float aimCorrectionDot = 0.94f;

    [Header("Риск удержания")]
    public float holdSafeTime = 5f;
    public float warningLeadTime = 1.5f;
    public float holdDamageStart = 5f;
    public float holdDamageGrowth = 5f;

    [Header("Ссылки")]
    public Transform dustBall;
    public Transform gunPivot;
    public Camera aimCamera;

    public enum AimState { NoTarget, Dust, TooHeavy }

    /// <summary>Размер кома 0..1.</summary>
    public float Size01 { get; private set; }

    public float HoldTime { get; private set; }
    public bool IsHolding { get; private set; }

    /// <summary>Куда сейчас смотрит прицел.</summary>
    public AimState Aim { get; private set; }
    public Vector3 AimPoint { get; private set; }

    /// <summary>0..1, показывается в интерфейсе перед тем, как начнётся урон.</summary>
    public float HoldWarning01 =>
        IsHolding && Size01 > 0f
            ? Mathf.InverseLerp(holdSafeTime - warningLeadTime, holdSafeTime, HoldTime)
            : 0f;

    PlayerController player;
    PlayerHealth health;
    Collider[] playerColliders;
    Renderer ballRenderer;
    Color ballBaseColor = Color.white;

    void Awake()
    {
        // Falls back to the main camera; if that is also missing, aiming uses the player's own
        // forward and Fire does nothing.
        if (aimCamera == null) aimCamera = Camera.main;
        player = GetComponent<PlayerController>();
        health = GetComponent<PlayerHealth>();
        // These colliders are handed to every projectile so it never collides with the player who
        // fired it.
        playerColliders = GetComponentsInChildren<Collider>();
        if (dustBall != null)
        {
            ballRenderer = dustBall.GetComponentInChildren<Renderer>();
            if (ballRenderer != null) ballBaseColor = ballRenderer.material.color;
            dustBall.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (health != null && health.IsDead)
        {
            // While dead the ball is dropped without firing, so releasing after respawn cannot
            // shoot a stale charge.
            ResetState();
            return;
        }

        RefreshAim();

        // Input counts only while the cursor is locked, so clicks into a menu or unlocked window
        // do not start charging.
        bool captureMouse = Cursor.lockState == CursorLockMode.Locked;
        bool leftHeld = captureMouse && Input.GetMouseButton(0);

        if (leftHeld)
        {
            if (!IsHolding)
            {
                IsHolding = true;
                // A new hold always starts from an empty ball and a zeroed timer.
                Size01 = 0f;
                HoldTime = 0f;
            }

            // Ком растёт, только когда прицел направлен на обычную пыль.
            // HoldTime не сбрасываем — время удержания продолжает идти,
            // независимо от того, что именно под прицелом в данный момент.
            if (Aim == AimState.Dust)
                Size01 = Mathf.Clamp01(Size01 + Time.deltaTime / growTime);

            // Время удержания идёт, только когда ком уже набран.
            if (Size01 > 0f)
                HoldTime += Time.deltaTime;

            // Damage per second grows linearly past the safe time: at 2 s over, 5 + 5 × 2 = 15 per
            // second, scaled by deltaTime for this frame.
            if (health != null && HoldTime > holdSafeTime)
            {
                float overtime = HoldTime - holdSafeTime;
                float damage = holdDamageStart + holdDamageGrowth * overtime;
                health.TakeDamage(damage * Time.deltaTime, "Скафандр перегружен");
            }
        }
        else if (IsHolding)
        {
            Release();
        }

        UpdateVisual();
    }

    void ResetState()
    {
        IsHolding = false;
        Size01 = 0f;
        HoldTime = 0f;
        Aim = AimState.NoTarget;
        UpdateVisual();
    }

    void Release()
    {
        // Balls smaller than minFireSize are discarded on release with no shot and no recoil.
        if (Size01 >= minFireSize)
            Fire(Size01);

        IsHolding = false;
        Size01 = 0f;
        HoldTime = 0f;
    }

    void Fire(float size)
    {
        if (aimCamera == null) return;

        Vector3 spawn = dustBall != null
            ? dustBall.position
            : transform.position + transform.forward * 1.5f + Vector3.up * 0.4f;
        // Direction is measured from the gun pivot, while the projectile itself spawns at the
        // ball.
        Vector3 muzzle = gunPivot != null ? gunPivot.position : spawn;

        // Летим в точку, на которую указывает пушка. Ближе minAimDistance
        // это либо земля под ногами, либо луч камеры касается коллайдера раньше,
        // чем видимая стена: в обоих случаях стреляем вдоль взгляда камеры.
        Vector3 dir = GetFireDirection(muzzle);

        if (projectilePrefab != null)
        {
            DustProjectile p = Instantiate(projectilePrefab, spawn, Quaternion.identity);
            // Projectile diameter uses the same lerp as the held ball, so size 0.5 gives 0.3 + 0.5
            // × 1.5 = 1.05.
            p.transform.localScale = Vector3.one * Mathf.Lerp(minDiameter, maxDiameter, size);
            p.Launch(dir * projectileSpeed, damageBySize.Evaluate(size), size, playerColliders);
        }
        else
        {
            Debug.LogWarning("В DustGun не назначен Projectile Prefab, снаряд не создан.");
        }

        float recoil = recoilBySize.Evaluate(size);
        // Recoil pushes opposite to the shot direction; ApplyRecoil divides it by the body's mass.
        if (player != null) player.ApplyRecoil(-dir * recoil);
        Debug.Log($"Выстрел: размер {size:0.00}, отдача {recoil:0.0} м/с");
    }

    /// <summary>
    /// Направление выстрела из точки from. Возвращает направление взгляда
    /// камеры, пока прицельная дистанция слишком короткая
    /// или точка под прицелом заметно в стороне от оси камеры.
    /// </summary>
    public Vector3 GetFireDirection(Vector3 from)
    {
        Vector3 cameraDirection = aimCamera != null
            ? aimCamera.transform.forward
            : transform.forward;

        // Aim point is used only if it is far enough and within the aimCorrectionDot cone of the
        // camera; 0.94 is roughly a 20 degree half-angle.
        Vector3 toAim = AimPoint - from;
        if (toAim.magnitude >= minAimDistance)
        {
            Vector3 aimDirection = toAim.normalized;
            if (Vector3.Dot(aimDirection, cameraDirection) >= aimCorrectionDot)
                return aimDirection;
        }

        return cameraDirection;
    }

    /// <summary>
    /// Точка под прицелом и её тип. Луч идёт из центра экрана камеры;
    /// объект дальше collectRange от игрока целью не считается.
    /// </summary>
    public void RefreshAim()
    {
        Aim = AimState.NoTarget;

        if (aimCamera == null)
        {
            // Without a camera there is no target, only a point 10 m ahead.
            AimPoint = transform.position + transform.forward * 10f;
            return;
        }

        // Луч из центра экрана; без попадания точка прицела лежит далеко
        // впереди вдоль луча.
        Ray ray = aimCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        AimPoint = ray.origin + ray.direction * 100f;

        // Берём все попадания вдоль луча и выбираем ближайшее, пропуская
        // собственные коллайдеры игрока и летящие снаряды.
        RaycastHit[] hits = Physics.RaycastAll(ray, 200f, ~0, QueryTriggerInteraction.Ignore);
        float bestDist = float.MaxValue;
        RaycastHit hit = default;
        bool found = false;
        foreach (RaycastHit h in hits)
        {
            // RaycastAll returns hits unsorted, so the nearest valid hit is chosen by hand.
            if (h.collider.transform.IsChildOf(transform)) continue;
            if (h.collider.GetComponentInParent<DustProjectile>() != null) continue;
            if (h.distance < bestDist) { bestDist = h.distance; hit = h; found = true; }
        }
        if (!found) return;
        AimPoint = hit.point;

        // Range is measured from the player, not the camera, and beyond it the point is still
        // aimed at but not collectable.
        if (Vector3.Distance(transform.position, hit.point) > collectRange) return;

        if (hit.collider.CompareTag(heavyTag))
            Aim = AimState.TooHeavy;
        else
            Aim = AimState.Dust;
    }

    void UpdateVisual()
    {
        if (dustBall == null) return;

        bool visible = IsHolding && Size01 > 0f;
        dustBall.gameObject.SetActive(visible);
        if (!visible) return;

        float d = Mathf.Lerp(minDiameter, maxDiameter, Size01);
        dustBall.localScale = Vector3.one * d;
        if (ballRenderer != null)
            ballRenderer.material.color = Color.Lerp(ballBaseColor, Color.red, HoldWarning01);
    }
}

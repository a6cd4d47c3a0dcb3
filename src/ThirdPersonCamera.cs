/*
 * Orbits the camera around a target each LateUpdate using mouse-driven yaw and pitch, shifted
 * sideways by a shoulder offset. A sphere cast along the arm finds the nearest blocking collider,
 * skipping the target's own children and anything under a DustProjectile. The camera snaps inward
 * to that obstacle at once but eases back outward at returnSpeed. Escape and left click toggle the
 * cursor lock, and mouse look only applies while the cursor is locked.
 */
using UnityEngine;

/// <summary>
/// Камера третьего лица. Путь от игрока до камеры проверяется сферой,
/// а не линией, чтобы камера не протискивалась в щели. Коллайдеры
/// самого игрока и снаряды препятствием не считаются.
///
/// Escape освобождает курсор, левый клик снова его захватывает.
/// </summary>
public class ThirdPersonCamera : MonoBehaviour
{
    [Header("Цель")]
    public Transform target;
    public Vector3 targetOffset = new Vector3(0f, 1.5f, 0f);

    [Header("Положение")]
    public float distance = 5f;
    public float shoulderOffset = 0.7f;
    public float sensitivity = 2f;
    public float minPitch = -30f;
    public float maxPitch = 85f;

    [Header("Столкновения")]
    public float collisionRadius = 0.3f;
    public float minDistance = 0.4f;
    public float returnSpeed = 8f;
    public LayerMask collisionMask = ~0;

    private float yaw;
    private float pitch = 15f;
    /// <summary>
    /// A negative value marks the arm length as not yet initialised.
    /// </summary>
    private float currentLength = -1f;

    private void Start()
    {
        if (target != null)
            yaw = target.eulerAngles.y;
        LockCursor();
    }

    private void LateUpdate()
    {
        if (target == null) return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UnlockCursor();
        }
        else if (Cursor.lockState != CursorLockMode.Locked && Input.GetMouseButtonDown(0))
        {
            LockCursor();
        }

        // While the cursor is unlocked, yaw and pitch keep their last values, so the view holds
        // still.
        if (Cursor.lockState == CursorLockMode.Locked)
        {
            yaw   += Input.GetAxis("Mouse X") * sensitivity;
            pitch -= Input.GetAxis("Mouse Y") * sensitivity;
            pitch  = Mathf.Clamp(pitch, minPitch, maxPitch);
        }

        Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
        Vector3 pivot = target.position + targetOffset;

        // The arm points back and to the side, so it is slightly longer than distance: with 0.7
        // and 5 its length is sqrt(0.49 + 25) ≈ 5.05.
        Vector3 arm = rotation * new Vector3(shoulderOffset, 0f, -distance);
        float fullLength = arm.magnitude;
        Vector3 direction = arm / fullLength;

        // В первом кадре камера сразу на полной дистанции. К препятствию
        // приближается мгновенно, обратно отходит плавно.
        if (currentLength < 0f) currentLength = fullLength;

        float wanted = fullLength;
        // An obstacle nearer than minDistance still leaves the camera at minDistance, so a hit at
        // 0.2 gives 0.4.
        if (FindObstacle(pivot, direction, fullLength, out float hitDistance))
            wanted = Mathf.Max(hitDistance, minDistance);

        if (wanted < currentLength)
            currentLength = wanted;
        else
            currentLength = Mathf.MoveTowards(currentLength, wanted,
                                              returnSpeed * Time.deltaTime);

        transform.SetPositionAndRotation(pivot + direction * currentLength, rotation);
    }

    private bool FindObstacle(Vector3 origin, Vector3 direction, float length, out float distanceToHit)
    {
        // The search starts at the full length so that only hits strictly nearer than the end of
        // the cast count, and blocked stays false if every hit is filtered out.
        distanceToHit = length;
        bool blocked = false;

        foreach (RaycastHit hit in Physics.SphereCastAll(origin, collisionRadius,
                                                         direction, length,
                                                         collisionMask,
                                                         QueryTriggerInteraction.Ignore))
        {
            // Сам игрок и снаряды — не препятствие.
            if (hit.collider.transform.IsChildOf(target))
                continue;
            if (hit.collider.GetComponentInParent<DustProjectile>() != null)
                continue;

            if (hit.distance < distanceToHit)
            {
                distanceToHit = hit.distance;
                blocked = true;
            }
        }

        return blocked;
    }

    private void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void UnlockCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}

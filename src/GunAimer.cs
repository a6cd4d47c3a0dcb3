using UnityEngine;

/// <summary>
/// Каждый LateUpdate обновляет прицел DustGun и поворачивает ствол
/// в направлении выстрела, вычисленном DustGun.GetFireDirection.
/// Выполняется раньше FloatingHand.
/// </summary>
[DefaultExecutionOrder(100)]
public class GunAimer : MonoBehaviour
{
    public Transform gunPivot;
    public float turnSpeed = 25f;

    DustGun gun;

    void Awake()
    {
        gun = GetComponent<DustGun>();
    }

    void LateUpdate()
    {
        if (gun == null || gunPivot == null) return;

        // Refreshes aim again in LateUpdate so the barrel follows the camera after it has moved
        // this frame.
        gun.RefreshAim();
        Quaternion target = Quaternion.LookRotation(
            gun.GetFireDirection(gunPivot.position),
            Vector3.up);
        // A zero or negative turnSpeed snaps the barrel straight to the target.
        if (turnSpeed <= 0f)
            gunPivot.rotation = target;
        else
            gunPivot.rotation = Quaternion.Slerp(gunPivot.rotation, target,
                1f - Mathf.Exp(-turnSpeed * Time.deltaTime));
    }
}

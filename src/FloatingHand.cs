/*
 * Moves this object toward a target in every LateUpdate, adding a small vertical sine bob, and
 * smooths its position with SmoothDamp and its rotation with a frame-rate-independent Slerp.
 * Execution order 200 makes it run after GunAimer at 100, so it follows poses that were already
 * set that frame.
 */
using UnityEngine;

/// <summary>
/// Рука, плавно следующая за целью. Сглаженное следование
/// и слабое покачивание дают ощущение лёгкости; при большом
/// отрыве рука сразу переносится к цели.
/// </summary>
[DefaultExecutionOrder(200)]
public class FloatingHand : MonoBehaviour
{
    public Transform target;
    public float bobPhase;

    [Header("Следование")]
    public float positionSmoothTime = 0.04f;
    public float rotationSpeed = 25f;
    public float snapDistance = 4f;

    [Header("Покачивание")]
    public float bobAmplitude = 0.03f;
    public float bobFrequency = 1.2f;

    Vector3 velocity;

    void LateUpdate()
    {
        if (target == null) return;

        // Different bobPhase values put hands out of step; at frequency 1.2 one full bob takes
        // about 0.83 s.
        float bob = Mathf.Sin(Time.time * bobFrequency * Mathf.PI * 2f + bobPhase) * bobAmplitude;
        Vector3 desiredPosition = target.position + Vector3.up * bob;

        if ((transform.position - desiredPosition).sqrMagnitude > snapDistance * snapDistance)
        {
            transform.position = desiredPosition;
            // Clearing the SmoothDamp velocity stops old speed from carrying on after the jump.
            velocity = Vector3.zero;
        }
        else if (positionSmoothTime <= 0f)
        {
            transform.position = desiredPosition;
        }
        else
        {
            transform.position = Vector3.SmoothDamp(
                transform.position, desiredPosition, ref velocity, positionSmoothTime);
        }

        // At speed 25 and 1/60 s, t ≈ 0.34 per frame, whatever the frame rate.
        float t = 1f - Mathf.Exp(-rotationSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, t);
    }
}

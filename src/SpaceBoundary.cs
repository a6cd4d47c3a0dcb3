using UnityEngine;

/// <summary>
/// Связь со скафандром есть только ниже границы. Выше warningHeight
/// экран начинает темнеть, на deathHeight игрок погибает
/// («Связь потеряна»).
///
/// Darkness — 0 ниже warningHeight, 1 на границе. GameUI.
///
/// Пока игрок мёртв, границу не проверяем и экран не затемняем.
/// </summary>
public class SpaceBoundary : MonoBehaviour
{
    public float warningHeight = 20f;
    public float deathHeight = 30f;

    public float Darkness => darkness;

    private PlayerHealth health;
    private float darkness;

    private void Awake()
    {
        health = GetComponent<PlayerHealth>();
    }

    private void Update()
    {
        if (health != null && health.IsDead)
        {
            // Darkness is reset so the boundary shading doesn't add to the death fade.
            darkness = 0f;
            return;
        }

        float playerHeight = transform.position.y;

        // Затемнение — постепенное от 0 до 1, чтобы игрок успел понять.
        darkness = Mathf.InverseLerp(warningHeight, deathHeight, playerHeight);

        // deathHeight — пересечение границы. Смерть не зависит
        // от полоски здоровья.
        if (playerHeight >= deathHeight && health != null)
            health.Kill("Связь потеряна");
    }
}

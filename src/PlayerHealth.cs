using System.Collections;
using UnityEngine;

/// <summary>
/// Здоровье игрока. Автомат состояний:
///
///   Жив ──(смертельный удар / потеря связи)──▶ Смерть
///   Смерть ──(экран потемнел, появилось «Связь потеряна»)──▶ Возрождение
///   Возрождение ──(игрок на месте, экран посветлел)──▶ Жив
///
/// Во время смерти игрок неподвижен, информация на экране погашена,
/// весь урон — без последствий.
///
/// Полоска здоровья изображается скриптом GameUI.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlayerHealth : MonoBehaviour
{
    [Header("Здоровье")]
    public float maxHealth = 100f;

    [Header("Удар о препятствие после выстрела")]
    public float impactSpeedThreshold = 8f;
    public float impactDamagePerSpeed = 6f;
    public float impactCooldown = 0.3f;

    [Header("Смерть и возрождение")]
    public float fadeOutTime = 0.5f;
    public float deathMessageTime = 1.2f;
    public float fadeInTime = 0.6f;

    public float Health { get; private set; }
    public bool IsDead { get; private set; }
    /// <summary>1 — сразу после удара, затухает. GameUI.</summary>
    public float DamageFlash => damageFlash;
    /// <summary>0 — экран чистый, 1 — полностью чёрный. GameUI.</summary>
    public float Fade => fade;
    /// <summary>Текст на экране смерти. GameUI.</summary>
    public string DeathMessage => deathMessage;

    private Rigidbody rb;
    private PlayerController controller;
    private Vector3 checkpointPosition;

    /// <summary>
    /// Starting at −10 means the first impact is never held back by the cooldown.
    /// </summary>
    private float lastImpactTime = -10f;

    // Поля HUD — только их читает GameUI
    private float fade;
    private float damageFlash;
    private string deathMessage = "";

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        controller = GetComponent<PlayerController>();
        Health = maxHealth;
        checkpointPosition = transform.position;
    }

    private void Update()
    {
        // Краснота
        damageFlash = Mathf.MoveTowards(damageFlash, 0f, Time.deltaTime * 1.5f);
    }

    /// <summary>
    /// Нанести урон. Когда здоровье кончается — смерть с указанной причиной.
    /// </summary>
    public void TakeDamage(float amount, string reason = "Скафандр повреждён")
    {
        if (IsDead || amount <= 0f) return;

        Health = Mathf.Max(0f, Health - amount);
        // The flash grows with the hit and is capped at 0.6; it never drops below a flash that is
        // already showing. Example: 10 damage gives 0.2 + 0.2 = 0.4.
        damageFlash = Mathf.Max(damageFlash, Mathf.Clamp(0.2f + amount * 0.02f, 0f, 0.6f));

        if (Health <= 0f)
            Kill(reason);
    }

    // ================================================================
    // ТОЧКА ВОЗРОЖДЕНИЯ
    // ================================================================

    /// <summary>
    /// Точка возрождения — туда вернут после смерти. Первая стоит
    /// в редакторе (точка старта).
    /// </summary>
    public void SetCheckpoint(Vector3 position, bool healFully)
    {
        checkpointPosition = position;
        // Healing is skipped during death because the respawn restores full health anyway.
        if (healFully && !IsDead)
            Health = maxHealth;
    }

    // ================================================================
    // СМЕРТЬ И ВОЗРОЖДЕНИЕ
    // ================================================================

    public void Kill(string reason)
    {
        // Both TakeDamage and SpaceBoundary can call Kill in the same frame; this guard keeps a
        // second death coroutine from starting.
        if (IsDead) return;
        StartCoroutine(DeathRoutine(reason));
    }

    private IEnumerator DeathRoutine(string reason)
    {
        IsDead = true;
        deathMessage = reason;

        if (controller != null) controller.ResetMotion();

        // Стоим столбом на месте смерти — пока экран темнеет
        rb.isKinematic = true;

        // Затемнение
        for (float t = 0f; t < fadeOutTime; t += Time.deltaTime)
        {
            fade = t / fadeOutTime;
            yield return null;
        }
        fade = 1f;

        yield return new WaitForSeconds(deathMessageTime);

        // Возрождение: переносим игрока в точку и восстанавливаем здоровье
        rb.position = checkpointPosition;
        transform.position = checkpointPosition;
        Physics.SyncTransforms();

        // Physics resumes only after the move, so no velocity from the death spot carries over;
        // ResetMotion is called again to clear controller state gathered during the pause.
        rb.isKinematic = false;
        if (controller != null) controller.ResetMotion();

        Health = maxHealth;
        // IsDead clears before the fade-in, so damage and the height check apply again while the
        // screen is still brightening.
        IsDead = false;
        deathMessage = "";

        // Проявление
        for (float t = 0f; t < fadeInTime; t += Time.deltaTime)
        {
            fade = 1f - t / fadeInTime;
            yield return null;
        }
        fade = 0f;
    }

    // ================================================================
    // УДАР О ПРЕПЯТСТВИЕ
    // ================================================================

    private void OnCollisionEnter(Collision collision)
    {
        if (IsDead) return;
        if (controller == null || !controller.IsRecoilFlight) return;
        // The cooldown stops several contacts of one impact from each dealing damage.
        if (Time.time < lastImpactTime + impactCooldown) return;

        // На землю после выстрела не считается — тогда выстрел бы
        // убивал. Только боковые и потолочные контакты.
        ContactPoint contact = collision.GetContact(0);
        // A normal with y above 0.7 points mostly upward (roughly within 45 degrees of vertical),
        // so landing on the ground is ignored; walls and ceilings still count.
        if (contact.normal.y > 0.7f) return;

        // Only the speed along the contact normal counts; sliding along a wall adds nothing.
        // Example: 12 units/s into a wall gives (12 − 8) × 6 = 24 damage.
        float impactSpeed = Mathf.Abs(Vector3.Dot(collision.relativeVelocity,
                                                  contact.normal));
        if (impactSpeed <= impactSpeedThreshold) return;

        lastImpactTime = Time.time;
        TakeDamage((impactSpeed - impactSpeedThreshold) * impactDamagePerSpeed,
                   "Скафандр повреждён");
    }
}

using UnityEngine;

/// <summary>
/// Зона чекпоинта: когда игрок входит в неё, запоминает позицию для возрождения.
/// На сцене это должен быть Collider с галочкой Is Trigger
/// (можно повесить на трамплин или платформу).
/// </summary>
public class Checkpoint : MonoBehaviour
{
    public bool healFully = true;
    bool activated;

    void OnTriggerEnter(Collider other)
    {
        // GetComponentInParent lets a trigger hit on any child collider of the player still find
        // the PlayerHealth on the root.
        PlayerHealth health = other.GetComponentInParent<PlayerHealth>();
        if (health == null) return;

        // The checkpoint is re-saved on every entry; only the log is limited to the first one.
        health.SetCheckpoint(transform.position, healFully);
        if (!activated)
        {
            activated = true;
            Debug.Log("Чекпоинт сохранён: " + name);
        }
    }
}

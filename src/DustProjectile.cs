using UnityEngine;

/// <summary>
/// Снаряд пылевой пушки: летит с заданной скоростью, при попадании
/// сообщает цели OnDustHit и исчезает. Без попаданий исчезает через lifeTime.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class DustProjectile : MonoBehaviour
{
    public float lifeTime = 6f;

    public float Damage { get; private set; }
    public float Size01 { get; private set; }

    Rigidbody rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void Launch(Vector3 velocity, float damage, float size01, Collider[] collidersToIgnore)
    {
        Damage = damage;
        Size01 = size01;

        // Снаряд не сталкивается с тем, кто его выпустил, иначе сразу
        // отскочит в сторону или спровоцирует отдачу.
        Collider myCol = GetComponent<Collider>();
        foreach (Collider c in collidersToIgnore)
            if (c != null) Physics.IgnoreCollision(myCol, c);

        rb.linearVelocity = velocity;
        Destroy(gameObject, lifeTime);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Сначала цель получает сообщение о попадании,
        // и только затем снаряд исчезает.
        collision.collider.SendMessage("OnDustHit", this, SendMessageOptions.DontRequireReceiver);
        // SendMessage runs synchronously, so the receiver gets the projectile before it is
        // destroyed.
        Destroy(gameObject);
    }
}

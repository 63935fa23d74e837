/*
 * Health listener that spawns a death particle prefab, named for the object factory, at a socket
 * transform when a hit leaves the health dead. Healing does nothing.
 */
using UnityEngine;

public class ParticlesOnDeath : MonoBehaviour, IHealthListener
{
    [SerializeField, ObjectFactoryPrototype]
    string _deathParticlesPrefab;

    [SerializeField]
    TransformSocket _transformSocket;

    #region IHealthListener implementation

    public void OnHeal()
    {
    }

    public void OnTakeHit(Health health, CellObject source)
    {
        // The socket transform is resolved on every hit, including hits that do not kill.
        Transform spawningTransform = _transformSocket.GetTransform(transform);

        if (health.IsDead && _deathParticlesPrefab != null)
        {
            // Spawned as a child at the socket's origin, so it follows the socket if the socket
            // moves.
            ObjectFactory.Prefetch(_deathParticlesPrefab)
                .Parent(spawningTransform)
                .LocalPosition(Vector3.zero)
                .Spawn();
        }
    }

    #endregion
}

/*
 * Spawns explosion or defuse effects for a mine. A defuse shows the defuse effect at once and the
 * explosion after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MineEffect : MonoBehaviour, IMineListener
{
    [SerializeField]
    [ObjectFactoryPrototype]
    private string _explodeEffect;

    [SerializeField]
    [ObjectFactoryPrototype]
    private string _defuseEffect;

    [SerializeField]
    private float delayTimer;

    public void OnDefuse()
    {
        // Runs on CommandManager so the delayed explosion still happens if this object is disabled
        // or removed.
        CommandManager.Instance.StartCoroutine(DelayToDefuse(delayTimer, this));
    }

    private static IEnumerator DelayToDefuse(float time, MineEffect effect)
    {
        // The position is captured before any yield, so the effects appear where the mine was.
        Vector3 position = effect.transform.position;
        ObjectFactorySpawnHandler defusal = ObjectFactory.Prefetch(effect._defuseEffect).Position(position);
        ObjectFactorySpawnHandler explosion = ObjectFactory.Prefetch(effect._explodeEffect).Position(position);

        defusal.Spawn();
        yield return new WaitForSeconds(0.25f);

        // The explosion appears delayTimer plus 0.25 s after the defuse effect.
        yield return new WaitForSeconds(time);
        explosion.Spawn();
    }

    public void OnExplode()
    {
        ObjectFactory.Prefetch(_explodeEffect).Position(transform.position).Spawn();
    }
}

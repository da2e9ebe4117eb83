// Stand-in for the game's orbs (RoR2.Orbs): an orb flies from its origin to its target hurt box and
// arrives after its duration (which Begin sets); OrbManager runs the arrivals as time steps. OrbEffect
// is the orb's visual, and R2API's OrbAPI registers the plug-in's orb types.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.Orbs
{
    public class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration, arrivalTime;
        public float distanceToTarget => target ? Vector3.Distance(origin, target.transform.position) : 0f;
        public virtual void Begin() { }
        public virtual void OnArrival() { }
    }

    public class OrbManager : MonoBehaviour
    {
        static OrbManager current;
        public static OrbManager instance => current ? current : current = new GameObject("OrbManager").AddComponent<OrbManager>();
        readonly List<Orb> orbs = new List<Orb>();

        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orb.arrivalTime = Time.time + orb.duration;
            orbs.Add(orb);
        }

        protected void FixedUpdate()
        {
            foreach (var orb in orbs.Where(o => o.arrivalTime <= Time.time + 1e-4f).ToArray())
            {
                orbs.Remove(orb);
                orb.OnArrival();
            }
        }
    }

    /// <summary>Moves from the effect's origin to its target over the flight time (the effect data's genericFloat), then shows the end effect there.</summary>
    public class OrbEffect : MonoBehaviour
    {
        public GameObject endEffect;
        float age;

        protected void Update()
        {
            var data = gameObject.FindComponent<EffectComponent>()?.effectData ?? new EffectData { origin = transform.position };
            var target = data.rootObject ? data.rootObject.transform.position : data.origin;
            age += Time.deltaTime;
            transform.position = Vector3.Lerp(data.origin, target, data.genericFloat > 0 ? Mathf.Clamp01(age / data.genericFloat) : 1f);
            if (age < data.genericFloat) return;
            if (endEffect) EffectManager.SimpleEffect(endEffect, transform.position, Quaternion.identity, true);
            Destroy(gameObject);
        }
    }
}

namespace R2API
{
    public static class OrbAPI
    {
        internal static readonly HashSet<Type> orbTypes = new HashSet<Type>();
        public static bool AddOrb(Type t) => orbTypes.Add(t);
    }
}

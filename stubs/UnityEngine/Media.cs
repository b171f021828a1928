// Stand-in for the Unity engine, written from how the game calls it; not Unity.
// Sound, camera, renderers and particles: nothing is drawn or heard, the state is kept.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>Keeps its clip and whether it plays; the host may read the last clip played.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class Camera : Behaviour
    {
        /// <summary>The enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main =>
            Engine.Live().Where(go => go.CompareTag("MainCamera")).Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>
        /// A ray straight down from above the camera: the screen centre is pixel (0, 0) below the
        /// camera, and one pixel is one world unit along x and z.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Ray(new Vector3(p.x + position.x, p.y, p.z + position.y), -Vector3.up);
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material(string name) { this.name = name; }

        public Material(Material source) : this(source.name) { color = source.color; }

        public void Lerp(Material start, Material end, float t) => color = Color.Lerp(start.color, end.color, t);
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
    }

    public class SkinnedMeshRenderer : Component
    {
        public Material sharedMaterial;
        private Material instance;

        /// <summary>Reading gives the renderer its own copy of the shared material, as in Unity.</summary>
        public Material material
        {
            get => instance ?? (instance = sharedMaterial == null ? null : new Material(sharedMaterial));
            set => instance = value;
        }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
        internal GameObject other;
    }

    /// <summary>
    /// Play emits one particle at the system's origin moving along its local forward at startSpeed;
    /// particles live startLifetime seconds in local coordinates. With collision on, a particle that
    /// enters a solid collider dies there and sends OnParticleCollision to the system's behaviours.
    /// </summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            internal float remainingLifetime;
            internal HashSet<Collider> inside;
        }

        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public float startSize = 1f;
        public Color startColor = Color.white;
        public float duration = 5f;
        public bool playOnAwake = true;
        public bool collision;

        private readonly List<Particle> particles = new List<Particle>();
        private readonly List<ParticleCollisionEvent> events = new List<ParticleCollisionEvent>();

        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;

        public void Play()
        {
            if (isPlaying)
                return;
            isPlaying = true;
            particles.Add(new Particle { velocity = Vector3.forward * startSpeed, remainingLifetime = startLifetime, inside = Touched(transform.position) });
        }

        public void Stop() => isPlaying = false;

        public void Clear(bool withChildren = true) => particles.Clear();

        public int GetParticles(Particle[] buffer)
        {
            int count = System.Math.Min(buffer.Length, particles.Count);
            for (int i = 0; i < count; i++)
                buffer[i] = particles[i];
            return count;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            for (int i = 0; i < size && i < particles.Count; i++)
            {
                Particle p = particles[i];
                p.position = buffer[i].position;
                p.velocity = buffer[i].velocity;
                particles[i] = p;
            }
        }

        public int GetSafeCollisionEventSize() => events.Count;

        public int GetCollisionEvents(GameObject go, ParticleCollisionEvent[] collisionEvents)
        {
            int count = 0;
            foreach (ParticleCollisionEvent e in events)
                if (e.other == go && count < collisionEvents.Length)
                    collisionEvents[count++] = e;
            return count;
        }

        private HashSet<Collider> Touched(Vector3 point) =>
            new HashSet<Collider>(Physics.Colliders().Where(c => !c.isTrigger && c.transform.root != transform.root && c.Distance(point) <= 0f));

        internal void Simulate(float dt)
        {
            events.Clear();
            var hits = new List<GameObject>();
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                if (collision)
                {
                    Vector3 world = transform.TransformPoint(p.position);
                    HashSet<Collider> now = Touched(world);
                    Collider entered = now.FirstOrDefault(c => !p.inside.Contains(c));
                    p.inside = now;
                    if (entered != null)
                    {
                        events.Add(new ParticleCollisionEvent { intersection = world, other = entered.gameObject });
                        hits.Add(entered.gameObject);
                        particles.RemoveAt(i);
                        continue;
                    }
                }
                particles[i] = p;
            }
            foreach (GameObject other in hits.Distinct())
                Engine.SendToObject(gameObject, "OnParticleCollision", other);
        }
    }
}

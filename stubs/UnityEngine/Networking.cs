// Stand-in for the Unity engine's UNet (UnityEngine.Networking), written from how the game calls it; not Unity.
// One process is the host: server and local client at once. Commands and RPCs run where they are
// called; SyncVar hooks are called once a frame for every changed hooked field.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute { }

    public static class NetworkServer
    {
        public static bool active { get; internal set; } = true;

        /// <summary>On the host the object already exists for the local client; it starts on the next frame.</summary>
        public static void Spawn(GameObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private static readonly Dictionary<Type, (FieldInfo field, MethodInfo hook)[]> hooked = new Dictionary<Type, (FieldInfo, MethodInfo)[]>();
        private object[] lastPassed;

        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer => Engine.LocalPlayer != null && Engine.LocalPlayer == gameObject;

        public virtual void PreStartClient() { }

        public virtual void OnStartLocalPlayer() { }

        /// <summary>Calls hook(newValue) for each hooked SyncVar whose value changed since it was last passed on.</summary>
        internal void CheckSyncVarHooks(bool baselineOnly = false)
        {
            var fields = Hooked(GetType());
            if (lastPassed == null || baselineOnly)
            {
                lastPassed = fields.Select(f => f.field.GetValue(this)).ToArray();
                return;
            }
            for (int i = 0; i < fields.Length; i++)
            {
                object value = fields[i].field.GetValue(this);
                if (Equals(value, lastPassed[i]))
                    continue;
                lastPassed[i] = value;
                Engine.Send(this, fields[i].hook.Name, value);
            }
        }

        private static (FieldInfo field, MethodInfo hook)[] Hooked(Type type)
        {
            if (hooked.TryGetValue(type, out var known))
                return known;
            var found = new List<(FieldInfo field, MethodInfo hook)>();
            for (Type t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    string hook = field.GetCustomAttribute<SyncVarAttribute>()?.hook;
                    if (hook != null)
                        found.Add((field, Engine.FindMethod(type, hook, 1)));
                }
            return hooked[type] = found.ToArray();
        }
    }

    /// <summary>Sets triggers on the Animator of the same object for every peer.</summary>
    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator => GetComponent<Animator>();

        public void SetTrigger(string triggerName) => animator.SetTrigger(triggerName);
    }
}

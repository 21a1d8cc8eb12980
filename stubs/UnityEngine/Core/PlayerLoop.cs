// Stand-in for the Unity engine (UnityEngine): the player loop. It keeps the live objects, sends the
// MonoBehaviour messages the way Unity does (Awake then OnEnable when a component becomes active, Start
// once before its first FixedUpdate, Update or LateUpdate, so one enabled in an Update starts on that frame,
// FixedUpdate on fixed steps, Update, coroutines, LateUpdate, OnDisable, OnDestroy), lets the animators
// follow their controllers after Update and coroutines, and destroys objects at the end of the frame. A
// behaviour enabled or created during a FixedUpdate, Update or LateUpdate pass gets that message from the
// next such pass on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        /// <summary>
        /// Unity limits catch-up through Time.maximumDeltaTime, which clamps the frame's deltaTime,
        /// not through a count of steps. Here at most five FixedUpdate passes run in a frame,
        /// whatever the fixed step, and any backlog left after the fifth is dropped. For example,
        /// with a fixedDeltaTime of 0.02, a 0.5 s frame runs five steps and throws away the
        /// remaining 0.4 s.
        /// </summary>
        const int MaxFixedStepsPerFrame = 5;

        // Live GameObjects (in scenes) and MonoBehaviours, in creation order; destroyed ones are
        // removed at the end of the frame. Assets (prefabs) are kept apart and get no messages.
        internal static readonly List<GameObject> liveGameObjects = new List<GameObject>();
        internal static readonly List<GameObject> assetGameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Animator> s_animators = new List<Animator>();

        static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        static readonly List<Object> s_pendingDestroys = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_timedDestroys = new List<KeyValuePair<Object, float>>();

        // While deferred (a scene being built, a copy being made), activation waits for the end.
        static int s_deferDepth;
        static readonly List<GameObject> s_deferred = new List<GameObject>();
        static readonly HashSet<GameObject> s_deferredSet = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

        static float s_fixedAccumulator;
        // Counts the passes of SendToRunning: a behaviour enabled during a pass gets its message from the next.
        static int s_pass;

        internal static void Register(GameObject go)
        {
            (go.m_isAsset ? assetGameObjects : liveGameObjects).Add(go);
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb && !c.m_gameObject.m_isAsset) behaviours.Add(mb);
            else if (c is Animator animator && !c.m_gameObject.m_isAsset) s_animators.Add(animator);
        }

        internal static void BeginDefer() { s_deferDepth++; }

        internal static void EndDefer()
        {
            s_deferDepth--;
            if (s_deferDepth > 0) return;
            while (s_deferred.Count > 0) {
                GameObject[] waiting = s_deferred.ToArray();
                s_deferred.Clear();
                s_deferredSet.Clear();
                foreach (GameObject go in waiting) RefreshComponents(go);
            }
        }

        // Brings the messages of the object and its children in line with their activity.
        internal static void RefreshTree(GameObject go)
        {
            RefreshComponents(go);
            foreach (Transform child in go.m_transform.m_children.ToArray()) RefreshTree(child.m_gameObject);
        }

        static void RefreshComponents(GameObject go)
        {
            if (go.m_destroyed || go.m_isAsset) return;
            if (s_deferDepth > 0) {
                if (s_deferredSet.Add(go)) s_deferred.Add(go);
                return;
            }
            foreach (Component c in go.m_components.ToArray()) Refresh(c);
        }

        // The components that follow their object's activity: behaviours get their messages, animators restart.
        internal static void Refresh(Component c)
        {
            if (c is MonoBehaviour mb) RefreshBehaviour(mb);
            else if (c is Animator animator) animator.Refresh();
        }

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            GameObject go = mb.m_gameObject;
            if (mb.m_destroyed || go.m_isAsset) return;
            if (s_deferDepth > 0) {
                if (s_deferredSet.Add(go)) s_deferred.Add(go);
                return;
            }
            if (go.activeInHierarchy) {
                if (!mb.m_awakeCalled) {
                    mb.m_awakeCalled = true;
                    Messages.Send(mb, "Awake");
                    if (mb.m_destroyed || !go.activeInHierarchy) return;
                }
                if (mb.m_enabled && !mb.m_enableSent) {
                    mb.m_enableSent = true;
                    mb.m_enabledInPass = s_pass;
                    if (!mb.m_started && !mb.m_inStartQueue) {
                        mb.m_inStartQueue = true;
                        s_startQueue.Add(mb);
                    }
                    Messages.Send(mb, "OnEnable");
                } else if (!mb.m_enabled && mb.m_enableSent) {
                    mb.m_enableSent = false;
                    Messages.Send(mb, "OnDisable");
                }
            } else {
                if (mb.m_enableSent) {
                    mb.m_enableSent = false;
                    Messages.Send(mb, "OnDisable");
                }
                mb.StopAllCoroutines();
            }
        }

        static void RunStarts()
        {
            if (s_startQueue.Count == 0) return;
            MonoBehaviour[] waiting = s_startQueue.ToArray();
            s_startQueue.Clear();
            foreach (MonoBehaviour mb in waiting) {
                mb.m_inStartQueue = false;
                if (mb.m_destroyed || mb.m_started || !mb.m_enableSent) continue;
                mb.m_started = true;
                MethodInfo start = Messages.Find(mb.GetType(), "Start");
                if (start == null) continue;
                object result = Messages.Call(mb, start);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        static void SendToRunning(string message)
        {
            int count = behaviours.Count;
            s_pass++;
            for (int i = 0; i < count; i++) {
                MonoBehaviour mb = behaviours[i];
                if (mb.m_destroyed || !mb.m_started || !mb.m_enabled || !mb.m_enableSent || mb.m_enabledInPass == s_pass) continue;
                MethodInfo method = Messages.Find(mb.GetType(), message);
                if (method != null && mb.m_gameObject.activeInHierarchy) Messages.Call(mb, method);
            }
        }

        internal static void RunFrame(float step)
        {
            Time.BeginFrame(step);
            Input.BeginFrame();
            SceneManager.ProcessLoads();

            s_fixedAccumulator += Time.deltaTime;
            float fixedStep = Time.fixedDeltaTime;
            int steps = 0;
            while (fixedStep > 0f && s_fixedAccumulator >= fixedStep && steps < MaxFixedStepsPerFrame) {
                s_fixedAccumulator -= fixedStep;
                steps++;
                RunStarts();
                Time.inFixedUpdate = true;
                try {
                    SendToRunning("FixedUpdate");
                } finally {
                    Time.inFixedUpdate = false;
                }
            }
            if (steps == MaxFixedStepsPerFrame && s_fixedAccumulator >= fixedStep) s_fixedAccumulator = 0f;

            RunStarts();
            SendToRunning("Update");
            Invokes.Run();
            Coroutines.ResumeAfterUpdate();
            int animators = s_animators.Count;
            for (int i = 0; i < animators; i++) {
                if (!s_animators[i].m_destroyed) s_animators[i].UpdateController();
            }
            RunStarts();
            SendToRunning("LateUpdate");
            Coroutines.ResumeAtEndOfFrame();
            ProcessDestroys();
            Compact();
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is Transform) {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
                return;
            }
            if (t > 0f) s_timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else s_pendingDestroys.Add(obj);
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < s_timedDestroys.Count; i++) {
                if (Time.time >= s_timedDestroys[i].Value) {
                    s_pendingDestroys.Add(s_timedDestroys[i].Key);
                    s_timedDestroys.RemoveAt(i--);
                }
            }
            while (s_pendingDestroys.Count > 0) {
                Object[] due = s_pendingDestroys.ToArray();
                s_pendingDestroys.Clear();
                foreach (Object obj in due) DestroyNow(obj);
            }
        }

        // Destroys now: OnDisable and OnDestroy for the behaviours that had OnEnable and Awake.
        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go) {
                DestroyGameObject(go);
            } else if (obj is Component c) {
                if (c is Transform) {
                    Destroy(c, 0f);
                    return;
                }
                if (c is MonoBehaviour mb) SendDestroyMessages(mb);
                c.m_gameObject.m_components.RemoveAll(x => ReferenceEquals(x, c));
                c.m_destroyed = true;
            } else {
                obj.m_destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_beingDestroyed) return;
            go.m_beingDestroyed = true;
            List<MonoBehaviour> tree = new List<MonoBehaviour>();
            CollectBehaviours(go, tree);
            foreach (MonoBehaviour mb in tree) {
                if (mb.m_destroyed) continue;
                mb.StopAllCoroutines();
                if (mb.m_enableSent) {
                    mb.m_enableSent = false;
                    Messages.Send(mb, "OnDisable");
                }
            }
            foreach (MonoBehaviour mb in tree) {
                if (!mb.m_destroyed && mb.m_awakeCalled) Messages.Send(mb, "OnDestroy");
            }
            if (go.m_destroyed) return;
            Transform parent = go.m_transform.m_parent;
            if (parent is not null) parent.m_children.RemoveAll(t => ReferenceEquals(t, go.m_transform));
            MarkDestroyed(go);
        }

        static void SendDestroyMessages(MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            if (mb.m_enableSent) {
                mb.m_enableSent = false;
                Messages.Send(mb, "OnDisable");
            }
            if (mb.m_awakeCalled) Messages.Send(mb, "OnDestroy");
        }

        static void CollectBehaviours(GameObject go, List<MonoBehaviour> into)
        {
            foreach (Component c in go.m_components) {
                if (c is MonoBehaviour mb) into.Add(mb);
            }
            foreach (Transform child in go.m_transform.m_children) CollectBehaviours(child.m_gameObject, into);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            foreach (Component c in go.m_components) c.m_destroyed = true;
            foreach (Transform child in go.m_transform.m_children) MarkDestroyed(child.m_gameObject);
        }

        static void Compact()
        {
            liveGameObjects.RemoveAll(g => g.m_destroyed);
            behaviours.RemoveAll(b => b.m_destroyed);
            s_animators.RemoveAll(a => a.m_destroyed);
            Coroutines.Compact();
        }

        // Back to a clean state: every object gone (without messages).
        internal static void Clear()
        {
            foreach (GameObject go in liveGameObjects) MarkDestroyed(go);
            foreach (GameObject go in assetGameObjects) MarkDestroyed(go);
            liveGameObjects.Clear();
            assetGameObjects.Clear();
            behaviours.Clear();
            s_animators.Clear();
            s_startQueue.Clear();
            s_pendingDestroys.Clear();
            s_timedDestroys.Clear();
            s_deferDepth = 0;
            s_deferred.Clear();
            s_deferredSet.Clear();
            s_fixedAccumulator = 0f;
            Coroutines.Clear();
            Invokes.Clear();
        }
    }
}

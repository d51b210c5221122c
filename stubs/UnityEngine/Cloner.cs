// Stand-in of Unity's Instantiate: clones the whole hierarchy, copies what Unity serializes
// (public and [SerializeField] fields, lists, arrays and [Serializable] classes) and points
// references inside the hierarchy at the clone. The clones wake after their fields are copied.
// Instantiating an asset kept out of the scene (a bundle's object) prints an `instantiate` line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            if (original is GameObject || original is Component)
            {
                var go = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                GameObject copy = null;
                // Unity's Instantiate prints nothing; this line marks the cloning of an object
                // that is not in the scene, such as one loaded from a bundle.
                if (!Host.Objects.Contains(go)) Host.Print($"instantiate {go.name}");
                Host.Build(() =>
                {
                    copy = CloneTree(go, map);
                    copy.name = go.name + "(Clone)";
                    foreach (var pair in map.ToList())
                        if (pair.Key is Component c && c is not Transform)
                        {
                            CopyFields(c, (Component)pair.Value, map);
                            if (c is Behaviour b) ((Behaviour)pair.Value).enabledField = b.enabled;
                        }
                    copy.transform.SetParent(parent, false);
                    copy.transform.localPosition = go.transform.localPosition;
                    copy.transform.localRotation = go.transform.localRotation;
                    if (position.HasValue) copy.transform.position = position.Value;
                    if (rotation.HasValue) copy.transform.rotation = rotation.Value;
                });
                return map[original];
            }
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, clone, new Dictionary<Object, Object>());
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject CloneTree(GameObject go, Dictionary<Object, Object> map)
        {
            var types = go.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
            var copy = new GameObject(go.name, types) { tag = go.tag, layer = go.layer };
            copy.active = go.active;
            map[go] = copy;
            map[go.transform] = copy.transform;
            copy.transform.localPosition = go.transform.localPosition;
            copy.transform.localRotation = go.transform.localRotation;
            copy.transform.localScale = go.transform.localScale;
            foreach (var c in go.components.Where(c => c is not Transform && !c.destroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = cc;
                copy.Attach(cc);
            }
            foreach (var child in go.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>
        /// UnityEvent fields keep whatever the clone's constructor made, so persistent listeners
        /// set on the original are not carried over, whereas Unity serializes UnityEvent fields and
        /// copies them.
        /// </summary>
        static bool Serialized(FieldInfo f, bool engineType) =>
            !f.IsStatic && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
            !typeof(Events.UnityEvent).IsAssignableFrom(f.FieldType) &&
            (engineType || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(Fields))
                    if (Serialized(f, engine))
                    {
                        var v = Copy(f.GetValue(from), map, depth, engine);
                        if (v != Skip) f.SetValue(to, v);
                    }
            }
        }

        /// <summary>A value Unity does not serialize: the clone keeps what its constructor made.</summary>
        static readonly object Skip = new object();

        static object Copy(object v, Dictionary<Object, Object> map, int depth, bool engine)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map, depth, engine), i);
                    return arr;
            }
            var type = v.GetType();
            if (type.IsValueType) return v;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(Copy(item, map, depth, engine));
                return list;
            }
            // Nested serializable classes are copied only eight levels deep and only when they
            // have a parameterless constructor; deeper or constructor-less values are skipped,
            // whereas Unity's own depth limit is ten levels.
            if (!engine && (type.Attributes & TypeAttributes.Serializable) != 0 && depth < 8 && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = Activator.CreateInstance(type);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return engine ? v : Skip;
        }
    }
}

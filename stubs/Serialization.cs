// Stand-in for how Unity's serializer fills and copies a component's fields (empty serialized values on a new
// component, deep copies on Instantiate), written for this project. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Serialization
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool Ours(Type t) => t.Assembly == typeof(Object).Assembly;

        // The fields Unity would serialize (public ones of the game's types, every field of the stand-in's own).
        static IEnumerable<FieldInfo> Fields(Type type, Type stop)
        {
            for (Type t = type; t != null && t != stop; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (!f.Attributes.HasFlag(FieldAttributes.NotSerialized) && !f.IsInitOnly && (f.IsPublic || Ours(t) || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        static bool Serializable(Type t) =>
            t.IsClass && !t.IsAbstract && t.Attributes.HasFlag(TypeAttributes.Serializable) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

        static object Empty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t.Namespace == "UnityEngine.Events" && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(t);
            return Serializable(t) ? Activator.CreateInstance(t) : null;
        }

        internal static void Fill(object o, int depth)
        {
            // Nesting is cut off past depth 7 here, in Fill and also in Copy, which returns null
            // at that point; Unity's serializer allows 10 levels.
            if (depth > 7 || Ours(o.GetType())) return;
            foreach (FieldInfo f in Fields(o.GetType(), typeof(Component)))
            {
                if (f.FieldType.IsValueType || Ours(f.DeclaringType)) continue;
                object v = f.GetValue(o);
                if (v == null && (v = Empty(f.FieldType)) != null) f.SetValue(o, v);
                if (v != null && Serializable(v.GetType()) && !(v is IList)) Fill(v, depth + 1);
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType(), typeof(Component)))
                f.SetValue(to, Copy(f.GetValue(from), map, 0, Ours(f.DeclaringType)));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth, bool share)
        {
            if (v == null || depth > 7) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (t.Namespace == "UnityEngine.Events")
            {
                // A listener on an object of the copied hierarchy calls the copy, as Unity's persistent calls do.
                object copy = Activator.CreateInstance(t);
                FieldInfo listeners = t.GetField("listeners", BindingFlags.Instance | BindingFlags.NonPublic);
                var to = (IList)listeners.GetValue(copy);
                foreach (Delegate d in (IList)listeners.GetValue(v))
                    to.Add(d.Target is Object target && map.TryGetValue(target, out Object m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d);
                return copy;
            }
            if (v is Array a)
            {
                Array c = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) c.SetValue(Copy(a.GetValue(i), map, depth + 1, share), i);
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var c = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) c.Add(Copy(e, map, depth + 1, share));
                return c;
            }
            if (Serializable(t))
            {
                object c = Activator.CreateInstance(t);
                foreach (FieldInfo f in Fields(t, typeof(object))) f.SetValue(c, Copy(f.GetValue(v), map, depth + 1, share));
                return c;
            }
            return share ? v : null;
        }
    }
}

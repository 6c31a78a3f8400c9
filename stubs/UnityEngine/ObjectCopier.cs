// Stand-in for the Unity engine: not the engine. ObjectCopier: the copying behind Object.Instantiate.
// As the engine does, a copied script keeps the values of the fields the engine saves (public or
// [SerializeField], of types it can save); its other fields start as a new script's would. The
// engine's own components and assets are copied field by field. References to objects inside the
// copied hierarchy are turned to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCopier
    {
        // The engine stops copying nested plain classes at this depth.
        private const int MaxDepth = 10;

        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Copy(Object original)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Component component = original as Component;
            if (component != null)
            {
                Dictionary<Object, Object> map = CopyHierarchy(component.gameObject);
                return map[component];
            }
            GameObject gameObject = original as GameObject;
            if (gameObject != null)
                return CopyHierarchy(gameObject)[gameObject];

            Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            CopyEngineFields(original, copy, original.GetType(), typeof(object), new Dictionary<Object, Object>());
            copy.isDestroyed = false;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static Dictionary<Object, Object> CopyHierarchy(GameObject originalRoot)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copyRoot = CopyGameObject(originalRoot, null, map, pairs);
            copyRoot.name = originalRoot.name + "(Clone)";
            copyRoot.transform.localPosition = originalRoot.transform.position;
            copyRoot.transform.localRotation = originalRoot.transform.rotation;

            foreach (KeyValuePair<Component, Component> pair in pairs)
                CopyComponentFields(pair.Key, pair.Value, map);

            if (copyRoot.activeInHierarchy)
                copyRoot.ActiveInHierarchyChanged();
            return map;
        }

        // Makes the game object and its children with their components, without any message yet.
        private static GameObject CopyGameObject(GameObject original, Transform parent, Dictionary<Object, Object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(original.name);
            copy.SetActiveQuietly(original.activeSelf);
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.isStatic = original.isStatic;
            copy.hideFlags = original.hideFlags;
            map[original] = copy;
            map[original.transform] = copy.transform;
            if (parent != null)
                copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;

            foreach (Component component in original.components)
            {
                if (component is Transform || component.isDestroyed)
                    continue;
                Component componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachQuietly(componentCopy);
                map[component] = componentCopy;
                pairs.Add(new KeyValuePair<Component, Component>(component, componentCopy));
            }
            foreach (Transform child in original.transform.children.ToArray())
                CopyGameObject(child.gameObject, copy.transform, map, pairs);
            return copy;
        }

        private static void CopyComponentFields(Component original, Component copy, Dictionary<Object, Object> map)
        {
            Behaviour originalBehaviour = original as Behaviour;
            if (originalBehaviour != null)
                ((Behaviour)copy).SetEnabledQuietly(originalBehaviour.enabled);
            copy.hideFlags = original.hideFlags;
            Assembly engine = typeof(Object).Assembly;
            for (Type type = original.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                if (type.Assembly == engine)
                    CopyEngineFields(original, copy, type, type.BaseType, map);
                else
                    CopySavedFields(original, copy, type, map, 0);
            }
        }

        // Every field declared from type up to (not including) stop, with the engine's own inner
        // state (lists, tables, helper objects) copied too, so the copy changes apart from the original.
        private static void CopyEngineFields(object original, object copy, Type type, Type stop, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != stop; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(InstanceFields))
                    field.SetValue(copy, CopyEngineValue(field.GetValue(original), map, 0));
            }
        }

        private static object CopyEngineValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            if (value is Object reference)
                return Remap(reference, map);
            Type type = value.GetType();
            if (type.IsValueType || value is string || value is Type || value is Delegate)
                return value;
            if (value is Array array)
            {
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    arrayCopy.SetValue(CopyEngineValue(array.GetValue(i), map, depth + 1), i);
                return arrayCopy;
            }
            if (depth >= MaxDepth)
                return value;
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition == typeof(List<>))
                {
                    IList listCopy = (IList)Activator.CreateInstance(type);
                    foreach (object item in (IList)value)
                        listCopy.Add(CopyEngineValue(item, map, depth + 1));
                    return listCopy;
                }
                if (definition == typeof(Dictionary<,>) || definition == typeof(HashSet<>))
                {
                    object comparer = type.GetProperty("Comparer").GetValue(value);
                    object setCopy = Activator.CreateInstance(type, comparer);
                    MethodInfo add = definition == typeof(HashSet<>) ? type.GetMethod("Add") : null;
                    foreach (object item in (IEnumerable)value)
                    {
                        if (add != null)
                        {
                            add.Invoke(setCopy, new[] { CopyEngineValue(item, map, depth + 1) });
                        }
                        else
                        {
                            DictionaryEntry entry = new DictionaryEntry(
                                item.GetType().GetProperty("Key").GetValue(item),
                                item.GetType().GetProperty("Value").GetValue(item));
                            ((IDictionary)setCopy).Add(entry.Key, CopyEngineValue(entry.Value, map, depth + 1));
                        }
                    }
                    return setCopy;
                }
            }
            if (type.Assembly != typeof(Object).Assembly)
                return value;
            object copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyEngineFields(value, copy, type, typeof(object), map);
            return copy;
        }

        // The fields the engine saves, declared by type itself.
        private static void CopySavedFields(object original, object copy, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in type.GetFields(InstanceFields))
            {
                if (!IsSaved(field))
                    continue;
                field.SetValue(copy, CopyValue(field.GetValue(original), map, depth));
            }
        }

        private static bool IsSaved(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                return false;
            return IsSavedType(field.FieldType);
        }

        private static bool IsSavedType(Type type)
        {
            if (type.IsArray)
                return type.GetArrayRank() == 1 && IsSavedElementType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSavedElementType(type.GetGenericArguments()[0]);
            return IsSavedElementType(type);
        }

        private static bool IsSavedElementType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                return true;
            if (typeof(Object).IsAssignableFrom(type))
                return true;
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
                return true;
            if (type.IsGenericType || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type))
                return false;
            return type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            if (value is Object reference)
                return Remap(reference, map);
            if (value is Array array)
                return CopyArray(array, map, depth);
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, map, depth));
                return list;
            }
            if (type.IsPrimitive || type.IsEnum || value is string || type.Assembly == typeof(Object).Assembly)
                return value;
            // A plain [Serializable] class or struct of the game: copied by value, field by field.
            if (depth >= MaxDepth)
                return type.IsValueType ? value : null;
            object copy = type.IsValueType ? Activator.CreateInstance(type) : CreatePlain(type);
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                CopySavedFields(value, copy, t, map, depth + 1);
            return copy;
        }

        private static object CreatePlain(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static Array CopyArray(Array array, Dictionary<Object, Object> map, int depth)
        {
            Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
            for (int i = 0; i < array.Length; i++)
                copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
            return copy;
        }

        private static Object Remap(Object reference, Dictionary<Object, Object> map)
        {
            Object copy;
            return map.TryGetValue(reference, out copy) ? copy : reference;
        }
    }
}

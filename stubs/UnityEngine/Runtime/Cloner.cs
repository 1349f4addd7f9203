// Stand-in for Unity's Instantiate: copies an object tree (GameObjects, their components' serialized fields, transforms)
// so that references inside the tree point at the copies and references outside stay; the copies then wake up (Awake/OnEnable).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.Runtime
{
  internal static class Cloner
  {
    public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
    {
      if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
      var go = original as GameObject ?? (original as Component)?.gameObject;
      if (go == null) return CloneAsset(original);

      var map = new Dictionary<Object, Object>();
      Engine.deferActivation++;
      GameObject root;
      try
      {
        root = CloneTree(go, map);
        foreach (var pair in map.ToList())
          if (pair.Key is Component src && !(src is Transform))
          {
            var dst = (Component)pair.Value;
            if (src is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
            Serialization.CopyFields(src, dst, o => map.TryGetValue(o, out var c) ? c : o);
          }
        root.name = go.name + "(Clone)";
        var rootTransform = root.transform;
        if (parent != null) rootTransform.SetParent(parent, worldPositionStays);
        if (rotation.HasValue) rootTransform.rotation = rotation.Value;
        if (position.HasValue) rootTransform.position = position.Value;
        foreach (var c in map.Values.OfType<ISerializationCallbackReceiver>()) c.OnAfterDeserialize();
      }
      finally
      {
        Engine.deferActivation--;
      }
      Engine.RefreshHierarchy(root);
      return map[original];
    }

    private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
    {
      var useRect = source.transform is RectTransform;
      var copy = useRect ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
      copy.activeSelfValue = source.activeSelfValue;
      copy.tag = source.tag;
      copy.layer = source.layer;
      map[source] = copy;

      var st = source.transform;
      var ct = copy.transform;
      map[st] = ct;
      ct.localPositionValue = st.localPositionValue;
      ct.localRotationValue = st.localRotationValue;
      ct.localScaleValue = st.localScaleValue;
      if (st is RectTransform sr && ct is RectTransform cr)
      {
        cr.anchorMinValue = sr.anchorMinValue;
        cr.anchorMaxValue = sr.anchorMaxValue;
        cr.anchoredPositionValue = sr.anchoredPositionValue;
        cr.sizeDeltaValue = sr.sizeDeltaValue;
        cr.pivotValue = sr.pivotValue;
      }

      foreach (var c in source.components)
      {
        if (c is Transform || c.destroyed) continue;
        var clone = (Component)Serialization.CreateInstance(c.GetType());
        clone.owner = copy;
        copy.components.Add(clone);
        map[c] = clone;
      }

      foreach (var child in st.children.ToArray())
      {
        var childCopy = CloneTree(child.owner, map);
        var childTransform = childCopy.transform;
        childCopy.sceneData.roots.Remove(childCopy);
        childTransform.parentRef = ct;
        ct.children.Add(childTransform);
        childCopy.sceneData = copy.sceneData;
      }
      return copy;
    }

    /// <summary>Copies a lone object (ScriptableObject, Material, Texture, Sprite, ...).</summary>
    private static Object CloneAsset(Object original)
    {
      Object copy;
      if (original is ScriptableObject)
      {
        copy = (Object)Serialization.CreateInstance(original.GetType());
        if (original is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
        Serialization.CopyFields(original, copy, null);
        if (copy is ISerializationCallbackReceiver after) after.OnAfterDeserialize();
      }
      else
      {
        copy = original.ShallowCopy();
        if (copy is Texture t && original is Texture o) t.pixels = (Color32[])o.pixels.Clone();
      }
      copy.name = original.name + "(Clone)";
      return copy;
    }
  }
}

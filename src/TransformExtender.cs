/*
 * Collects components of type T below a transform while skipping the top skipChildren levels. Each
 * call lowers the count and recurses into direct children; at zero, Unity's own search runs, which
 * includes that transform. Example: 1 skips only the transform itself.
 */
using UnityEngine;
using System.Linq;

public static class TransformExtender
{
    public static T[] GetComponentsInChildren<T>(this Transform transform, int skipChildren, bool includeInactive = false) where T : Component
    {
        if (skipChildren == 0)
        {
            return transform.GetComponentsInChildren<T>(includeInactive);
        }
        else
        {
            skipChildren--;
        }

        return transform
            .Cast<Transform>()
            .SelectMany(child => child.GetComponentsInChildren<T>(skipChildren, includeInactive))
            .ToArray();
    }
}

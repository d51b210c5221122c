/*
 * Linear search for an exact, case-sensitive match in a tag array; returns false for an empty
 * array.
 */
using UnityEngine;

public static class LayersAndTagHelpers {        
	public static bool ContainsTag(ref string[] possibleTags, string tagToLookFor)
    {
        for (int i = 0; i < possibleTags.Length; i++)
        {
            if (tagToLookFor == possibleTags[i])
            {
                return true;
            }
        }
        return false;
    }
}

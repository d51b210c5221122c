// Stand-in of Unity's Standard Assets image effect MotionBlur: nothing is rendered; it keeps its
// setting.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class MotionBlur : MonoBehaviour
    {
        public float blurAmount = 0.8f;
    }
}

using UnityEngine;

/// <summary>
/// Example only: names a clone's moving part after its root (Car(3)/CarBody), so that the trace's
/// `moved` lines tell the AI cars apart. The spawner names the root after cloning, hence Start.
/// </summary>
public class NameAfterRoot : MonoBehaviour
{
    void Start()
    {
        name = transform.root.name + "/" + name;
    }
}

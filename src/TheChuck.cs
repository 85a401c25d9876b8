/*
 * Exposes the first awakened object's ChuckMainInstance through a shared static field.
 */
using UnityEngine;

public class TheChuck : MonoBehaviour
{
    public static ChuckMainInstance instance;
    void Awake()
    {
       if (instance == null)
        instance = GetComponent<ChuckMainInstance>();
    }
}

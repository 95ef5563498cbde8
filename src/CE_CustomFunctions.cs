/*
 * Holds methods that choices call by name through Invoke; the first instance to wake becomes the
 * shared core.
 */
using UnityEngine;

public class CE_CustomFunctions : MonoBehaviour
{
    public static CE_CustomFunctions core;

    public void example()
    {
        Debug.Log("I got invoked!");
    }

    private void Awake()
    {
        if(core == null)
        {
            core = this;
        }
    }
}

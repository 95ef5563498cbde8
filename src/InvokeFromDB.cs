/*
 * Runs the named method on CE_CustomFunctions.core through Unity's Invoke, with no delay.
 */
using UnityEngine;

public class InvokeFromDB : MonoBehaviour {
    public void invokeFunction(string name)
    {
        CE_CustomFunctions.core.Invoke(name, 0);
    }
}

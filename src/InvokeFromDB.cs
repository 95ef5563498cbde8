using UnityEngine;

public class InvokeFromDB : MonoBehaviour {
    public void invokeFunction(string name)
    {
        CE_Database.core.Invoke(name, 0);
    }
}

/*
 * Exposes the first instance's AudioHolder object through the static core reference.
 */
using UnityEngine;

public class CE_ReferenceHolder : MonoBehaviour {
    public static CE_ReferenceHolder core;
    public GameObject AudioHolder;

    void Awake () {
        if (core == null)
        {
            core = this;
        }
    }
}

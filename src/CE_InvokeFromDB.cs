using UnityEngine;

public class CE_InvokeFromDB : MonoBehaviour
{
	/// <summary>
	/// Calls the method by name with no delay, so it has to exist on CE_CustomFunctions.core.
	/// </summary>
	public void invokeFunction(string name)
	{
		CE_CustomFunctions.core.Invoke(name, 0);
	}
}

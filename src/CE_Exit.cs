/*
 * Exit shows the exit window if it is hidden and hides it if it is shown; Quit closes the
 * application, which the editor ignores.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/*
 * 
 * CE
 * CE_Exit quitting script
 * 
*/

public class CE_Exit : MonoBehaviour {

	public GameObject ExitWindow;

	public void Exit()
	{
		if(ExitWindow.activeSelf)
			ExitWindow.SetActive(false);
		else
			ExitWindow.SetActive(true);
	}

	public void Quit()
	{
		Application.Quit();
    }

}

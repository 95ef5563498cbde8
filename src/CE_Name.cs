/*
 * Stores the player's chosen name in PlayerPrefs under PlayerName and builds the confirmation
 * prompt from it. While NameObject is active, Update disables CE_KeyBindings on this GameObject
 * and the text area's Collider2D every frame, and it re-enables both otherwise, so typing a name
 * doesn't trigger key bindings.
 */
using UnityEngine;
using UnityEngine.UI;

// Sets name of the player in PlayerPrefs (as well as disables text window and keybindings)
public class CE_Name : MonoBehaviour {
    public InputField input;
    public Text confirmationText;
    public GameObject NameObject;
    public GameObject TextAreaObject;
    public string confirmationMessage = "Choose the name : ";

    public void SetName(){
        PlayerPrefs.SetString("PlayerName", input.text);
    }

    public void ConfirmationText(){
        confirmationText.text = confirmationMessage + PlayerPrefs.GetString("PlayerName") + "?";
    }

    void Update () {
        if(NameObject.activeSelf == true){
            GetComponent<CE_KeyBindings>().enabled = false;
            TextAreaObject.GetComponent<Collider2D>().enabled = false;
        }else{
            GetComponent<CE_KeyBindings>().enabled = true;
            TextAreaObject.GetComponent<Collider2D>().enabled = true;
        }
    }
}

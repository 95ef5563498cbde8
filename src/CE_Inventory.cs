/*
 * Builds the inventory UI from CE_Database.core.items_list. spawn clears the items container and
 * creates one prefab per obtained item in the current category; category 0 shows every obtained
 * item. Each prefab's button opens the inspector for that item's id. The inspector shows the
 * item's image, localized name and description, and wires its own button to drop the item, which
 * clears obtained and rebuilds the list.
 */
using UnityEngine;
using UnityEngine.UI;

// Inventory. Global.
public class CE_Inventory : MonoBehaviour
{
    /// <summary>
    /// Assigned only by the first instance's Awake.
    /// </summary>
    public static CE_Inventory inventory;
    public GameObject items_object;
    public GameObject item_prefab;
    public GameObject inspector_object;
    public int category;

    void Awake()
    {
        if (inventory == null)
        {
            inventory = this;
        }
    }

    // Deletes all available items in list
    void dispawn(){
        // Destroy takes effect at the end of the frame, so old children still exist while spawn
        // adds new ones in the same call.
        foreach(Transform child in items_object.transform){
            Destroy(child.gameObject);
        }
    }

    // Spawns all items in list
    public void spawn(){
        dispawn();
        foreach(Items item in CE_Database.core.items_list){
            if(item.obtained){
                if(item.category == category || category == 0){
                    GameObject new_item = Instantiate(item_prefab, items_object.transform);
                    // The prefab must hold the image as child 0 and the button as child 1, with
                    // the label as that button's child 0.
                    new_item.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = item.image;
                    new_item.transform.GetChild(0).gameObject.GetComponent<Image>().preserveAspect = true;
                    new_item.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Text>().text = CE_FunctionDB.core.getListContentByLanguage(item.name);
                    Button button = new_item.transform.GetChild(1).gameObject.GetComponent<Button>();

                    // Copied into a local so the listener captures the id as it is now.
                    int itemId = item.id;
                    button.onClick.AddListener(() => {
                        openInspector(itemId);
                    });
                }
            }
        }
    }

    void openInspector(int id){
        inspector_object.SetActive(true);
        foreach(Items item in CE_Database.core.items_list){
            if(item.id == id){
                inspector_object.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = item.image;
                inspector_object.transform.GetChild(1).gameObject.GetComponent<Image>().preserveAspect = true;
                inspector_object.transform.GetChild(2).gameObject.GetComponent<Text>().text = CE_FunctionDB.core.getListContentByLanguage(item.description);
                inspector_object.transform.GetChild(3).gameObject.GetComponent<Text>().text = CE_FunctionDB.core.getListContentByLanguage(item.name);
                Button button = inspector_object.transform.GetChild(4).gameObject.GetComponent<Button>();

                int itemId = item.id;
                // The inspector button is reused for every item, so old listeners are cleared
                // first. Without this, one click would drop every item inspected before.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => {
                    dropItem(itemId);
                });
                break;
            }
        }
    }

    // Sets category, shows only items in category
    public void setCategory(int newCategory){
        // category is set before spawn because spawn filters on it.
        category = newCategory;
        dispawn();
        spawn();
    }

    // Drop item, redraw Inventory
    private void dropItem(int id){
        foreach(Items item in CE_Database.core.items_list){
            if(item.id == id)
            {
                inspector_object.SetActive(false);
                // Only the obtained flag changes; the item stays in items_list and reappears once
                // obtained is set again.
                item.obtained = false;
                dispawn();
                spawn();
                break;
            }
        }
    }
}

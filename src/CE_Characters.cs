/*
 * Keeps each character's affection and status text consistent and builds the characters window
 * from the database. spawn shows the stored affection and status without recomputing them, so
 * UpdateAffections should run first. spawn clears the container and creates one entry per
 * character flagged for display, filling the prefab's children by position.
 */
using UnityEngine;
using UnityEngine.UI;

public class CE_Characters : MonoBehaviour
{
    public static CE_Characters core;
    public GameObject characters_container;
    public GameObject character_prefab;
    public Sprite male_icon, female_icon, other_icon;
    
	//Use this for initialization
	void Awake ()
	{
	    core = this;
	}

    /// <summary>
    /// Clamps affection to 0..max and takes the status from the highest level whose minimum it
    /// reaches, e.g. levels 10, 50 with affection 30 give the first. The list is read from its end,
    /// so it should ascend.
    /// </summary>
    public void UpdateAffections()
    {
        foreach(character c in CE_Database.core.characters)
        {
            if (c.current_affection < 0)
                c.current_affection = 0;

            if (c.current_affection > c.max_affection)
                c.current_affection = c.max_affection;

            // When affection is below every minimum, no level matches and status keeps its
            // previous text.
            for(int i = c.affection_list.Count - 1; i >= 0; i--)
            {
                if(c.current_affection >= c.affection_list[i].minimum_affection_value)
                {
                    if (c.affection_list.Count > i)
                        c.status = CE_FunctionDB.core.getListContentByLanguage(c.affection_list[i].relationship_status);
                    else
                        c.status = "undefined";
                    break;
                }
            }
        }
    }

    public void spawn()
    {
        dispawn();
        foreach(character c in CE_Database.core.characters)
        {
            if (c.displayInCharactersWindow)
            {
                // Children 0 to 6 of the prefab must be, in order, avatar, name, affection,
                // description, status, gender icon and age; a different order breaks these
                // lookups.
                GameObject p = Instantiate(character_prefab, characters_container.transform);
                p.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = c.avatar;
                p.transform.GetChild(0).gameObject.GetComponent<Image>().preserveAspect = true;
                p.transform.GetChild(1).gameObject.GetComponent<Text>().text = CE_FunctionDB.core.getListContentByLanguage(c.name);
                p.transform.GetChild(2).gameObject.GetComponent<Text>().text = c.current_affection.ToString();
                p.transform.GetChild(3).gameObject.GetComponent<Text>().text = CE_FunctionDB.core.getListContentByLanguage(c.description);
                p.transform.GetChild(4).gameObject.GetComponent<Text>().text = c.status;
                // The character's gender id is first turned into a position in genders before its
                // icon is read.
                Sprite sprite_gender = CE_Database.core.genders[CE_FunctionDB.core.findGenderInstanceIndexById(c.gender)].icon;
                p.transform.GetChild(5).gameObject.GetComponent<Image>().sprite = sprite_gender;
                p.transform.GetChild(6).gameObject.GetComponent<Text>().text = c.age.ToString();
            }
        }
    }

    void dispawn()
    {
        foreach (Transform child in characters_container.transform)
        {
            Destroy(child.gameObject);
        }
    }
}

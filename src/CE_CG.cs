/*
 * Fills a gallery with one button per CG in the database, showing its image when unlocked and the
 * shared lock image otherwise. A click opens the expanded view, and Escape hides it. spawn clears
 * the container first, so each call rebuilds the gallery.
 */
using UnityEngine;
using UnityEngine.UI;

public class CE_CG : MonoBehaviour
{
    public static CE_CG core;
    public GameObject CGContainer;
    public GameObject CGPrefab;
    public Sprite locked_image;
    public GameObject ExpandedCG;

    private void Awake()
    {
        core = this;
    }

    public void spawn()
    {
        dispawn();

        foreach (cg cg in CE_Database.core.cg_list)
        {
            GameObject p = Instantiate(CGPrefab, CGContainer.transform);
            bool unlocked = false;
            if (cg.unlocked)
            {
                p.GetComponent<Image>().sprite = cg.sprite;
                unlocked = true;
            }
            else
                p.GetComponent<Image>().sprite = locked_image;

            // The sprite and unlocked flag are held in per-iteration locals so each listener opens
            // its own CG.
            Sprite s = cg.sprite;
            p.GetComponent<Button>().onClick.AddListener(delegate { openCG(s, unlocked); });
        }
    }

    void openCG(Sprite image, bool state)
    {
        if (state)
        {
            ExpandedCG.GetComponent<Image>().sprite = image;
        }
        else
        {
            ExpandedCG.GetComponent<Image>().sprite = locked_image;
        }

        ExpandedCG.SetActive(true);
    }

    void dispawn()
    {
        foreach (Transform child in CGContainer.transform)
        {
            Destroy(child.gameObject);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            if (ExpandedCG.activeSelf)
                ExpandedCG.SetActive(false);
    }
}

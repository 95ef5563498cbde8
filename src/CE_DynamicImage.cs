/*
 * Builds an image from part prefabs that change with the current dialogue node. Each frame Update
 * compares the current node with the node of the last applied set; when they differ, the first set
 * for that node is passed to loadCharacter. loadCharacter destroys, retextures and moves, or
 * creates each listed part, caching the instance in partInfo.createdPartObject, then shows every
 * child. When no set matches and keepEnabledOnUnrelatedNodes is off, every child is hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CE_DynamicImage : MonoBehaviour
{
	[Header("List of all image sets.")]
	public List<setInfo> sets = new List<setInfo>();

	[Header("List of custom image parts.")]
	public List<partInfo> parts = new List<partInfo>();

	[Header("A list of all images to be used.")]
	public List<imageInfo> images = new List<imageInfo>();

	public bool keepEnabledOnUnrelatedNodes;

	/// <summary>
	/// Holds a node id, not a set index; -1 means no set has been applied yet.
	/// </summary>
	private int lastSetLoaded = -1;

	void Update()
	{
		int currentNode = ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1];
		// While the node has no set, this stays unequal, so the search and hiding run again every
		// frame on that node.
		if (lastSetLoaded != currentNode)
		{
			foreach (setInfo s in sets)
			{
				if (currentNode != ChoiceEngineCore.core.nodes[ChoiceEngineCore.core.nodes.Count - 1])
				{
					break;
				}

				// Only the first set with this node id is applied.
				if (s.nodeId == currentNode)
				{
					loadCharacter(s);
					lastSetLoaded = currentNode;
					break;
				}
			}

			// Only the parts are hidden, so this object's Update keeps running and shows them
			// again at the next node with a set.
			if (lastSetLoaded != currentNode && !keepEnabledOnUnrelatedNodes)
			{
				foreach (Transform child in transform)
				{
					child.gameObject.SetActive(false);
				}
			}
		}
	}

	private void loadCharacter(setInfo s)
	{
		foreach(newPartInfo info in s.imageParts)
		{
			// Each originalPartId must match a part, because originalPart is read without a null
			// check.
			partInfo originalPart = getPartInfoById(info.originalPartId);

			if (info.disablePart)
			{
				if (originalPart.createdPartObject != null)
				{
					// Once Unity has destroyed the object, the field compares equal to null, so a
					// later set makes a fresh instance.
					Destroy(originalPart.createdPartObject);
				}
			}
			else
			{
				Sprite partSprite = getImageById(info.newPartImageId);
				if (partSprite != null)
				{
					if (originalPart.createdPartObject != null)
					{
						//Edit existing part
						if (info.changeDefaultPartCoordinates)
						{
							// Coordinates are local to this object and TransformPoint turns them
							// into world space; without the flag, an existing part stays where it
							// is.
							originalPart.createdPartObject.transform.position = gameObject.transform.TransformPoint(info.newPartCoordinates);
						}

						originalPart.createdPartObject.GetComponent<Image>().sprite = partSprite;
					}
					else
					{
						//Instantiate new part
						Vector3 partPosition = info.changeDefaultPartCoordinates ? info.newPartCoordinates : originalPart.coordinates;
						Vector3 pos = gameObject.transform.TransformPoint(partPosition);

						// Parenting to this transform lets the child loops below and in Update
						// show and hide the part.
						GameObject createdObject = Instantiate(originalPart.partPrefab, pos, Quaternion.identity, gameObject.transform);
						createdObject.GetComponent<Image>().sprite = partSprite;
						originalPart.createdPartObject = createdObject;
					}
				}
			}
		}

		// Every child is shown, including parts this set did not list.
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(true);
		}
	}

	private Sprite getImageById(int id)
	{
		// Null if no image has that id; the caller then leaves the part as it is.
		return images.Find(x => x.imageId == id)?.image;
	}

	private partInfo getPartInfoById(int id)
	{
		return parts.Find(x => x.partId == id);
	}
}

[System.Serializable]
public class imageInfo
{
	public string imageName;
	public int imageId;
	public Sprite image;
}


[System.Serializable]
public class setInfo
{
	public string setName;
	public int nodeId;
	/// <summary>
	/// Part changes applied, in order, when the current node equals nodeId.
	/// </summary>
	public List<newPartInfo> imageParts = new List<newPartInfo>();
}

[System.Serializable]
public class partInfo
{
	public string partName;
	public int partId;
	public GameObject partPrefab;
	[HideInInspector]
	public GameObject createdPartObject;
	public Vector3 coordinates = Vector3.zero;
}

[System.Serializable]
public class newPartInfo
{
	public int originalPartId;
	/// <summary>
	/// When set, the part is destroyed and newPartImageId is ignored.
	/// </summary>
	public bool disablePart;
	public int newPartImageId;
	public bool changeDefaultPartCoordinates;
	public Vector3 newPartCoordinates = Vector3.zero;
}

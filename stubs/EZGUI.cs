// Stand-in for the EZGUI controls: text, sprites, buttons and scroll lists, with only the members
// the project calls. Nothing is drawn; the host reads the texts and clicks the buttons.
using System.Collections.Generic;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    public string Text = "";
    public float characterSize = 1;
    public float lineSpacing = 1;

    public int GetDisplayLineCount()
    {
        return Text.Length == 0 ? 0 : Text.Split('\n').Length;
    }
}

public class PackedSprite : MonoBehaviour
{
    public Color Color = Color.white;
}

// Clicked, it calls the method the scene set on it.
public class UIButton : MonoBehaviour
{
    public Color Color = Color.white;
    public MonoBehaviour target;
    public string method;

    public void Click()
    {
        Host.Call(target, method);
    }
}

// Keeps its items in order as children of the list.
public class UIScrollList : MonoBehaviour
{
    public List<GameObject> items = new List<GameObject>();
    public float ScrollPosition;

    public void ClearList(bool destroy)
    {
        if (destroy)
            foreach (GameObject item in items)
                Destroy(item);
        items.Clear();
    }

    public void AddItem(GameObject item)
    {
        item.transform.parent = transform;
        items.Add(item);
        RepositionItems();
    }

    public void RepositionItems()
    {
        for (int i = 0; i < items.Count; ++i)
            items[i].transform.localPosition = new Vector3(0, -i, 0);
    }
}

/*
 * A menu strip entry; clicking it asks appHandle to list products for its id.
 */
using UnityEngine;
using UnityEngine.UI;

public class menu_item : MonoBehaviour {
    public string id;
    public Text txt_name;

    public void click_menu_item()
    {
        GameObject.Find("appHandle").GetComponent<appHandle>().get_list_by_type(id);
    }
}

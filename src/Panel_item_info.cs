/*
 * Holds the title, tip and picture widgets of one info item.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_item_info : MonoBehaviour {
    public Text txt_title;
    public Text txt_tip;
    public Image image_info;
}

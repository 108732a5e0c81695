/*
 * A product row in a list: clicking it asks appHandle, found by name, to show the product with
 * this row's id.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_item_product : MonoBehaviour {
    public string id;
    public Text txt_product_name;
    public Text txt_product_desc;
    public Text txt_product_type;
    public Text txt_product_price;
    public Image img_product_avatar;

    public void click_item_product()
    {
        GameObject.Find("appHandle").GetComponent<appHandle>().view_product(id);
    }
}

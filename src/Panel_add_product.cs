/*
 * Runs the product form for adding and for editing: view_add_product shows it and resets each row
 * to its kind with blank values and fresh dropdown options, and view_update_product_id then
 * requests a product to fill the rows. btn_done posts the rows to appHandle's url_str as
 * add_product, or as update_product when an id was loaded. Both requests go through
 * handle_product, where str_act decides between filling the rows and hiding the panel to refresh
 * the user's products. list_item and list_type match by index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Reign;

public class Panel_add_product : MonoBehaviour {
    public panel_add_item[] list_item;
    public int[] list_type;//0 text, 1 picture, 2 product type, 3 price
    private string id_product;
    private string str_act;

    public void view_add_product()
    {
        this.gameObject.SetActive(true);
        id_product = string.Empty;
        appHandle app = GameObject.Find("appHandle").GetComponent<appHandle>();
        // Option 0 is a placeholder, so menu item i sits at index i + 1.
        List<string> list_type_name = new List<string> { "Select type" };
        list_type_name.AddRange(app.get_list_menu_item());
        for (int i = 0; i < list_item.Length; i++)
        {
            panel_add_item item = list_item[i];
            item.set_type(list_type[i]);
            item.inp.text = string.Empty;
            item.inp_price.text = string.Empty;
            item.datas = null;
            item.img_avatar.texture = null;
            item.select_drop.ClearOptions();
            item.select_drop.AddOptions(list_type_name);
            item.select_drop.value = 0;
            item.select_drop_price.ClearOptions();
            item.select_drop_price.AddOptions((List<string>)app.get_list_price_country());
            item.select_drop_price.value = 0;
        }
    }

    public void view_update_product_id(string id)
    {
        view_add_product();
        // Set after the reset, which clears it.
        id_product = id;
        WWWForm form = new WWWForm();
        form.AddField("func", "get_list");
        form.AddField("types", "view_product");
        form.AddField("id", id);
        str_act = "view";
        StartCoroutine(handle_product(form));
    }

    public void btn_done()
    {
        WWWForm form = new WWWForm();
        if (id_product == string.Empty)
        {
            form.AddField("func", "add_product");
        }
        else
        {
            form.AddField("func", "update_product");
            form.AddField("id", id_product);
        }
        form.AddField("id_user", PlayerPrefs.GetString("id_login"));
        for (int i = 0; i < list_item.Length; i++)
        {
            panel_add_item item = list_item[i];
            if (list_type[i] == 1)
            {
                if (item.datas != null) form.AddBinaryData(item.names, item.datas);
            }
            else if (list_type[i] == 3)
            {
                form.AddField(item.names, item.inp_price.text);
                // The price dropdown's index doubles as an index into the country keys, so both
                // lists must share one order.
                form.AddField("key_country", GameObject.Find("appHandle").GetComponent<appHandle>().get_list_key_country()[item.select_drop_price.value]);
            }
            else
            {
                form.AddField(item.names, item.get_value());
            }
        }
        str_act = "done";
        StartCoroutine(handle_product(form));
    }

    IEnumerator handle_product(WWWForm form)
    {
        WWW www = new WWW(GameObject.Find("appHandle").GetComponent<appHandle>().url_str, form);

        // The 20 seconds are summed from frame deltaTime, not read from a clock.
        float elapsedTime = 0.0f;
        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= 20f)
            {
                MessageBoxManager.Show("Lost connect!", "Lost connect! please try againt!");
                this.gameObject.SetActive(false);
                yield break;
            }

            yield return null;
        }

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            MessageBoxManager.Show("Lost connect!", "Lost connect! please try againt!");
            this.gameObject.SetActive(false);
            yield break;
        }
        string response = www.text;
        Debug.Log(response);
        appHandle app = GameObject.Find("appHandle").GetComponent<appHandle>();
        if (str_act == "view")
        {
            IDictionary data = (IDictionary)Json.Deserialize(response);
            // The view request names one id, so the first product is the one asked for.
            IDictionary product = (IDictionary)((IList)data["all_product"])[0];
            for (int i = 0; i < list_item.Length; i++)
            {
                panel_add_item item = list_item[i];
                // Every row's field name must be a key of the returned product.
                string value = product[item.names].ToString();
                // Kind 1, the picture, has no case, so its datas stays null from the reset and a
                // save sends no picture unless datas is set again.
                switch (list_type[i])
                {
                    case 0:
                        item.inp.text = value;
                        break;
                    case 2:
                        // A name missing from the menu gives -1 + 1 = 0, the placeholder.
                        item.select_drop.value = app.get_list_menu_item().IndexOf(value) + 1;
                        break;
                    case 3:
                        item.inp_price.text = value;
                        item.select_drop_price.value = app.get_list_key_country().IndexOf(product["key_country"].ToString());
                        break;
                }
            }
        }
        else
        {
            this.gameObject.SetActive(false);
            app.show_product_user_login();
        }
    }
}

/*
 * Shows one product's details in a panel. view_product_id posts a get_list request for an id, and
 * handle_view fills in the name, price, photo strip, author block and optional company block from
 * the first product in the JSON reply, then sizes the body and photo containers to match. Each
 * image arrives later through its own LoadPictureCoroutine download. The ids kept from the reply
 * (id_product, id_author, id_company) are what the edit, delete, buy and list-by buttons use, so
 * those buttons act on whatever product was loaded last. A slow or failed request shows a message
 * and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Reign;

public class Panel_view : MonoBehaviour {
    public Text txt_name_product;
    public Text txt_type_product;
	public Text txt_desc_product;
    public Image img_avatar_product;
    public GameObject panel_body_contain;
    public GameObject panel_contain_photo;
    public GameObject photo_product_item;
    public GameObject panel_contain_company;
    public GameObject panel_product_scroll;
    public GameObject btn_edit;
    public GameObject btn_delete;
    public GameObject btn_buynow;
    public GameObject panel_photo;
    public Text txt_price_product;
    //----------------------author info ---------------->
    public Text txt_author_name;
	public Text txt_author_tip;
	public Image img_author_avatar;
    //----------------------company info ---------------->
    public Text txt_company_name;
    public Text txt_company_tip;
    public Image img_company_avatar;
    /// <summary>
    /// Filled in by view_product_id and handle_view. id_author is also compared with the saved
    /// login id to choose between the owner buttons and the buyer button.
    /// </summary>
    private string id_author;
    private string id_company;
    private string id_product;
    private string name_product;
    /// <summary>
    /// Holds price_value from the reply as a string. An empty value or "0" hides the buy button,
    /// and the value is escaped into the payment URL.
    /// </summary>
    private string price_product;
    private string url_image_payment;
    /// <summary>
    /// Polls the request once per frame and adds up Time.deltaTime. Once 20 seconds pass without
    /// completion, it shows a message, hides the panel and stops. Because Time.deltaTime follows
    /// Time.timeScale, the limit is measured in scaled game time.
    /// </summary>
    IEnumerator handle_view(WWWForm form)
    {
        WWW www = new WWW(GameObject.Find("appHandle").GetComponent<appHandle>().url_str, form);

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
        // Counts the optional sections that are shown (photo strip, company) so the body height
        // can be set below.
        int count_panel = 0;
        IDictionary data = (IDictionary)Json.Deserialize(response);
        IList all_product = (IList)data["all_product"];
        // Only the first entry of all_product is read; the reply is expected to hold the single
        // product that was requested.
        IDictionary product = (IDictionary)all_product[0];
        txt_name_product.text = product["name"].ToString();
        name_product = product["name"].ToString();
        txt_type_product.text = product["type"].ToString();
        txt_desc_product.text = product["desc"].ToString();
        txt_price_product.text = product["price"].ToString();
        price_product = product["price_value"].ToString();
        StartCoroutine(LoadPictureCoroutine(product["avatar"].ToString(), img_avatar_product));
        url_image_payment = data["image_tip"].ToString();
        IList all_image = (IList)product["all_image"];
        if (all_image.Count > 0)
        {
            // Old thumbnails are cleared only when new ones exist. With an empty list the strip is
            // hidden instead and its old children stay in place.
            foreach (Transform child in panel_contain_photo.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
            foreach (string image_item in all_image)
            {
                GameObject panel_new = GameObject.Instantiate(photo_product_item);
                StartCoroutine(LoadPictureCoroutine(image_item, panel_new.GetComponent<Image>()));
                panel_new.transform.SetParent(panel_contain_photo.transform);
                panel_new.transform.localScale = Vector3.one;
            }
            // Each thumbnail gets 80 units of width, so 5 images make the strip 400 wide; the
            // current height is kept.
            float panel_contain_width = 80 * all_image.Count;
            panel_contain_photo.GetComponent<RectTransform>().sizeDelta = new Vector2(panel_contain_width, panel_contain_photo.GetComponent<RectTransform>().sizeDelta.y);
            panel_contain_photo.transform.parent.GetComponent<ScrollRect>().horizontalNormalizedPosition = -1f;
            panel_photo.SetActive(true);
            count_panel++;
        }
        else
        {
            panel_photo.SetActive(false);
        }
        IDictionary author = (IDictionary)product["author"];
        txt_author_name.text = author["name"].ToString();
		txt_author_tip.text = author["tip"].ToString();
        id_author = author["id"].ToString();
        StartCoroutine(LoadPictureCoroutine(author["avatar"].ToString(), img_author_avatar));
        // Scrolls back to the top so a newly opened product starts at its header.
        panel_product_scroll.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
        IDictionary company = (IDictionary)product["company"];
        // A null company entry hides the company block. Otherwise its id is kept for
        // view_list_by_company.
        if (company != null)
        {
            txt_company_name.text = company["name"].ToString();
            txt_company_tip.text = company["tip"].ToString();
            StartCoroutine(LoadPictureCoroutine(company["avatar"].ToString(), img_company_avatar));
            id_company = company["id"].ToString();
            panel_contain_company.SetActive(true);
            count_panel++;
        }
        else
        {
            panel_contain_company.SetActive(false);
        }
        // Body height is 60 plus 30 for each optional section. With photos and company both shown
        // it is (2 + 2) * 30 = 120; with neither it is 60.
        float height_body_contain = (count_panel + 2) * 30;
        panel_body_contain.GetComponent<RectTransform>().sizeDelta = new Vector2(panel_body_contain.GetComponent<RectTransform>().sizeDelta.x, height_body_contain);
        Debug.Log(PlayerPrefs.GetString("id_login") + " " + id_author);
        // The viewer owns the product when the author id equals the saved login id. Owners get
        // edit and delete; everyone else may get the buy button.
        if (id_author == PlayerPrefs.GetString("id_login"))
        {
            btn_edit.SetActive(true);
            btn_delete.SetActive(true);
            btn_buynow.SetActive(false);
        }
        else
        {
            btn_edit.SetActive(false);
            btn_delete.SetActive(false);
            // Buy is offered only for a non-empty price other than the exact string "0", so a
            // value such as "0.00" still shows it.
            if(price_product != string.Empty && price_product != "0")
            {
                btn_buynow.SetActive(true);
            }
            else
            {
                btn_buynow.SetActive(false);
            }
        }

    }

    /// <summary>
    /// The id is stored before the request is sent, so edit and delete target this product even
    /// while the reply is still pending.
    /// </summary>
    public void view_product_id(string id)
    {
        WWWForm form = new WWWForm();
        form.AddField("func", "get_list");
        form.AddField("types", "view_product");
        form.AddField("id", id);
        id_product = id;
        StartCoroutine(handle_view(form));
    }

    /// <summary>
    /// When the download has no error, replaces the Image's sprite with one covering the whole
    /// texture, with its pivot at the bottom-left. If the texture's PNG encoding is two bytes or
    /// shorter, it is ignored and the old sprite stays.
    /// </summary>
    IEnumerator LoadPictureCoroutine(string url, Image image_change)//Hàm load ảnh từ url trả về
    {
        WWW picture_request = new WWW(url);
        yield return picture_request;

        if (picture_request.error == null)
        {
            Texture2D texture = picture_request.texture;
            if (texture.EncodeToPNG().Length > 2)
            {
                image_change.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }
        }
    }

    /// <summary>
    /// Asks appHandle to list items by the stored author id, then hides this panel.
    /// </summary>
    public void view_list_by_user()
    {
        GameObject.Find("appHandle").GetComponent<appHandle>().get_list_by_user(id_author);
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Asks appHandle to list items by the stored company id, then hides this panel. id_company is
    /// whatever the last reply that had a company set.
    /// </summary>
    public void view_list_by_company()
    {
        GameObject.Find("appHandle").GetComponent<appHandle>().get_list_by_company(id_company);
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hands editing to appHandle, which opens the add-product panel for id_product and hides this
    /// one.
    /// </summary>
    public void show_update_product()
    {
        GameObject.Find("appHandle").GetComponent<appHandle>().view_update_product(id_product);
    }

    /// <summary>
    /// Posts delete_product for the stored id. handle_delete reloads the home list once the server
    /// answers.
    /// </summary>
    public void delete_product()
    {
        WWWForm form = new WWWForm();
        form.AddField("id", id_product);
        form.AddField("func", "delete_product");
        StartCoroutine(handle_delete(form));
    }

    /// <summary>
    /// Opens a PayPal buy-now page in the browser. The price and name are URL-escaped, and null
    /// values are replaced with empty strings first.
    /// </summary>
    public void  buy_now_product()
    {
        Application.OpenURL("https://www.paypal.com/cgi-bin/webscr?cmd=_xclick&business=seller@shop.example&currency_code=USD&amount=" + WWW.EscapeURL(price_product ?? string.Empty) + "&lc=AU&bn=PP-BuyNowBF&item_name=" + WWW.EscapeURL(name_product ?? string.Empty));
    }

    /// <summary>
    /// Uses the same 20-second polling as handle_view. The reply body is only logged, so any answer
    /// without a transport error returns to the home list.
    /// </summary>
    IEnumerator handle_delete(WWWForm form)
    {
        WWW www = new WWW(GameObject.Find("appHandle").GetComponent<appHandle>().url_str, form);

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
        GameObject.Find("appHandle").GetComponent<appHandle>().get_list_home();
        this.gameObject.SetActive(false);
    }
}

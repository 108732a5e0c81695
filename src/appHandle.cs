/*
 * Controls the catalogue screen. It fetches product lists from url_str and, from each reply,
 * rebuilds the product column, the menu strip and the cached price-by-country lists. The get_list
 * methods and search_product set type_view and post a form; get_list_place reads type_view when
 * the reply arrives to decide whether to add a header item and which image that item gets. Other
 * panels find this object by the name "appHandle" and call it to open product views, edits and
 * filtered lists. Login state lives in PlayerPrefs keys shared with the login and view panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using UnityEngine.UI;

public class appHandle : MonoBehaviour {
    public string url_str;
    public Text txt_info_username;
    public Image img_info_avatar;
    public GameObject panel_product_item_template;
    public GameObject menu_item_template;
    public GameObject panel_item_info_template;
    public GameObject panel_contain_all_product;
    public GameObject panel_contain_all_menu;
    public GameObject panel_contain_all_product_scroll;
    public GameObject panel_waiting;
    public GameObject panel_login;
    public GameObject panel_add_product;
    public GameObject btn_login;
    public GameObject panel_info_login;
    public GameObject panel_account_manager;
    public GameObject panel_view_product;
    public GameObject panel_menu_search, panel_menu_type;
    public Image icon_menu_button;
    /// <summary>
    /// false means the type menu is showing; switch_seach_and_type flips it.
    /// </summary>
    private bool is_menu_search;

    /// <summary>
    /// Empty for the home list; otherwise "search", "user", "company" or a menu id. get_list_place
    /// reads it when the reply arrives, not when the request starts.
    /// </summary>
    private string type_view;
    public Sprite[] icon;
    public InputField inp_search;

    /// <summary>
    /// Parallel lists filled from all_price_country: index i in both lists refers to the same
    /// entry.
    /// </summary>
    private List<string> list_price_country = new List<string>();
    private List<string> list_key_country = new List<string>();
    /// <summary>
    /// Menu names, in the same order as the children of the menu strip.
    /// </summary>
    private List<string> list_menu_item = new List<string>();

    /// <summary>
    /// Product views since the last interstitial ad; it goes back to 0 when it reaches 8.
    /// </summary>
    private int count_ads;
    /// <summary>
    /// Loads the home list first, then sets the login controls from saved prefs and hides the
    /// login, waiting and account panels.
    /// </summary>
    void Start () {
        get_list_home();
        check_login_offline();
        panel_login.SetActive(false);
        panel_waiting.SetActive(false);
        panel_account_manager.SetActive(false);
	}
    public void check_login_offline()
    {
        // A non-empty saved id_login counts as logged in; logout sets it back to empty.
        if(PlayerPrefs.GetString("id_login", string.Empty) != string.Empty)
        {
            panel_info_login.SetActive(true);
            btn_login.SetActive(false);
            txt_info_username.text = PlayerPrefs.GetString("name_login", string.Empty);
        }
        else
        {
            panel_info_login.SetActive(false);
            btn_login.SetActive(true);
        }
    }

    public void get_list_home()
    {
        // An empty type_view tells get_list_place not to add a header item.
        type_view = string.Empty;
        WWWForm form = new WWWForm();
        form.AddField("func", "get_list");
        StartCoroutine(get_list_place(form));
    }

    public void search_product()
    {
        type_view = "search";
        WWWForm form = new WWWForm();
        form.AddField("func", "get_list");
        form.AddField("types", "search");
        // The search key is sent exactly as typed, including empty text.
        form.AddField("key", inp_search.text);
        StartCoroutine(get_list_place(form));
    }

    IEnumerator get_list_place(WWWForm form)
    {
        // Uses the same polling as the other requests. After 20 seconds of scaled frame time, or
        // on a transport error, it shows a message and hides panel_waiting without touching the
        // current lists.
        WWW www = new WWW(url_str, form);

        float elapsedTime = 0.0f;
        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= 20f)
            {
                Reign.MessageBoxManager.Show("Lost connect!", "Lost connect! please try againt!");
                panel_waiting.SetActive(false);
                yield break;
            }

            yield return null;
        }

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            Reign.MessageBoxManager.Show("Lost connect!", "Lost connect! please try againt!");
            panel_waiting.SetActive(false);
            yield break;
        }
        string response = www.text;
        Debug.Log(response);

        // The reply must contain the all_product, all_menu and all_price_country arrays, since
        // each one is iterated below.
        IDictionary data = (IDictionary)Json.Deserialize(response);
        IList all_product = (IList)data["all_product"];
        IList all_menu = (IList)data["all_menu"];
        IList all_price_country = (IList)data["all_price_country"];
        // Old items are removed before new ones are added. Destroy only takes effect at the end of
        // the frame.
        clear_child(panel_contain_all_product.transform);
        // Any filtered view gets a header item first, showing title_show and tip from the reply.
        // User and company views load image_tip into it; search and menu-type views use icon[2].
        if (type_view != string.Empty)
        {
            GameObject panel_info_new = GameObject.Instantiate(panel_item_info_template);
            panel_info_new.transform.SetParent(panel_contain_all_product.transform);
            panel_info_new.transform.localScale = Vector3.one;
            panel_info_new.GetComponent<Panel_item_info>().txt_title.text = data["title_show"].ToString();
            panel_info_new.GetComponent<Panel_item_info>().txt_tip.text = data["tip"].ToString();
            if(type_view == "user")
            {
                StartCoroutine(LoadPictureCoroutine(data["image_tip"].ToString(), panel_info_new.GetComponent<Panel_item_info>().image_info));
            }else if (type_view == "company")
            {
                StartCoroutine(LoadPictureCoroutine(data["image_tip"].ToString(), panel_info_new.GetComponent<Panel_item_info>().image_info));
            }
            else
            {
                panel_info_new.GetComponent<Panel_item_info>().image_info.sprite = icon[2];
            }
        }
        foreach (IDictionary product in all_product)
        {
            GameObject panel_new = GameObject.Instantiate(panel_product_item_template);
            panel_new.transform.SetParent(panel_contain_all_product.transform);
            panel_new.transform.localScale = Vector3.one;
            panel_new.GetComponent<Panel_item_product>().id = product["id"].ToString();
            panel_new.GetComponent<Panel_item_product>().txt_product_name.text = product["name"].ToString();
            panel_new.GetComponent<Panel_item_product>().txt_product_desc.text = product["desc"].ToString();
            panel_new.GetComponent<Panel_item_product>().txt_product_type.text = product["type"].ToString();
            panel_new.GetComponent<Panel_item_product>().txt_product_price.text = product["price"].ToString();
            StartCoroutine(LoadPictureCoroutine(product["avatar"].ToString(), panel_new.GetComponent<Panel_item_product>().img_product_avatar));
        }

        clear_child(panel_contain_all_menu.transform);
        // list_menu_item is rebuilt along with the strip, so index i names child i.
        list_menu_item.Clear();
        foreach (IDictionary menu in all_menu)
        {
            GameObject panel_new = GameObject.Instantiate(menu_item_template);
            panel_new.transform.SetParent(panel_contain_all_menu.transform);
            panel_new.transform.localScale = Vector3.one;
            panel_new.GetComponent<menu_item>().txt_name.text = menu["menu_name"].ToString();
            panel_new.GetComponent<menu_item>().id = menu["menu_id"].ToString();
            list_menu_item.Add(menu["menu_name"].ToString());
        }

        // Both price lists are cleared together and filled in pairs so their indexes stay aligned.
        list_price_country.Clear();
        list_key_country.Clear();
        foreach (IDictionary price_country in all_price_country)
        {
            list_price_country.Add(price_country["price_value"].ToString());
            list_key_country.Add(price_country["key_country"].ToString());
        }

        // Strip width is 170 per menu item, so 6 items give 1020; the height is kept. The strip
        // then scrolls to its left end.
        float width_item_menu = 170 * all_menu.Count;
        panel_contain_all_menu.GetComponent<RectTransform>().sizeDelta = new Vector2(width_item_menu, panel_contain_all_menu.GetComponent<RectTransform>().sizeDelta.y);
        panel_contain_all_menu.transform.parent.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0f;
        // Column height is 240 per product, so 5 products give 1200. The column then scrolls back
        // to the top.
        float height_rec = 240 * all_product.Count;
        panel_contain_all_product.GetComponent<RectTransform>().sizeDelta = new Vector2(panel_contain_all_product.GetComponent<RectTransform>().sizeDelta.x, height_rec);
        panel_contain_all_product_scroll.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
    }
    /// <summary>
    /// Destroy is deferred to the end of the frame, so destroying children while looping over the
    /// transform does not disturb the loop. The old children still exist for the rest of this
    /// frame.
    /// </summary>
    public void clear_child(Transform obj)
    {
        foreach (Transform child in obj)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// id_type is used both as the types field and as type_view, so any menu id takes the header
    /// branch with icon[2].
    /// </summary>
    public void get_list_by_type(string id_type)
    {
        type_view = id_type;
        WWWForm form = new WWWForm();
        form.AddField("func", "get_list");
        form.AddField("types", id_type);
        StartCoroutine(get_list_place(form));
    }

    /// <summary>
    /// Lists one company's items, with a header item whose image comes from image_tip.
    /// </summary>
    public void get_list_by_company(string id_company)
    {
        type_view = "company";
        WWWForm form = new WWWForm();
        form.AddField("func", "get_list");
        form.AddField("types", "company");
        form.AddField("company", id_company);
        Debug.Log(" id company:" + id_company);
        StartCoroutine(get_list_place(form));
    }

    /// <summary>
    /// Lists one user's items, with a header item whose image comes from image_tip.
    /// </summary>
    public void get_list_by_user(string id_user)
    {
        type_view = "user";
        WWWForm form = new WWWForm();
        form.AddField("func", "get_list");
        form.AddField("types", "user");
        form.AddField("user", id_user);
        StartCoroutine(get_list_place(form));
    }
    /// <summary>
    /// Lists the logged-in user's own items using the saved id_login.
    /// </summary>
    public void show_product_user_login()
    {
        panel_account_manager.SetActive(false);
        get_list_by_user(PlayerPrefs.GetString("id_login"));
    }

    /// <summary>
    /// Works the same as Panel_view's loader: the sprite is replaced only on a download with no
    /// error and a PNG encoding longer than two bytes.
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
    /// Clears the three saved login keys to empty strings and refreshes the login controls, which
    /// then show the login button.
    /// </summary>
    public void logout_account_carrot()
    {
        PlayerPrefs.SetString("id_login", string.Empty);
        PlayerPrefs.SetString("name_login", string.Empty);
        PlayerPrefs.SetString("username_login", string.Empty);
        panel_account_manager.SetActive(false);
        check_login_offline();
    }

    /// <summary>
    /// count_ads goes up on every view. On the eighth view the interstitial ad is requested and the
    /// count restarts, so ads come on views 8, 16, 24 and so on. The view panel is activated before
    /// view_product_id because a coroutine cannot be started on an inactive object.
    /// </summary>
    public void view_product(string id)
    {
        count_ads++;
        if (count_ads == 8)
        {
            GetComponent<InterstitialAdDemo>().showAdClicked();
            count_ads = 0;
        }
        panel_view_product.SetActive(true);
        panel_view_product.GetComponent<Panel_view>().view_product_id(id);
        GetComponent<AdsDemo>().hide();
    }

    /// <summary>
    /// Activates the add panel before handing it the id, then hides the view panel.
    /// </summary>
    public void view_update_product(string id)
    {
        panel_add_product.SetActive(true);
        panel_add_product.GetComponent<Panel_add_product>().view_update_product_id(id);
        GetComponent<AdsDemo>().hide();
        panel_view_product.SetActive(false);
    }

    /// <summary>
    /// Toggles between the search and type menus and swaps the button icon: icon[1] while search
    /// shows, icon[0] while types show.
    /// </summary>
    public void switch_seach_and_type()
    {
        if(is_menu_search == false)
        {
            is_menu_search = true;
            panel_menu_search.SetActive(true);
            panel_menu_type.SetActive(false);
            icon_menu_button.sprite = icon[1];            
        }
        else
        {
            is_menu_search = false;
            panel_menu_search.SetActive(false);
            panel_menu_type.SetActive(true);
            icon_menu_button.sprite = icon[0];
        }
    }
    /// <summary>
    /// Return the live lists, which are rebuilt on each list reply.
    /// </summary>
    public IList get_list_price_country() {
        return list_price_country;
    }
    public IList<string> get_list_key_country()
    {
        return list_key_country;
    }
    public IList<string> get_list_menu_item()
    {
        return list_menu_item;
    }
}

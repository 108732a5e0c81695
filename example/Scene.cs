// The host's part that Unity plays: builds the scene's objects, starts appHandle, does what a button does, prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Get searches the canvas tree and then the handle object itself, while Screen prints only the
    /// canvas tree.
    /// </summary>
    static GameObject canvas, handle;

    public static appHandle Start(string url)
    {
        // A second Start detaches the old roots and drops them from GameObject.Find's list, so
        // name lookups meet only the new scene.
        if (canvas != null)
        {
            GameObject.Destroy(canvas);
            GameObject.Destroy(handle);
        }
        canvas = new GameObject("Canvas");
        handle = new GameObject("appHandle");
        appHandle app = handle.AddComponent<appHandle>();
        handle.AddComponent<AdsDemo>();
        handle.AddComponent<InterstitialAdDemo>();
        app.url_str = url;
        app.panel_product_item_template = template<Panel_item_product>("product");
        app.menu_item_template = template<menu_item>("menu_item");
        app.panel_item_info_template = template<Panel_item_info>("info");
        app.icon = Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        // Creates an object under the canvas for each unset object or widget field of appHandle,
        // and the moves below need these fields set.
        fill(app, canvas);
        app.icon_menu_button.sprite = app.icon[0];
        move(app.panel_info_login, app.txt_info_username, app.img_info_avatar);
        move(app.panel_menu_search, app.inp_search);
        // move returns the panel, so the ScrollRect goes on the panel.
        move(app.panel_menu_type, app.panel_contain_all_menu.transform).AddComponent<ScrollRect>();
        move(app.panel_contain_all_product_scroll, app.panel_contain_all_product.transform).AddComponent<ScrollRect>();
        app.panel_menu_search.SetActive(false);

        Panel_view view = app.panel_view_product.AddComponent<Panel_view>();
        // Set before fill, so fill skips it and the photo stays off the canvas.
        view.photo_product_item = new GameObject("photo");
        view.photo_product_item.AddComponent<Image>();
        fill(view, app.panel_view_product);
        move(child(view.panel_photo, "photo_scroll"), view.panel_contain_photo.transform).AddComponent<ScrollRect>();
        move(view.panel_contain_company, view.txt_company_name, view.txt_company_tip, view.img_company_avatar);
        view.panel_product_scroll.AddComponent<ScrollRect>();
        app.panel_view_product.SetActive(false);

        fill(app.panel_login.AddComponent<panel_login>(), app.panel_login);

        Panel_add_product form = app.panel_add_product.AddComponent<Panel_add_product>();
        // Each row's name is the field name btn_done sends, and list_type pairs with the rows by
        // index: name and desc are text, type is a dropdown, price_value is a price and avatar is
        // a picture.
        form.list_item = new[] { row(form, "name", "Name"), row(form, "desc", "Description"), row(form, "type", "Type"), row(form, "price_value", "Price"), row(form, "avatar", "Picture") };
        form.list_type = new[] { 0, 0, 2, 3, 1 };
        app.panel_add_product.SetActive(false);

        // appHandle's private Start, called by reflection last, once every field is wired; nothing
        // else calls it.
        typeof(appHandle).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, null);
        return app;
    }

    static GameObject child(GameObject parent, string name)
    {
        GameObject gameObject = new GameObject(name);
        // Appended after the existing children, so the screen lists children in the order they
        // were made.
        gameObject.transform.SetParent(parent.transform);
        return gameObject;
    }

    static GameObject move(GameObject parent, params Component[] children)
    {
        foreach (Component component in children) component.transform.SetParent(parent.transform);
        return parent;
    }

    // An object, named after the field, for each public object or widget field of the component not set yet.
    static void fill(Component component, GameObject parent, string prefix = "")
    {
        // Takes only fields declared in the component's own class, and string, array and number
        // fields match neither branch below.
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            if (field.GetValue(component) != null) continue;
            // A GameObject field gets a bare object and a component field gets an object carrying
            // that component type, so in the name row the field inp becomes an object named
            // name_inp.
            if (field.FieldType == typeof(GameObject)) field.SetValue(component, child(parent, prefix + field.Name));
            else if (field.FieldType.IsSubclassOf(typeof(Component))) field.SetValue(component, child(parent, prefix + field.Name).AddComponent(field.FieldType));
        }
    }

    // A prefab: out of the scene, shown only through its clones.
    static GameObject template<T>(string name) where T : Component
    {
        GameObject gameObject = new GameObject(name);
        fill(gameObject.AddComponent<T>(), gameObject);
        return gameObject;
    }

    // A row of the product form: a panel for each kind; the row's name prefixes its widgets' names.
    static panel_add_item row(Panel_add_product form, string name, string title)
    {
        GameObject gameObject = child(form.gameObject, name);
        panel_add_item item = gameObject.AddComponent<panel_add_item>();
        item.names = name;
        fill(item, gameObject, name + "_");
        item.txt_title_field.text = title;
        // Panels name_kind0 to name_kind3 are indexed by the kind code of list_type, and the moves
        // below follow that order.
        item.panel_type = Enumerable.Range(0, 4).Select(kind => child(gameObject, name + "_kind" + kind)).ToArray();
        move(item.panel_type[0], item.inp);
        move(item.panel_type[1], item.img_avatar);
        move(item.panel_type[2], item.select_drop);
        move(item.panel_type[3], item.inp_price, item.select_drop_price);
        return item;
    }

    /// <summary>
    /// Depth first: each object comes before its children, children come in order, and inactive
    /// objects are included.
    /// </summary>
    static IEnumerable<GameObject> tree(GameObject gameObject) =>
        new[] { gameObject }.Concat(gameObject.transform.Cast<Transform>().SelectMany(child => tree(child.gameObject)));

    // NAME, or NAME#N for the Nth of that name in the screen's order, from 1, active or not.
    public static GameObject Get(string name)
    {
        string[] parts = name.Split('#');
        // For "inp_search#2" this takes the second match, and handle's children are not searched.
        // No match, or N past the last, gives null, and a non-number after # throws.
        return tree(canvas).Append(handle).Where(g => g.name == parts[0]).ElementAtOrDefault(parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0);
    }

    public static void Act(string line)
    {
        // A type line keeps its text whole, spaces included, and other lines read VERB NAME METHOD
        // and at most one ARG, the verb being ignored.
        string[] words = line.Split(' ', line.StartsWith("type ") ? 3 : 4);
        GameObject target = Get(words[1]);
        if (words[0] == "type")
        {
            target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : string.Empty;
            return;
        }
        // The object itself comes first, then its components in the order added, so "x do
        // SetActive false" reaches GameObject.SetActive.
        foreach (object owner in target.GetComponents<Component>().Prepend<object>(target))
        {
            // The first owner wins if it has a method of that name taking as many parameters as
            // there are words after it, zero or one.
            MethodInfo method = owner.GetType().GetMethods().FirstOrDefault(m => m.Name == words[2] && m.GetParameters().Length == words.Length - 3);
            if (method == null) continue;
            // The word is converted to the parameter type, such as "false" to bool, and exceptions
            // from the method arrive wrapped, which Program unwraps.
            method.Invoke(owner, method.GetParameters().Select(p => Convert.ChangeType(words[3], p.ParameterType)).ToArray());
            return;
        }
        Console.WriteLine("no " + words[2] + " on " + words[1]);
    }

    public static string Screen()
    {
        StringBuilder screen = new StringBuilder();
        print(canvas, 0, screen);
        return screen.ToString();
    }

    static void print(GameObject gameObject, int depth, StringBuilder screen)
    {
        // An inactive object hides its whole subtree.
        if (!gameObject.activeSelf) return;
        screen.Append(' ', depth * 2).Append(gameObject.name);
        foreach (Component component in gameObject.GetComponents<Component>())
        {
            // A dropdown shows the option text at its value, or empty brackets when the value is
            // outside the options.
            screen.Append(component switch
            {
                Text text => " \"" + text.text + "\"",
                InputField input => " [" + input.text + "]",
                Image image => image.sprite == null ? " (no picture)" : " (picture)",
                RawImage image => image.texture == null ? " (no picture)" : " (picture)",
                Dropdown drop => " <" + drop.options.ElementAtOrDefault(drop.value)?.text + ">",
                _ => string.Empty
            });
        }
        screen.AppendLine();
        foreach (Transform child in gameObject.transform) print(child.gameObject, depth + 1, screen);
    }
}

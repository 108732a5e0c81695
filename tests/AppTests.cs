/*
 * Runs the app's UI scene against an in-process catalogue server and checks what the scene shows
 * after scripted clicks and typing. Each test gets a new server, a new PlayerPrefs file and a new
 * scene pointed at that server's first URL. Console output is captured so tests can look for the
 * scene's message box, URL-opening and ad lines. The assembly attribute turns off parallel runs
 * because Console, Console input and PlayerPrefs.path are process-wide and every test replaces
 * them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test: the service replacement on a free loopback port, a new PlayerPrefs file, and the scene that example/ builds.
public class AppTests : IDisposable
{
    /// <summary>
    /// Port 0 asks the OS for a free port, so the address is only known after Start.
    /// </summary>
    readonly WebApplication server = CatalogueServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
    /// <summary>
    /// Gathers every Console line, including the "[box]", "[open url]" and "[ads]" lines the tests
    /// search for.
    /// </summary>
    readonly StringWriter printed = new StringWriter();
    readonly appHandle app;
    /// <summary>
    /// Tests put this path on Console input before clicking choice_a_pic, so that click picks this
    /// picture.
    /// </summary>
    static readonly string picture = Path.Combine(AppContext.BaseDirectory, "blank.png");

    public AppTests()
    {
        // A unique file per test keeps a login saved by one test from showing up in the next; it
        // is set before Scene.Start so the scene reads the empty file.
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        // Must come before server.Urls is read below.
        server.Start();
        // Redirected before Scene.Start so that messages printed during start are captured too.
        Console.SetOut(printed);
        app = Scene.Start(server.Urls.First() + "/");
    }

    public void Dispose()
    {
        // The server is stopped before the prefs file is deleted.
        server.StopAsync().Wait();
        File.Delete(PlayerPrefs.path);
    }

    /// <summary>
    /// Runs the command strings one after another, in order.
    /// </summary>
    static void act(params string[] lines) => Array.ForEach(lines, Scene.Act);
    static void login(string user, string password) => act("type inp_username " + user, "type inp_password " + password, "click panel_login btn_login");
    static T get<T>(string name) => Scene.Get(name).GetComponent<T>();
    static string text(string name) => get<Text>(name).text;
    static bool active(string name) => Scene.Get(name).activeSelf;
    /// <summary>
    /// Children without a Panel_item_product give null, and OfType&lt;string&gt; drops them, so the
    /// result lists product names in child order.
    /// </summary>
    static string[] products() => Scene.Get("panel_contain_all_product").transform.Cast<Transform>()
        .Select(t => t.GetComponent<Panel_item_product>()?.txt_product_name.text).OfType<string>().ToArray();

    [Fact]
    public void Start_lists_every_product_the_types_and_the_price_countries()
    {
        Assert.Equal(new[] { "Nova Phone X", "Bamboo Basket", "Lite Laptop 14" }, products());
        Assert.Equal("Laptops", text("txt_name#2"));
        // The list is not generic, so Cast<string> is needed for the comparison.
        Assert.Equal(new[] { "USD", "EUR" }, app.get_list_price_country().Cast<string>());
    }

    [Fact]
    public void Search_finds_name_or_description_in_any_case()
    {
        // The upper-case query still finds "Lite Laptop 14", and the title repeats the query as
        // typed.
        act("type inp_search LAPTOP", "click appHandle search_product");
        Assert.Equal(new[] { "Lite Laptop 14" }, products());
        Assert.Equal("Search: LAPTOP", text("txt_title"));
    }

    [Fact]
    public void Menu_item_lists_its_type()
    {
        // The third menu item is Crafts, and its icon is icon[2].
        act("click menu_item(Clone)#3 click_menu_item");
        Assert.Equal(new[] { "Bamboo Basket" }, products());
        Assert.Equal("Crafts", text("txt_title"));
        Assert.Same(app.icon[2], get<Image>("image_info").sprite);
    }

    [Fact]
    public void Product_row_opens_its_view()
    {
        act("click product(Clone)#1 click_item_product");
        // Comparing one tuple checks all four labels at once.
        Assert.Equal(("Nova Phone X", "299 USD", "Alice Nguyen", "Sao Mai Electronics"), (text("txt_name_product"), text("txt_price_product"), text("txt_author_name"), text("txt_company_name")));
        Assert.NotNull(get<Image>("photo(Clone)#2").sprite);
        Assert.True(active("panel_view_product") && active("panel_contain_company") && active("panel_photo") && active("btn_buynow"));
    }

    [Fact]
    public void View_shows_edit_and_delete_to_the_author_and_buy_now_to_others_when_priced()
    {
        act("click product(Clone)#2 click_item_product");
        // Bob's basket, viewed while logged out, shows neither edit nor buy now, and has no
        // company or photo panel.
        Assert.Equal((false, false, false, false), (active("btn_edit"), active("btn_buynow"), active("panel_contain_company"), active("panel_photo")));
        login("alice", "alice123");
        act("click product(Clone)#1 click_item_product");
        // Alice owns the phone, so she gets edit and delete, and buy now is hidden.
        Assert.Equal((true, true, false), (active("btn_edit"), active("btn_delete"), active("btn_buynow")));
    }

    [Fact]
    public void View_lists_its_company_and_its_author()
    {
        // The laptop's company, Sao Mai Electronics, also has the phone.
        act("click product(Clone)#3 click_item_product", "click panel_view_product view_list_by_company");
        Assert.Equal(new[] { "Nova Phone X", "Lite Laptop 14" }, products());
        Assert.Equal("Sao Mai Electronics", text("txt_title"));
        // In that company list the laptop is now second; its author Bob Tran owns the basket and
        // the laptop.
        act("click product(Clone)#2 click_item_product", "click panel_view_product view_list_by_user");
        Assert.Equal(new[] { "Bamboo Basket", "Lite Laptop 14" }, products());
        Assert.Equal("Bob Tran", text("txt_title"));
    }

    [Fact]
    public void Login_shows_the_user_and_survives_a_new_start()
    {
        login("alice", "alice123");
        Assert.False(active("panel_login") || active("btn_login"));
        // Starting again on the same URL with the same prefs file must bring back the saved login.
        Scene.Start(app.url_str);
        Assert.True(active("panel_info_login"));
        Assert.Equal("Alice Nguyen", text("txt_info_username"));
    }

    [Fact]
    public void Registered_user_can_log_in()
    {
        act("type inp_username carol", "type inp_password pass", "click panel_login register");
        Assert.Contains("[box] Login: Registered carol", printed.ToString());
        login("carol", "pass");
        // Registration set only a user name, and that is the name shown.
        Assert.Equal("carol", text("txt_info_username"));
    }

    [Fact]
    public void Logout_forgets_the_user()
    {
        login("alice", "alice123");
        act("click appHandle logout_account_carrot");
        Assert.True(active("btn_login") && !active("panel_info_login"));
        Assert.Equal("", PlayerPrefs.GetString("id_login"));
    }

    [Fact]
    public void Account_manager_lists_own_products()
    {
        login("bob", "bob123");
        // The panel is opened first, so the next assertion shows that show_product_user_login
        // closes it.
        act("click panel_account_manager SetActive true", "click appHandle show_product_user_login");
        Assert.Equal(new[] { "Bamboo Basket", "Lite Laptop 14" }, products());
        Assert.False(active("panel_account_manager"));
    }

    [Fact]
    public void Delete_removes_the_product_from_the_list()
    {
        login("alice", "alice123");
        act("click product(Clone)#1 click_item_product", "click panel_view_product delete_product");
        Assert.Equal(new[] { "Bamboo Basket", "Lite Laptop 14" }, products());
    }

    [Fact]
    public void Buy_now_opens_the_payment_with_price_and_name()
    {
        act("click product(Clone)#1 click_item_product", "click panel_view_product buy_now_product");
        // Spaces in the name are form-encoded as "+".
        Assert.Matches(@"\[open url\] https://\S+amount=299&\S+item_name=Nova\+Phone\+X", printed.ToString());
    }

    [Fact]
    public void Added_product_shows_in_the_lists_with_its_picture()
    {
        login("alice", "alice123");
        // One line of input answers one picture pick.
        Console.SetIn(new StringReader(picture));
        // The type dropdown value 3 matches the third menu item, Crafts. The currency value 1
        // picks "EUR" from USD, EUR.
        act("click panel_add_product view_add_product", "type name_inp Red Kettle", "type desc_inp For tea", "click type_select_drop set_value 3",
            "type price_value_inp_price 25", "click price_value_select_drop_price set_value 1", "click avatar choice_a_pic", "click panel_add_product btn_done");
        Assert.False(active("panel_add_product"));
        // After saving, the list holds Alice's two products.
        Assert.Equal(new[] { "Nova Phone X", "Red Kettle" }, products());
        Assert.Equal("25 EUR", text("txt_product_price#2"));
        Assert.NotNull(get<Image>("img_product_avatar#2").sprite);
        act("type inp_search kettle", "click appHandle search_product");
        Assert.Equal(new[] { "Red Kettle" }, products());
        act("click menu_item(Clone)#3 click_menu_item");
        Assert.Equal(new[] { "Bamboo Basket", "Red Kettle" }, products());
    }

    [Fact]
    public void Edit_shows_the_values_and_changes_the_product()
    {
        login("bob", "bob123");
        act("click product(Clone)#3 click_item_product", "click panel_view_product show_update_product");
        // The form is filled from the laptop: type 2 matches Laptops, and currency 1 is EUR.
        Assert.Equal(("Lite Laptop 14", "450", 2, 1), (get<InputField>("name_inp").text, get<InputField>("price_value_inp_price").text,
            get<Dropdown>("type_select_drop").value, get<Dropdown>("price_value_select_drop_price").value));
        act("type name_inp Lite Laptop 15", "type price_value_inp_price 500", "click panel_add_product btn_done");
        Assert.Equal(new[] { "Bamboo Basket", "Lite Laptop 15" }, products());
        act("click product(Clone)#2 click_item_product");
        // Only name and price were changed, so the currency stays EUR.
        Assert.Equal(("Lite Laptop 15", "500 EUR", "Laptops"), (text("txt_name_product"), text("txt_price_product"), text("txt_type_product")));
    }

    [Fact]
    public void Menu_button_switches_between_search_and_types()
    {
        // Each click toggles the menu, starting from types: search, then types, then search again.
        // The button shows icon[1] for search and icon[0] for types.
        foreach (bool search in new[] { true, false, true })
        {
            act("click appHandle switch_seach_and_type");
            Assert.Equal((search, !search, app.icon[search ? 1 : 0]), (active("panel_menu_search"), active("panel_menu_type"), app.icon_menu_button.sprite));
        }
    }

    [Fact]
    public void Every_eighth_view_shows_an_ad()
    {
        // Seven views show no ad; the eighth view shows one.
        for (int i = 0; i < 7; i++) act("click product(Clone)#1 click_item_product");
        Assert.DoesNotContain("[ads] interstitial shown", printed.ToString());
        act("click product(Clone)#1 click_item_product");
        Assert.Contains("[ads] interstitial shown", printed.ToString());
    }

    // Error paths

    [Fact]
    public void Wrong_password_shows_the_failure_box_and_stays_logged_out()
    {
        login("alice", "nope");
        Assert.Contains("[box] Login: Login fail", printed.ToString());
        Assert.True(active("btn_login"));
        Assert.Equal("", PlayerPrefs.GetString("id_login"));
    }

    [Fact]
    public void Registering_a_taken_name_is_refused()
    {
        act("type inp_username bob", "type inp_password other", "click panel_login register");
        Assert.Contains("[box] Login: The user name bob is taken!", printed.ToString());
    }

    [Fact]
    public void Cancelled_picture_dialog_leaves_the_form_as_it_was()
    {
        // The path answers the first pick, and the blank line after it answers the second pick as
        // a cancel.
        Console.SetIn(new StringReader(picture + "\n\n"));
        act("click panel_add_product view_add_product", "click avatar choice_a_pic");
        byte[] picked = get<panel_add_item>("avatar").datas;
        act("click avatar choice_a_pic");
        Assert.NotNull(picked);
        // The same array reference shows that the cancelled pick left the stored picture as it
        // was.
        Assert.Same(picked, get<panel_add_item>("avatar").datas);
    }

    [Fact]
    public async Task Stopped_service_shows_lost_connect()
    {
        // With the server stopped, the home-list request fails, and the scene shows its
        // lost-connect box while appHandle stays active.
        await server.StopAsync();
        act("click appHandle get_list_home");
        Assert.Contains("[box] Lost connect!: Lost connect! please try againt!", printed.ToString());
        Assert.True(active("appHandle"));
    }
}

// Replacement for the catalogue's web service, which is not part of these files: an ASP.NET Core minimal API
// that answers the app's form POSTs from what it keeps in memory, seeded at start from data.json beside it.
using System.Text.Json.Nodes;

public static class CatalogueServer
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        Catalogue catalogue = new Catalogue(AppContext.BaseDirectory);
        app.MapGet("/image/{key}", (string key) => catalogue.images.TryGetValue(key, out byte[] bytes) ? Results.Bytes(bytes, "image/png") : Results.NotFound());
        app.MapPost("/", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            lock (catalogue) return catalogue.answer(form, request.Scheme + "://" + request.Host);
        });
        return app;
    }
}

class Catalogue
{
    readonly JsonObject data;
    public readonly Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
    string site;
    JsonArray users => data["users"].AsArray();
    JsonArray companies => data["companies"].AsArray();
    JsonArray types => data["types"].AsArray();
    JsonArray products => data["products"].AsArray();

    // Pictures are kept under u or c and the id for a user or company; p, the id, _ and the photo's place for a product.
    public Catalogue(string folder)
    {
        data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "data.json"))).AsObject();
        byte[] blank = File.ReadAllBytes(Path.Combine(folder, "blank.png"));
        foreach ((JsonArray list, string kind) in new[] { (users, "u"), (companies, "c") })
            foreach (JsonNode x in list.Where(x => (bool?)x["pic"] == true)) images[kind + s(x, "id")] = blank;
        foreach (JsonNode p in products)
            for (int k = 0; k < ((int?)p["photos"] ?? 0); k++) images["p" + s(p, "id") + "_" + k] = blank;
    }

    static string s(JsonNode node, string key) => node?[key]?.ToString() ?? "";
    static JsonNode byId(JsonArray list, string id) => list.FirstOrDefault(x => s(x, "id") == id);
    static string next_id(JsonArray list) => (list.Select(x => int.Parse(s(x, "id"))).DefaultIfEmpty().Max() + 1).ToString();
    string pic(string key) => images.ContainsKey(key) ? site + "/image/" + key : "";

    public string answer(IFormCollection form, string site)
    {
        this.site = site;
        switch (form["func"].ToString())
        {
            case "get_list":
                return list(form).ToJsonString();
            case "login":
                return login(form["usernames"], form["passwords"], form["function_type"]);
            case "delete_product":
                products.Remove(byId(products, form["id"]));
                return "1";
            case "add_product":
            case "update_product":
                return save(form);
        }
        return "0";
    }

    JsonObject list(IFormCollection form)
    {
        string types_view = form["types"].ToString(), kind = "", field = "";
        JsonNode about = null;
        Func<JsonNode, bool> keep = p => true;
        switch (types_view)
        {
            case "":
                break;
            case "view_product":
                keep = p => s(p, "id") == form["id"];
                break;
            case "search":
                string key = form["key"];
                about = new JsonObject { ["name"] = "Search: " + key, ["tip"] = "Products whose name or description holds " + key };
                keep = p => s(p, "name").Contains(key, StringComparison.OrdinalIgnoreCase) || s(p, "desc").Contains(key, StringComparison.OrdinalIgnoreCase);
                break;
            case "company":
                (about, kind, field) = (byId(companies, form["company"]), "c", "company");
                break;
            case "user":
                (about, kind, field) = (byId(users, form["user"]), "u", "user");
                break;
            default:
                (about, kind, field) = (byId(types, types_view), "t", "type");
                break;
        }
        if (field != "") keep = p => about != null && s(p, field) == s(about, "id");
        JsonObject answer = new JsonObject
        {
            ["all_product"] = new JsonArray(products.Where(keep).Select(p => (JsonNode)show(p, types_view == "view_product")).ToArray()),
            ["all_menu"] = new JsonArray(types.Select(t => (JsonNode)new JsonObject { ["menu_id"] = s(t, "id"), ["menu_name"] = s(t, "name") }).ToArray()),
            ["all_price_country"] = data["price_countries"].DeepClone()
        };
        if (types_view != "")
        {
            answer["title_show"] = s(about, "name");
            answer["tip"] = s(about, "tip");
            answer["image_tip"] = pic(kind + s(about, "id"));
        }
        return answer;
    }

    JsonObject show(JsonNode p, bool whole)
    {
        string id = s(p, "id"), price = s(p, "price_value");
        JsonNode currency = data["price_countries"].AsArray().FirstOrDefault(c => s(c, "key_country") == s(p, "key_country"));
        JsonObject product = new JsonObject
        {
            ["id"] = id, ["name"] = s(p, "name"), ["desc"] = s(p, "desc"), ["type"] = s(byId(types, s(p, "type")), "name"),
            ["price"] = price == "" || price == "0" ? "Free" : price + " " + s(currency, "price_value"),
            ["price_value"] = price, ["key_country"] = s(p, "key_country"), ["avatar"] = pic("p" + id + "_0")
        };
        if (whole)
        {
            product["all_image"] = new JsonArray(Enumerable.Range(0, images.Count).Select(k => "p" + id + "_" + k).TakeWhile(images.ContainsKey).Select(k => (JsonNode)pic(k)).ToArray());
            product["author"] = person(byId(users, s(p, "user")), "u");
            product["company"] = person(byId(companies, s(p, "company")), "c");
        }
        return product;
    }

    JsonObject person(JsonNode x, string kind) =>
        x == null ? null : new JsonObject { ["id"] = s(x, "id"), ["name"] = s(x, "name"), ["tip"] = s(x, "tip"), ["avatar"] = pic(kind + s(x, "id")) };

    string login(string name, string password, string function_type)
    {
        JsonNode user = users.FirstOrDefault(u => s(u, "username") == name);
        if (function_type == "register")
        {
            if (name == "") return "Please enter a user name!";
            if (user != null) return "The user name " + name + " is taken!";
            users.Add(new JsonObject { ["id"] = next_id(users), ["username"] = name, ["password"] = password, ["name"] = name, ["tip"] = "" });
            return "Registered " + name + "! You can log in now.";
        }
        if (user == null || password == "" || s(user, "password") != password) return "0";
        return new JsonObject { ["all_contact"] = new JsonArray(new JsonObject { ["id"] = s(user, "id"), ["name"] = s(user, "name") }) }.ToJsonString();
    }

    // Stores every field that the product form sends, its sender as the author and its picture as the product's first photo.
    string save(IFormCollection form)
    {
        bool is_new = form["func"] == "add_product";
        JsonNode product = is_new ? new JsonObject { ["id"] = next_id(products) } : byId(products, form["id"]);
        if (product == null || byId(users, form["id_user"]) == null) return "0";
        if (is_new) products.Add(product);
        foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in form)
            if (pair.Key != "func" && pair.Key != "id") product[pair.Key == "id_user" ? "user" : pair.Key] = pair.Value.ToString();
        foreach (IFormFile file in form.Files)
        {
            MemoryStream bytes = new MemoryStream();
            file.CopyTo(bytes);
            images["p" + s(product, "id") + "_0"] = bytes.ToArray();
        }
        return "1";
    }
}

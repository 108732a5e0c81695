/*
 * Login and registration form. Both buttons post func "login" with the username and password; they
 * differ in function_type and in str_act, which login_handle reads to decide how to treat the
 * reply. A successful login saves the id, name and username in PlayerPrefs and refreshes
 * appHandle's login controls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MiniJSON;
using Reign;

public class panel_login : MonoBehaviour {
    public InputField inp_username, inp_password;
    /// <summary>
    /// Set before each request and read by login_handle when the reply arrives, so the last button
    /// pressed decides how a reply is handled.
    /// </summary>
    private string str_act;
    public void btn_login()
    {
        WWWForm form = new WWWForm();
        form.AddField("func", "login");
        form.AddField("usernames", inp_username.text);
        form.AddField("passwords", inp_password.text);
        form.AddField("function_type", "login");        
        str_act = "login";
        StartCoroutine(login_handle(form));
    }

    IEnumerator login_handle(WWWForm frm)
    {
        WWW www = new WWW(GameObject.Find("appHandle").GetComponent<appHandle>().url_str, frm);

        // Uses the same 20-second polling as the other requests; a timeout or an error hides
        // panel_waiting.
        float elapsedTime = 0.0f;
        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= 20f)
            {
                MessageBoxManager.Show("Login", "Lost Connection!");
                GameObject.Find("appHandle").GetComponent<appHandle>().panel_waiting.SetActive(false);
                yield break;
            }

            yield return null;
        }

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            MessageBoxManager.Show("Login", "Lost Connection!");
            GameObject.Find("appHandle").GetComponent<appHandle>().panel_waiting.SetActive(false);
            yield break;
        }
        string response = www.text;
        Debug.Log(response);
        if (str_act == "login")
        {
            // The server answers the literal "0" for a failed login. Anything else is parsed as
            // JSON, and the first all_contact entry becomes the saved session.
            if (response != "0")
            {
                IDictionary data = (IDictionary)Json.Deserialize(response);
                IList all_contact = (IList)data["all_contact"];
                IDictionary contact_api = (IDictionary)all_contact[0];
                PlayerPrefs.SetString("id_login", contact_api["id"].ToString());
                PlayerPrefs.SetString("name_login", contact_api["name"].ToString());
                PlayerPrefs.SetString("username_login", inp_username.text);
                GameObject.Find("appHandle").GetComponent<appHandle>().check_login_offline();
                this.gameObject.SetActive(false);
            }
            else
            {
                MessageBoxManager.Show("Login", "Login fail - Please check info phone or email and password!");
            }
        }
        else
        {
            // Register replies are shown to the user as given.
            MessageBoxManager.Show("Login", response);
        }
        // panel_waiting is hidden after every reply that reaches this point.
        GameObject.Find("appHandle").GetComponent<appHandle>().panel_waiting.SetActive(false);
    }

    public void register()
    {
        WWWForm form = new WWWForm();
        form.AddField("func", "login");
        form.AddField("usernames", inp_username.text);
        form.AddField("passwords", inp_password.text);
        form.AddField("function_type", "register");
        str_act = "register";
        StartCoroutine(login_handle(form));
    }
}

/*
 * One input row of the add-product form. set_type shows the matching sub-panel, an image picked
 * from the camera or from files is stored in datas and shown in img_avatar, and get_value returns
 * the row's value according to its type.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Reign;
using System.IO;

public class panel_add_item : MonoBehaviour {
    public RawImage img_avatar;
    public Text txt_title_field;
	public InputField inp,inp_price;
    public Dropdown select_drop_price;
    public string names;
    public byte[] datas;
    public Dropdown select_drop;
    public GameObject[] panel_type;
    private int type;
    /// <summary>
    /// type must be a valid index into panel_type. All sub-panels are hidden, then only that one is
    /// shown.
    /// </summary>
    public void set_type(int type)
    {
        this.type = type;
        for (int i = 0; i < panel_type.Length; i++)
        {
            panel_type[i].SetActive(false);
        }
        panel_type[this.type].SetActive(true);
    }
    public void take_a_pic()
    {
        // Both pickers ask for images bounded to 500 by 500 and report back through
        // imageLoadedCallback.
        StreamManager.LoadCameraPicker(CameraQuality.Med, 500, 500,imageLoadedCallback);
    }
    public void choice_a_pic()
    {
        StreamManager.LoadFileDialog(FolderLocations.Pictures, 500, 500, new[] { ".png", ".jpg", ".jpeg" },imageLoadedCallback);
    }

    /// <summary>
    /// On failure the stream is disposed and nothing else changes. On success the bytes are kept in
    /// datas and decoded into a texture, and the finally block disposes the stream either way.
    /// </summary>
    private void imageLoadedCallback(Stream stream, bool success)
    {
        // make sure it loaded
        if (!success)
        {
            if (stream != null)
                stream.Dispose();
            return;
        }

        try
        {
            datas = new byte[stream.Length];//lưu vào biến avatar
            stream.Read(datas, 0, datas.Length);//Lưu biến avatar từ stream
            // LoadImage replaces the 4x4 size with the size of the decoded image.
            Texture2D texture = new Texture2D(4, 4);//chuyển thành ảnh
            texture.LoadImage(datas);//chuyển thành ảnh
            texture.Apply();
            img_avatar.texture = texture;
        }
        catch (Exception e)
        {
            MessageBoxManager.Show("Error", e.Message);
        }
        finally
        {
            if (stream != null)
                stream.Dispose();
        }
    }
    public string get_value()
    {
        // Type 0 returns the text field, type 2 maps the dropdown to a menu id, and every other
        // type returns an empty string.
        switch (type)
        {
            case 0:
                return this.inp.text;
            case 2:
                // c starts at 1, so dropdown value 0 returns an empty string, value 1 gives the
                // first menu child's id and value 3 the third.
                int c = 1;
                foreach (Transform child in GameObject.Find("appHandle").GetComponent<appHandle>().panel_contain_all_menu.transform)
                {
                    if (child.GetComponent<menu_item>() != null && c == select_drop.value)
                    {
                        return child.GetComponent<menu_item>().id;
                    }
                    c++;
                }
                break;
        }
        return string.Empty;
    }
}

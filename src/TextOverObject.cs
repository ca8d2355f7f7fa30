/*
 * Keeps a name tag over this object. It makes a text from a prefab under a canvas container, and
 * each LateUpdate moves that text to this object's screen position. The text can later be replaced
 * with who made the goat bleat or sound the horn.
 */
using UnityEngine;
using TMPro;

public class TextOverObject : MonoBehaviour
{
    [SerializeField]
    private TMP_Text textPrefab;
    public Transform canvasGroup;
    public TMP_Text text;

    void LateUpdate()
    {
        SetTextPosition();
    }

    /// <summary>
    /// This overload sets the container first, because the single-argument AddText parents the new
    /// text under canvasGroup.
    /// </summary>
    public void AddText(Transform canvasGroupContainer, string userName)
    {
        canvasGroup = canvasGroupContainer;
        AddText(userName);
    }

    public void AddText(string userName)
    {
        userName = UppercaseFirst(userName);
        text = Instantiate(textPrefab, canvasGroup);
        text.gameObject.name = "AvatarNameTag - " + userName;
        text.text = userName;
        SetTextPosition();
    }

    /// <summary>
    /// The tag is moved in LateUpdate, after this frame's movement. WorldToScreenPoint turns the
    /// world position into screen pixels.
    /// </summary>
    private void SetTextPosition()
    {
        text.transform.position = Camera.main.WorldToScreenPoint(transform.position);
    }

    public void ShowWhoSaidIt(string chatName)
    {
        text.text = chatName + " made me say bah!";
    }

    public void ShowWhoSoundedTheHorn(string chatName)
    {
        text.text = chatName + " made me sound the horn!";
    }

    /// <summary>
    /// Null or empty input gives an empty string. Otherwise only the first character is raised, for
    /// example "bob" becomes "Bob".
    /// </summary>
    string UppercaseFirst(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        char[] chars = s.ToCharArray();
        chars[0] = char.ToUpper(chars[0]);
        return new string(chars);
    }
}

/*
 * Draws a box with a text and zero to two buttons through Unity's immediate GUI. It also wraps
 * text for a GUIText to a width set by a sample string.
 */
using System.Text;
using UnityEngine;

// The battle scenes' dialog box: a text and no button, one (OK) or two (yes, no). drawGUI answers 1 for yes/OK, 2 for no.
public class DialogMenu : MonoBehaviour
{
    public const int DIALOG_NO_BUTTON = 0;
    public const int DIALOG_1BUTTON = 1;
    public const int DIALOG_2BUTTON = 2;

    public static Rect defaultPos = new Rect(230, 170, 500, 300);

    public GUIStyle dialogStyle = new GUIStyle();
    public GUIStyle dialogTextStyle = new GUIStyle() { alignment = TextAnchor.MiddleCenter, wordWrap = true };
    public GUIStyle dialogYesButtonStyle = new GUIStyle();
    public GUIStyle dialogNoButtonStyle = new GUIStyle();
    public Rect textRect = new Rect(30, 30, 440, 170);
    public Rect okButtonRect = new Rect(185, 220, 130, 56);
    public Rect yesButtonRect = new Rect(80, 220, 130, 56);
    public Rect noButtonRect = new Rect(290, 220, 130, 56);

    // Puts the text in the GUIText, broken into lines no longer than the test string (the width the GUIText has room for).
    public static void setDialogText(GUIText textLine, string testStr, string text)
    {
        // A null or empty test string turns wrapping off.
        int maxLength = string.IsNullOrEmpty(testStr) ? int.MaxValue : testStr.Length;
        StringBuilder sb = new StringBuilder();
        foreach (string line in (text ?? string.Empty).Split('\n'))
        {
            string rest = line;
            while (rest.Length > maxLength)
            {
                // Breaks at the last space at or before maxLength; with no space, or only one at
                // index 0, the line is cut hard at maxLength. Example: maxLength 10 and "hello big
                // world" break at index 9 into "hello big" and "world".
                int cut = rest.LastIndexOf(' ', maxLength);
                if (cut <= 0)
                {
                    cut = maxLength;
                }
                sb.Append(rest.Substring(0, cut).TrimEnd()).Append('\n');
                rest = rest.Substring(cut).TrimStart();
            }
            sb.Append(rest).Append('\n');
        }
        // Every line was followed by a newline, so the trailing ones are trimmed.
        textLine.text = sb.ToString().TrimEnd('\n');
    }

    /// <summary>
    /// Must be called from OnGUI on every frame the dialog shows, and it returns 0 until a button
    /// is clicked in that frame. The rects after BeginGroup are relative to pos.
    /// </summary>
    public int drawGUI(Rect pos, string text, int dialogType)
    {
        int ret = 0;
        GUI.Box(pos, string.Empty, dialogStyle);
        GUI.BeginGroup(pos);
        GUI.Label(textRect, text, dialogTextStyle);
        if (dialogType == DIALOG_1BUTTON)
        {
            if (GUI.Button(okButtonRect, string.Empty, dialogYesButtonStyle))
            {
                ret = 1;
            }
        }
        else if (dialogType == DIALOG_2BUTTON)
        {
            if (GUI.Button(yesButtonRect, string.Empty, dialogYesButtonStyle))
            {
                ret = 1;
            }
            if (GUI.Button(noButtonRect, string.Empty, dialogNoButtonStyle))
            {
                ret = 2;
            }
        }
        GUI.EndGroup();
        return ret;
    }
}

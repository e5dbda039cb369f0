using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Text label on top of the TextMesh of the same object: looks texts up in the lockit, wraps them to
/// maxWidth, cuts them to maxChars and maxLines, draws the edit cursor and masks secure input, and
/// keeps the unformatted text in realText.
/// </summary>
public class TextFieldExtension : MonoBehaviour
{
    /// <summary>
    /// Widest line in label units before the text wraps; 0 means no wrapping.
    /// </summary>
    public float maxWidth = 0f;

    /// <summary>
    /// Most characters the label takes (and the keyboard lets the player type); 0 means no limit.
    /// </summary>
    public int maxChars = 0;

    /// <summary>
    /// Most lines shown; lines past it are dropped. 0 means no limit.
    /// </summary>
    public int maxLines = 0;

    /// <summary>
    /// The colour the label returns to after editing.
    /// </summary>
    public Color baseColor = Color.white;

    /// <summary>
    /// Set by the keyboard while the player edits this label.
    /// </summary>
    public bool isInEditMode = false;

    /// <summary>
    /// The text as set (after lockit lookup), before wrapping, masking and cursor.
    /// </summary>
    public string realText = string.Empty;

    private const char CURSOR_CHAR = '|';
    private const char SECURE_CHAR = '*';
    private const int DEFAULT_FONT_SIZE = 16;
    /// <summary>
    /// Average glyph advance as a share of characterSize times font size, used to measure text the
    /// way it is laid out.
    /// </summary>
    private const float GLYPH_ADVANCE = 0.05f;

    private TextMesh _textMesh;

    private void Awake()
    {
        _textMesh = GetComponent<TextMesh>();
        if (_textMesh != null)
        {
            baseColor = _textMesh.color;
            if (string.IsNullOrEmpty(realText) && _textMesh.text != null)
            {
                realText = _textMesh.text;
            }
        }
    }

    /// <summary>
    /// Sets the label text. bTranslate looks the text up in the lockit (a text with no entry stays
    /// as it is). bEditMode shows the cursor when bCursorVisible, and bSecurity masks every
    /// character.
    /// </summary>
    public void SetTextOnLabel(string text, bool bTranslate = false, bool bEditMode = false, bool bCursorVisible = false, bool bSecurity = false)
    {
        if (text == null)
        {
            text = string.Empty;
        }

        if (bTranslate)
        {
            text = Singleton.TextManager.GetText(text);
        }

        realText = text;

        string shownText = bSecurity ? new string(SECURE_CHAR, text.Length) : text;
        if (!bEditMode)
        {
            shownText = FormatText(shownText);
        }
        else if (bCursorVisible)
        {
            shownText += CURSOR_CHAR;
        }
        else
        {
            // Keeps the text from jumping when the cursor blinks off.
            shownText += " ";
        }

        if (TextMesh != null)
        {
            TextMesh.text = shownText;
        }
    }

    /// <summary>
    /// Shows a whole number, capped at maxValue.
    /// </summary>
    public void SetNumber(int value, int maxValue)
    {
        SetTextOnLabel(Mathf.Min(value, maxValue).ToString());
    }

    public string GetTextFromLabel()
    {
        return realText;
    }

    public bool IsEmpty()
    {
        return string.IsNullOrEmpty(realText);
    }

    public int GetMaxChars()
    {
        return maxChars > 0 ? maxChars : int.MaxValue;
    }

    public int GetLinesCount()
    {
        if (TextMesh == null || string.IsNullOrEmpty(TextMesh.text))
        {
            return 0;
        }

        return TextMesh.text.Split('\n').Length;
    }

    /// <summary>
    /// Sets the text, then makes the control's layout width (BaseControlExtension.controlSize.x)
    /// the text width plus margin, so containers align it by its text.
    /// </summary>
    public void SetTextAndUpdateControlWidth(string text, float margin, GameObject control)
    {
        SetTextOnLabel(text);

        if (control == null)
        {
            return;
        }

        BaseControlExtension controlExtension = control.GetComponent<BaseControlExtension>();
        if (controlExtension != null)
        {
            controlExtension.controlSize = new Vector2(GetTextWidth() + margin, controlExtension.controlSize.y);
        }
    }

    /// <summary>
    /// Sets the text, then stretches the sliced background to the text width (in the parent's
    /// units) plus margin.
    /// </summary>
    public void SetTextAndUpdateSlicedSize(string text, bool bTranslate, float margin, tk2dSlicedSprite background)
    {
        SetTextOnLabel(text, bTranslate);

        if (background == null)
        {
            return;
        }

        float width = GetTextWidth() * transform.localScale.x + margin;
        background.dimensions = new Vector2(width, background.dimensions.y);
    }

    public Color GetColor()
    {
        return TextMesh != null ? TextMesh.color : baseColor;
    }

    /// <summary>
    /// Shows the colour; with bSave it also becomes the base colour.
    /// </summary>
    public void SetColor(Color color, bool bSave)
    {
        if (bSave)
        {
            baseColor = color;
        }

        if (TextMesh != null)
        {
            TextMesh.color = color;
        }
    }

    /// <summary>
    /// Shows shownColor and keeps requestedColor as the base colour, so an edit ends on the colour
    /// the control asked for, not on a faded or greyed one.
    /// </summary>
    public void SetColor(Color shownColor, Color requestedColor)
    {
        baseColor = requestedColor;

        if (TextMesh != null)
        {
            TextMesh.color = shownColor;
        }
    }

    public Vector3 GetScale()
    {
        return transform.localScale;
    }

    public void SetScale(Vector3 scale)
    {
        transform.localScale = scale;
    }

    private TextMesh TextMesh
    {
        get
        {
            if (_textMesh == null)
            {
                _textMesh = GetComponent<TextMesh>();
            }
            return _textMesh;
        }
    }

    /// <summary>
    /// Cuts to maxChars, wraps words at maxWidth and drops lines past maxLines.
    /// </summary>
    private string FormatText(string text)
    {
        if (maxChars > 0 && text.Length > maxChars)
        {
            text = text.Substring(0, maxChars);
        }

        List<string> lines = new List<string>();
        foreach (string paragraph in text.Split('\n'))
        {
            WrapParagraph(paragraph, lines);
        }

        if (maxLines > 0 && lines.Count > maxLines)
        {
            lines.RemoveRange(maxLines, lines.Count - maxLines);
        }

        return string.Join("\n", lines.ToArray());
    }

    private void WrapParagraph(string paragraph, List<string> lines)
    {
        if (maxWidth <= 0f || GetLineWidth(paragraph) <= maxWidth)
        {
            lines.Add(paragraph);
            return;
        }

        StringBuilder line = new StringBuilder();
        foreach (string word in paragraph.Split(' '))
        {
            string candidate = line.Length == 0 ? word : line + " " + word;
            if (line.Length > 0 && GetLineWidth(candidate) > maxWidth)
            {
                lines.Add(line.ToString());
                line.Length = 0;
                line.Append(word);
            }
            else
            {
                line.Length = 0;
                line.Append(candidate);
            }
        }
        lines.Add(line.ToString());
    }

    /// <summary>
    /// Width of the widest shown line in label units.
    /// </summary>
    private float GetTextWidth()
    {
        if (TextMesh == null || TextMesh.text == null)
        {
            return 0f;
        }

        float width = 0f;
        foreach (string line in TextMesh.text.Split('\n'))
        {
            width = Mathf.Max(width, GetLineWidth(line));
        }
        return width;
    }

    private float GetLineWidth(string line)
    {
        float characterSize = TextMesh != null ? TextMesh.characterSize : 1f;
        int fontSize = (TextMesh != null && TextMesh.fontSize > 0) ? TextMesh.fontSize : DEFAULT_FONT_SIZE;
        return line.Length * characterSize * fontSize * GLYPH_ADVANCE;
    }
}

// Stand-in for TextMeshPro's TMP_Text, TextMeshPro, TextMeshProUGUI and TMP_TextInfo (TMPro): nothing is drawn; the
// text, its visible characters (rich-text tags removed) and a simple monospaced layout are kept.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center }

    public struct TMP_CharacterInfo
    {
        public char character;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public class TMP_Text : MaskableGraphic
    {
        // Driver entry (not TMP API): called whenever a text is set to a different value (the host prints it).
        public static Action<TMP_Text> TextChanged;

        static readonly string[] _tags = { "align", "alpha", "b", "br", "color", "cspace", "font", "i", "indent", "line-height",
            "link", "lowercase", "mark", "material", "nobr", "noparse", "pos", "s", "size", "smallcaps", "space", "sprite",
            "style", "sub", "sup", "u", "uppercase", "voffset", "width" };

        string _text = "";
        [NonSerialized] TMP_TextInfo _info;
        [NonSerialized] float _width, _height;

        // Size of one line in the text's units; a character is half as wide.
        internal virtual float LineSize { get { return 36f; } }

        public string text
        {
            get { return _text; }
            set
            {
                if (value == _text) return;
                _text = value;
                _info = null;
                if (TextChanged != null) TextChanged(this);
            }
        }

        /// <summary>
        /// Only stored here; the layout counts every character, while TextMeshPro hides those past
        /// this count.
        /// </summary>
        public int maxVisibleCharacters { get; set; } = 99999;
        public TextAlignmentOptions alignment { get; set; }
        public float outlineWidth { get; set; }

        public TMP_TextInfo textInfo { get { if (_info == null) ForceMeshUpdate(); return _info; } }
        public float preferredWidth { get { _ = textInfo; return _width; } }
        public float preferredHeight { get { _ = textInfo; return _height; } }
        /// <summary>
        /// Always centred on the origin here, whereas TextMeshPro's bounds follow the laid-out mesh
        /// and its alignment.
        /// </summary>
        public Bounds bounds { get { _ = textInfo; return new Bounds(Vector3.zero, new Vector3(_width, _height, 0f)); } }

        // Lays the text out: rich-text tags removed (a sprite counts as one character), lines wrapped at word
        // boundaries to the width of the RectTransform when it has one.
        public void ForceMeshUpdate()
        {
            List<TMP_CharacterInfo> chars = new List<TMP_CharacterInfo>();
            string s = _text ?? "";
            for (int i = 0; i < s.Length; i++)
            {
                int end = s[i] == '<' ? s.IndexOf('>', i) : -1;
                string tag = end > i ? s.Substring(i + 1, end - i - 1).TrimStart('/').Split('=', ' ')[0].ToLowerInvariant() : null;
                if (tag != null && (tag.StartsWith("#") || Array.IndexOf(_tags, tag) >= 0))
                {
                    if (tag == "sprite" && s[i + 1] != '/') chars.Add(new TMP_CharacterInfo { character = '\uE000' });
                    i = end;
                    continue;
                }
                chars.Add(new TMP_CharacterInfo { character = s[i] });
            }
            RectTransform rect = transform as RectTransform;
            int limit = rect != null ? (int)(rect.sizeDelta.x / (LineSize * 0.5f)) : 0;
            int lines = 0, col = 0, word_start = 0, widest = 0;
            foreach (TMP_CharacterInfo ci in chars)
            {
                if (lines == 0) lines = 1;
                if (ci.character == '\n') { lines++; col = word_start = 0; continue; }
                col++;
                if (ci.character == ' ') word_start = col;
                else if (limit > 0 && col > limit)
                {
                    lines++;
                    col = word_start > 0 && col - word_start < limit ? col - word_start : 1;
                    word_start = 0;
                }
                if (col > widest) widest = col;
            }
            _info = new TMP_TextInfo { characterCount = chars.Count, lineCount = lines, characterInfo = chars.ToArray() };
            _width = widest * LineSize * 0.5f;
            _height = lines * LineSize;
        }
    }

    // World-space text: sizes in world units.
    public class TextMeshPro : TMP_Text
    {
        internal override float LineSize { get { return 1f; } }
    }

    // Canvas text: sizes in pixels.
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

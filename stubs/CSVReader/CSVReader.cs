// Stand-in for CSVReader (third-party CSV utility): reads a Resources text asset as rows of header -> value.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CSVReader
{
    // First row = headers; fields may be quoted ("a, b", "say ""hi"""); missing trailing fields read as "".
    public static List<Dictionary<string, string>> Read(string file)
    {
        string text = Resources.Load<TextAsset>(file).text.TrimStart('\uFEFF');
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                row.Add(field.ToString()); field.Clear();
                rows.Add(row); row = new List<string>();
            }
            else field.Append(c);
        }
        if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }

        List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
        if (rows.Count == 0) return list;
        List<string> headers = rows[0];
        for (int r = 1; r < rows.Count; r++)
        {
            Dictionary<string, string> entry = new Dictionary<string, string>();
            for (int h = 0; h < headers.Count; h++) entry[headers[h]] = h < rows[r].Count ? rows[r][h] : "";
            list.Add(entry);
        }
        return list;
    }
}

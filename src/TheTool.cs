using System;
using System.Collections.Generic;
using System.IO;

namespace Tes {
    /// <summary>
    /// Text, list and file helpers for the input boxes and the report.
    /// </summary>
    public static class TheTool {

        public static List<int> splitText_getListInt(string text, string splitBy) {
            List<int> list = new List<int>();
            foreach (string piece in text.Split(new string[] { splitBy }, StringSplitOptions.None)) {
                // A piece that is not a whole number, such as an empty box, is skipped.
                int value;
                if (int.TryParse(piece.Trim(), out value)) list.Add(value);
            }
            return list;
        }

        public static void list_subtract(List<int> list, List<int> toRemove) {
            // One occurrence for each item of toRemove.
            foreach (int value in toRemove) list.Remove(value);
        }

        public static string printText(List<int> list) {
            return String.Join(",", list);
        }

        public static void exportCSV_orTXT(string path, List<string> lines, bool append) {
            if (append) File.AppendAllLines(path, lines);
            else File.WriteAllLines(path, lines);
        }
    }
}

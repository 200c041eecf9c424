/*
 * Keeps the attempt log in two places: an in-memory list of field arrays and the tab-separated
 * results.txt. Init rebuilds the list from the file. AddEntry updates the list and appends to the
 * file in the same call. GetEntry parses a stored row back into typed values. The list starts
 * empty, so GetEntryCount reflects the file only after Init has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DataTrek
{
    /// <summary>
    /// The log of attempts, kept in results.txt in the program's folder: one line an entry, its
    /// fields separated by tabs.
    /// </summary>
    public static class Results
    {
        static List<string[]> entries = new List<string[]>();

        static string FilePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "results.txt"); }
        }

        public static void Init()
        {
            entries.Clear();
            if (!File.Exists(FilePath))
                return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] fields = line.Split('\t');
                // Rows that do not split into exactly five fields, such as blank lines, are
                // dropped.
                if (fields.Length == 5)
                    entries.Add(fields);
            }
        }

        public static void AddEntry(string captain, string battle, float completion, ChallengeResult result, string code)
        {
            // The invariant culture writes 0.75 as "0.75" on every machine. That is the same form
            // that float.Parse in GetEntry reads back.
            string[] fields = { captain, battle, completion.ToString(CultureInfo.InvariantCulture), result.ToString(), code };
            entries.Add(fields);
            File.AppendAllText(FilePath, string.Join("\t", fields) + Environment.NewLine);
        }

        public static int GetEntryCount()
        {
            return entries.Count;
        }

        public static void GetEntry(int index, out string captain, out string battle, out float completion, out ChallengeResult result, out string code)
        {
            string[] fields = entries[index];
            captain = fields[0];
            battle = fields[1];
            completion = float.Parse(fields[2], CultureInfo.InvariantCulture);
            // The result is stored by name, such as "success", so parsing it by name restores the
            // same enum value.
            result = (ChallengeResult)Enum.Parse(typeof(ChallengeResult), fields[3]);
            code = fields[4];
        }
    }
}

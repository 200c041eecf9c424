using System.Collections.Generic;
using System.Windows.Input;

namespace DataTrek
{
    /// <summary>
    /// Maps the keys that may be typed into the captain name and the battle code to their text:
    /// letters in upper case and digits from both the main row and the number pad.
    /// </summary>
    public static class Input
    {
        static Dictionary<Key, string> map = new Dictionary<Key, string>();

        public static void Init()
        {
            map.Clear();
            for (Key key = Key.A; key <= Key.Z; key++)
                map[key] = ((char)('A' + (key - Key.A))).ToString();
            for (Key key = Key.D0; key <= Key.D9; key++)
                map[key] = ((char)('0' + (key - Key.D0))).ToString();
            for (Key key = Key.NumPad0; key <= Key.NumPad9; key++)
                map[key] = ((char)('0' + (key - Key.NumPad0))).ToString();
        }

        public static bool IsMapped(Key key)
        {
            return map.ContainsKey(key);
        }

        public static string Map(Key key)
        {
            return map[key];
        }
    }
}

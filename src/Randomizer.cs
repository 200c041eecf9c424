using System;
using System.Text;

namespace DataTrek
{
    /// <summary>
    /// The seeded source of every mission's data and of the result code. Challenge_* draws from a
    /// stream seeded by the battle code alone, so the shape of a mission is the same for every
    /// captain. User_* and RandomResultCode draw from a stream seeded by the captain name and the
    /// battle code together, so each captain gets data and a code of their own.
    /// </summary>
    public class Randomizer
    {
        // Index 0 binary files, 1 text files, 2 binary sockets, 3 text sockets.
        static readonly string[] raceNames = { "Binarios", "Lexicanos", "Bitnautas", "Textorianos" };

        const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        const string codeCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        Random challengeRandom;
        Random userRandom;

        public Randomizer(string userName, string challengeCode)
        {
            challengeRandom = new Random(StableHash(challengeCode));
            userRandom = new Random(StableHash(userName + "\n" + challengeCode));
        }

        /// <summary>
        /// FNV-1a over the characters. string.GetHashCode changes from one process to the next,
        /// and the same captain and code must give the same mission on any machine.
        /// </summary>
        static int StableHash(string text)
        {
            uint hash = 2166136261;
            foreach (char character in text ?? "")
            {
                hash ^= character;
                hash *= 16777619;
            }
            return (int)hash;
        }

        static string RandomLetters(Random random, int count)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < count; i++)
                builder.Append(letters[random.Next(letters.Length)]);
            return builder.ToString();
        }

        static string RandomName(Random random)
        {
            string name = RandomLetters(random, random.Next(5, 10));
            return name.Substring(0, 1) + name.Substring(1).ToLowerInvariant();
        }

        public string GetRaceName(int index)
        {
            return raceNames[index];
        }

        public int Challenge_RandomInteger(int max)
        {
            return challengeRandom.Next(max);
        }

        public int Challenge_RandomInteger(int min, int max)
        {
            return challengeRandom.Next(min, max);
        }

        public int Challenge_RandomIntegerSmall()
        {
            return challengeRandom.Next(10, 100);
        }

        public int Challenge_RandomIntegerMedium()
        {
            return challengeRandom.Next(100, 1000);
        }

        public float Challenge_RandomSingleSmall()
        {
            return challengeRandom.Next(0, 1000) / 100f;
        }

        public string Challenge_RandomStringSmall()
        {
            return RandomLetters(challengeRandom, 4);
        }

        public string Challenge_RandomStringMedium()
        {
            return RandomLetters(challengeRandom, 8);
        }

        public string Challenge_RandomName()
        {
            return RandomName(challengeRandom);
        }

        public int User_RandomInteger(int min, int max)
        {
            return userRandom.Next(min, max);
        }

        public int User_RandomIntegerSmall()
        {
            return userRandom.Next(10, 100);
        }

        public int User_RandomIntegerMedium()
        {
            return userRandom.Next(100, 1000);
        }

        public int User_RandomIntegerBig()
        {
            return userRandom.Next(1000, 10000);
        }

        public float User_RandomSingleSmall()
        {
            return userRandom.Next(0, 1000) / 100f;
        }

        public string User_RandomStringSmall()
        {
            return RandomLetters(userRandom, 4);
        }

        public string User_RandomStringMedium()
        {
            return RandomLetters(userRandom, 8);
        }

        /// <summary>
        /// Three words of 4 or 5 letters joined by single spaces, such as "MAKEL MILO NOGAK".
        /// </summary>
        public string User_RandomStringBig()
        {
            return RandomLetters(userRandom, userRandom.Next(4, 6)) + " " +
                   RandomLetters(userRandom, userRandom.Next(4, 6)) + " " +
                   RandomLetters(userRandom, userRandom.Next(4, 6));
        }

        public string User_RandomName()
        {
            return RandomName(userRandom);
        }

        public string RandomResultCode()
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < 8; i++)
                builder.Append(codeCharacters[userRandom.Next(codeCharacters.Length)]);
            return builder.ToString();
        }
    }
}

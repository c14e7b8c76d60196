/*
 * Builds random strings of lowercase letters and digits, as long as a given pattern, from one
 * Random shared by all calls.
 */
using System;
using System.Linq;

namespace TelleRen
{
    public static class GenUtil
    {
        private static readonly Random random = new Random();

        public static string AlphaNumeric(string pattern)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            // Only the pattern's length counts: its characters are ignored, so "ab-1" gives four
            // random characters.
            return new string(pattern.Select(c => chars[random.Next(chars.Length)]).ToArray());
        }
    }
}

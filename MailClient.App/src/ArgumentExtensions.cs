/*
 * Extension methods that find a switch in an argument array, ignoring case, and return the values
 * that follow it. Each returns false with a null value when the switch is absent or lacks enough
 * values after it.
 */
using System;

namespace MailClient.App
{
    internal static class ArgumentExtensions
    {
        public static bool GetOpt(this string[] args, string name, out string value)
        {
            // Stops one short of the end, so a switch given last with no value is not matched; the
            // first match wins.
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (args[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    value = args[1 + i];
                    return true;
                }
            }
            value = null;
            return false;
        }

        public static bool GetOptArray(this string[] args, string name, ref int start, int count, out string[] value)
        {
            for (var i = start; i < args.Length - count; i++)
            {
                if (args[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    value = new string[count];
                    for (var j = 0; j < count; j++) value[j] = args[1 + i + j];
                    // Points the caller's index at the last consumed value, so the caller's loop
                    // increment resumes after it; "-setenv A 1" at 0 with count 2 sets start to 2.
                    start = i + count;
                    return true;
                }
            }
            value = null;
            return false;
        }

        public static bool GetOptIntArray(this string[] args, string name, int count, out int[] value)
        {
            for (var i = 0; i < args.Length - count; i++)
            {
                if (args[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    var items = new int[count];
                    for (var j = 0; j < count; j++)
                    {
                        // A non-integer stops filling but still returns true, so "-threads 2 x 4
                        // 4" yields [2,0,0,0].
                        if (!int.TryParse(args[1 + i + j], out var item)) break;
                        items[j] = item;
                    }
                    value = items;
                    return true;
                }
            }
            value = null;
            return false;
        }
    }
}

/*
 * Decides whether two names match by counting their shared words after dropping short and
 * blacklisted ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Infrastructure.Shared.Services.Interfaces;

namespace Infrastructure.Shared.Helpers
{
    /// <summary>
    /// Payer name checks.
    /// </summary>
    public class NameUtils : ICoreUtils
    {
        public bool NameComparison(string firstName, string secondName, List<string> blackListedWords, int minimumWordLength, int minimumMatchCount)
        {
            var firstWords = Words(firstName, blackListedWords, minimumWordLength);
            // Counts the distinct words of the second name that also appear in the first. For
            // example, "John Smith" and "SMITH, John A." with minimum length 2 both give {john,
            // smith}, so 2 matches pass a minimum of 2.
            return Words(secondName, blackListedWords, minimumWordLength).Count(firstWords.Contains) >= minimumMatchCount;
        }

        private static HashSet<string> Words(string name, List<string> blackListedWords, int minimumWordLength)
        {
            // Splits on runs of non-letters, so "O'Neil" gives O and Neil. A leading separator
            // yields an empty word, which only a minimum length of 0 keeps.
            return Regex.Split(name ?? "", @"[^\p{L}]+")
                .Where(word => word.Length >= minimumWordLength && !blackListedWords.Contains(word, StringComparer.OrdinalIgnoreCase))
                .Select(word => word.ToLowerInvariant())
                .ToHashSet();
        }
    }
}

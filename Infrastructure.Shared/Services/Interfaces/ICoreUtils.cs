using System.Collections.Generic;

namespace Infrastructure.Shared.Services.Interfaces
{
    public interface ICoreUtils
    {
        /// <summary>
        /// True when the two names share at least minimumMatchCount words of minimumWordLength
        /// letters or more, once the blacklisted words are left out.
        /// </summary>
        bool NameComparison(string firstName, string secondName, List<string> blackListedWords, int minimumWordLength, int minimumMatchCount);
    }
}

/*
 * Keeps reported issues in one shared list and in per-user lists keyed by user id; each lookup
 * returns the first stored issue whose runtime type is the requested type, or null if none is.
 */
using System.Collections.Generic;

namespace nuitrack
{
    /// <summary>
    /// Класс, инкапсулирующий список проблем. Можно получить проблему, указав её тип.
    /// Swig не поддерживает Дженерики.
    /// </summary>
    class WirelessIssuesData : issues.IssuesData
    {
        private List<Issue> issues = new List<Issue>();
        /// <summary>
        /// A user id gets a key only once AddUserIssue stores an issue for it.
        /// </summary>
        private Dictionary<int, List<Issue>> userIssues = new Dictionary<int, List<Issue>>();


        ~WirelessIssuesData()
        {
        }

        /// <summary>
        /// Searches in insertion order, and subclasses of T also match, so the earliest matching
        /// issue wins.
        /// </summary>
        public override T GetIssue<T>()
        {
            foreach (Issue item in issues)
            {
                if (item is T)
                {
                    return item as T;
                }
            }

            return null;
        }

        public void AddIssue<T>(T issue) where T : Issue
        {
            issues.Add(issue);
        }

        public override T GetUserIssue<T>(int userId)
        {
            // An unknown user id yields null rather than an exception.
            if(userIssues.ContainsKey(userId))
            {
                foreach (Issue item in userIssues[userId])
                {
                    if (item is T)
                    {
                        return item as T;
                    }
                }
            }

            return null;
        }

        public void AddUserIssue(Issue issue, int userId)
        {
            if(!userIssues.ContainsKey(userId))
            {
                userIssues.Add(userId, new List<Issue>());
            }
            // Duplicates are kept, but lookups only ever return the first match.
            userIssues[userId].Add(issue);
        }
    }
}

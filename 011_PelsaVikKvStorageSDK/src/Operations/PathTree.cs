/*
 * Builds an in-memory folder tree from slash-separated keys. Add splits a key, and InternalAdd
 * walks down one segment per level. At each level it reuses a child whose Key matches the segment
 * or creates one whose Path is the key prefix up to that segment. Convert fills a new tree from a
 * key listing by adding each resource's Folders under its key. The indexer and ContainsFolder then
 * search the finished tree.
 */
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PelsaVik.KvStorage.SDK.Operations
{
    [DebuggerDisplay("{Key}:{Path}")]
    public class PathTree
    {
        public PathTree()
        {
            Children = new List<PathTree>();
        }
        /// <summary>
        /// Path becomes the prefix of the split key up to and including the last segment equal to
        /// this key; InternalAdd passes the segments up to this node, so the last one is this key.
        /// </summary>
        private PathTree(string key, List<string> path)
        {
            Key = key;
            var pathIndexToTake = 0;
            for (int index = 0; index < path.Count; index++)
            {
                var s = path[index];
                if (string.Compare(key, s, StringComparison.CurrentCulture) == 0)
                {
                    pathIndexToTake = index + 1;
                }
            }

            // When the only match is the first segment, ordinal IndexOf gives 1 again. It gives 0
            // if the match came only from the culture-aware comparison, which leaves Path empty.
            if (pathIndexToTake == 1)
                pathIndexToTake = path.IndexOf(key) + 1;

            Path = string.Join("/", path.Take(pathIndexToTake));

            Children = new List<PathTree>();
        }

        public void Add(string key)
        {
            // The full split path goes down with each step; each new node gets the part up to itself.
            InternalAdd(key, key.Split('/').ToList());
        }

        private void InternalAdd(string key, List<string> path)
        {
            // Recursion ends here once every segment is used up. A trailing slash, as in "a/",
            // also ends here and adds no empty child.
            if (string.IsNullOrWhiteSpace(key))
                return;

            var keys = key.Split('/');
            // Child lookup is ordinal and case-sensitive. For Add("a/b/c") the path has 3 entries:
            // "a" takes 3-3+1=1 entry, giving Path "a"; "b" takes 2, giving "a/b"; "c" takes 3,
            // giving "a/b/c".
            var child = Children.FirstOrDefault(c => c.Key.Equals(keys[0])) ?? Children.AddItem(new PathTree(keys[0], path.Take(path.Count - keys.Length + 1).ToList()));
            child.InternalAdd(string.Join("/", keys.Skip(1)), path);
        }


        /// <summary>
        /// This lookup ignores case, unlike InternalAdd, so when "A" and "a" both exist it returns
        /// whichever was added first. It returns null if neither exists.
        /// </summary>
        public PathTree this[string key] => Children.FirstOrDefault(s => s.Key.Equals(key, StringComparison.OrdinalIgnoreCase));

        public bool ContainsFolder(string key)
        {
            // Matches one segment name with ordinal comparison, so ContainsFolder("a/b") is false
            // even after Add("a/b"). The root's null Key is skipped.
            if (!string.IsNullOrEmpty(Key) && Key.Equals(key))
                return true;

            return Children.Any(c => c.ContainsFolder(key));
        }

        public string Path { get; set; }
        public string Key { get; set; }
        public IList<PathTree> Children { get; set; }
    }

    static class Extensions
    {
        /// <summary>
        /// Returning the item lets InternalAdd use ?? to reuse or create a child in a single
        /// expression.
        /// </summary>
        public static T AddItem<T>(this ICollection<T> collection, T item)
        {
            collection.Add(item);
            return item;
        }

        internal static PathTree Convert(this CollectionResponseResource<KeyValueResource> resources)
        {
            var tree = new PathTree();

            foreach (var resource in resources.Values)
            {
                foreach (var folder in resource.Value.ToObject<KeyFolders>().Folders)
                {
                    if (string.IsNullOrEmpty(resource.Key))
                    {
                        tree.Add(folder);
                    }
                    else
                    {
                        // A key "root" with folder "a/b" adds "root/a/b"; an empty key adds the
                        // folder as it is.
                        tree.Add(resource.Key + "/" + folder);
                    }
                }
            }

            return tree;
        }
    }
}

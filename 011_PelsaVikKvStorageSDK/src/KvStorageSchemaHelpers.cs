/*
 * Returns the longest schema key that the given key starts with, or null if none matches. For
 * example, keys "a" and "a/b" with key "a/b/c" give "a/b".
 */
using System;
using System.Collections.Generic;

namespace PelsaVik.KvStorage.SDK
{
	public static class KvStorageSchemaHelpers
	{
		public static string GetNearestSchemaKey(ICollection<string> schemaKeys, string key)
		{
			string nearestSchema = null;
			var nearestLength = -1;
			foreach (var schemaKey in schemaKeys)
			{
				// The comparison is strictly greater, so when two keys have the same length the
				// first one enumerated wins.
				if (key.StartsWith(schemaKey) && schemaKey.Length > nearestLength)
				{
					nearestLength = schemaKey.Length;
					nearestSchema = schemaKey;
				}
			}
			return nearestSchema;
		}
	}
}

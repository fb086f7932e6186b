using System.Text.RegularExpressions;

namespace MELSALIO.Nimbus.Contrib.Sanitizers
{
	/// <summary>
	/// Turns arbitrary tenant ids into valid blob container names.
	/// </summary>
	public class AzureBlobStorageSanitizer
	{
		/// <summary>
		/// A container in a blobstore must be all lowercase, 3-63 characters, and can only contain a combination of letters, numbers, and dash (-) characters.
		/// Dashes must be followed by a letter.
		/// 
		/// For backwards compatibility with sub accounts we decided not to enforce the end-point can only contain a combination of letters and numbers.
		/// 
		///	These rules ensure we can refer to a blob in a valid end-point of "example.blob.core.windows.net".
		///
		///	This method is usefull for the end-points of blobs, queues, topics, subscriptions, and erl-section of a url and anything that points to a storage unit in an azure context.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public string SanitizeContainerName(string name)
		{
			var n = name.ToLower();

			// "$root" is a reserved container name and is passed through unchanged.
			if (n != RootContainerName)
			{
				// Dash rules - consecutive dashes are replaced with a single dash
				n = Regex.Replace(n, "-+", "-");
				// character rules
				n = Regex.Replace(n, @"(?i)[^a-z0-9-]", "");

				// pad with postfix “x” of 3 length not being met
				if (n.Length < 3)
				{
					// Example: "a!" becomes "a" after filtering and is padded to "axx".
					var padding = 3 - n.Length;
					n += new string('x', padding);
				}
				// filter by length
				else if (n.Length > 63)
				{
					// Truncation can leave a trailing dash, and leading dashes are never removed.
					n = n.Substring(0, 63);
				}
			}
			return n;
		}

		const string RootContainerName = "$root";
	}
}

/*
 * Makes the abstract HttpHeaders usable as a plain, instantiable header store; it adds no members.
 */
using System.Net.Http.Headers;

namespace PelsaVik.KvStorage.SDK
{
	public class HttpHeaderCollection : HttpHeaders
	{
	}
}

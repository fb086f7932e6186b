/*
 * Wraps a sequence of items of any type in a link-carrying resource, with a fixed, constant link
 * id.
 */
using PelsaVik.Services.Common.ResourceObjects;
using System.Collections.Generic;

namespace PelsaVik.Services.Tenancy.Contracts.Resources
{
    public class CollectionResponseResource<T> : LinkResourceCollection
    {
        public override string LinkId => "";
        public IEnumerable<T> Values { get; set; }
    }
}

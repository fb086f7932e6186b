/*
 * Sets the q query parameter, substituting the select-all default when Query is null, empty or
 * whitespace, then lets the paging and tenant bases add their parameters.
 */
namespace PelsaVik.Services.Common.SDK
{
    using System.Collections.Specialized;

    public abstract class QueryOptions : PageableRequestOptions
    {
        public string Query { get; set; }

        private const string DefaultQuery = "select * from c";

        protected QueryOptions()
        {
            this.Query = DefaultQuery;
        }

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            parameters.Set("q", string.IsNullOrWhiteSpace(this.Query) ? DefaultQuery : this.Query);

            base.AssignQueryParameters(parameters);
        }
    }
}

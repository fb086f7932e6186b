/*
 * Adds paging query parameters after the base class adds its own: pageSize is always set,
 * defaulting to 200, and continuationToken only when it is not null.
 */
namespace PelsaVik.Services.Common.SDK
{
    using System.Collections.Specialized;

    using PelsaVik.Services.Common.SDK.Extensions;

    public abstract class PageableRequestOptions : RequestOptions
    {
        public string ContinuationToken { get; set; }
        public int PageSize { get; set; } = 200;

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            base.AssignQueryParameters(parameters);

            parameters.Set("pageSize", string.Format("{0}", this.PageSize));
            parameters.SetIfNotNull("continuationToken", this.ContinuationToken);
        }
    }
}

using System.Collections.Specialized;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class LogsOptions : RequestOptions
    {
        /// <summary>
        /// Gets or sets the query
        /// </summary>
        public string Query { get; set; }


        /// <summary>
        /// Gets or sets the page number for the result set
        /// </summary>
        public int? Page { get; set; }

        /// <summary>
        /// Gets or sets the number of items per page for the result set
        /// </summary>
        public int? PerPage { get; set; }

        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            // An empty query is left out, not sent as a blank value.
            parameters.SetIfNotNullOrEmpty("query", Query);

            // Only values that are set are written, so the server defaults apply to page and page
            // size.
            if (Page != null) parameters.Set("page", Page.Value.ToString());

            if (PerPage != null) parameters.Set("perPage", PerPage.Value.ToString());

            // The base parameters are added last and may overwrite keys set here.
            base.AssignQueryParameters(parameters);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver
{
  /// <summary>
  /// Represents Errors that occur during the use of ArcGIS REST operations
  /// </summary>
  /// <seealso cref="System.Exception" />
  [Serializable]
  public class ArcGisException : Exception
  {
    public ArcGisException(Error error, Uri uri, JToken content)
        : base(GetMessageString(error, uri))
    {
      // error must not be null: the base call builds the message from it first, so a null fails
      // before this body runs.
      Code = error.Code;
      Details = error.Details;
      Uri = uri;
      OriginalContent = content;
    }
    public ArcGisException(EditResultError error)
        : base(GetMessageString(error))
    {
      Code = error.Code;
      // An edit error has no detail list, so its description becomes the only entry. Uri and
      // OriginalContent stay null here.
      Details = new[] { error.Description };
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="ArcGisException"/> class that is serializable.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
    /// <exception cref="ArgumentNullException">The info parameter is <see langword="null"/>.</exception>
    /// <exception cref="SerializationException">The class name is <see langword="null"/> or <see cref="P:System.Exception.HResult"/> is zero (0).</exception>
    protected ArcGisException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    /// <summary>
    /// Gets the HTTP error code.
    /// </summary>
    /// <returns>The error code.</returns>
    public int Code { get; }

    /// <summary>
    /// Gets the error details.
    /// </summary>
    /// <returns>The detail property of the original error, otherwise the properties in validationErrors.</returns>
    public IReadOnlyList<string> Details { get; }

    /// <summary>
    /// Gets the URI that caused the error.
    /// </summary>
    /// <returns>Gets the uri that the error occurred on.</returns>
    public Uri Uri { get; }

    /// <summary>
    /// Gets the original content of the request as returned by ArcGIS.
    /// </summary>
    /// <returns>The content as it came from the server.</returns>
    public JToken OriginalContent { get; set; }

    private static string GetMessageString(Error error, Uri uri)
    {
      // For example, code 400 with message "Invalid query" gives Error code '400' : 'Invalid
      // query'.
      return $"Error code '{error.Code}' : '{error.Message}'";
    }
    private static string GetMessageString(EditResultError error)
    {
      // Same format as above, with the edit error's description in place of a message.
      return $"Error code '{error.Code}' : '{error.Description}'";
    }
  }
}

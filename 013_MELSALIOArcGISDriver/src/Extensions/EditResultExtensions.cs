/*
 * Throws ArcGisException for the first unsuccessful edit result, using its server error. An empty
 * sequence, or one where every result succeeded, returns without throwing.
 */
using System.Collections.Generic;
using System.Linq;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  public static class EditResultExtensions
  {
    public static void EnsureSuccess(this IEnumerable<EditResult> results)
    {
      EditResult failure = results.FirstOrDefault(x => !x.Success);
      if (failure != null)
      {
        throw new ArcGisException(failure.Error ?? new EditResultError { Description = $"Edit of object {failure.ObjectId} failed" });
      }
    }
  }
}

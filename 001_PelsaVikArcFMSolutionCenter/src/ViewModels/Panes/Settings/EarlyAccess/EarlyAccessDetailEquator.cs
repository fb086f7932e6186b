/*
 * Compares early-access resources by PackageId alone, so set operations such as Except and
 * Intersect treat two entries for the same package as one.
 */
using System.Collections.Generic;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings.EarlyAccess
{
    public class EarlyAccessDetailEquator : IEqualityComparer<EarlyAccessResource>
    {
        public bool Equals(EarlyAccessResource x, EarlyAccessResource y)
        {
            return x?.PackageId == y?.PackageId;
        }

        public int GetHashCode(EarlyAccessResource obj)
        {
            // A null resource or a null id hashes to a fixed value.
            if (obj?.PackageId == null)
                return int.MinValue;
            return obj.PackageId.GetHashCode();
        }
    }
}

/*
 * Compares feature types by value: two references are equal when they are the same object, or when
 * both are non-null with matching Name and Id.
 */
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Plans.Queries
{
    public class FeatureEqualityComparer : IEqualityComparer<FeatureType>
    {
        public bool Equals(FeatureType? x, FeatureType? y)
        {
            if (ReferenceEquals(x, y)) return true;

            if (x is null || y is null) return false;

            return x.Name == y.Name && x.Id == y.Id;
        }

        public int GetHashCode(FeatureType obj)
        {
            if (obj is null) return 0;
            int nameHash = obj.Name == null ? 0 : obj.Name.GetHashCode();
            int idHash = obj.Id.GetHashCode();
            // Combines the two hashes with XOR, so an equal Name and Id always give equal hashes,
            // which keeps this consistent with Equals.
            return nameHash ^ idHash;
        }
    }
}

/*
 * Enums for billing, organisation type, payment type and event status, plus an enumeration class
 * whose lookups scan a subclass's public static members by reflection. UserRoleType lists three
 * roles. FeatureType holds per-plan settings that are read and written by property name as
 * invariant-culture text, and it serialises with a "$type" discriminator.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json.Serialization;
using LANBERO.Shared.DTOs;

namespace LANBERO.Shared.Enums;

public enum BillingCycle { Monthly = 0, Annually = 1 }

public enum OrganisationTypeId { Client = 0, Root = 1, Collective = 2 }

public enum PaymentType { Card = 0, BankTransfer = 1 }

public enum EventStatus { Pending = 0, Dispatched = 1 }

/// <summary>
/// An enumeration class: its values are the public static instances (fields or properties) declared on T.
/// </summary>
public abstract class CustomEnumeration(int id, string name)
{
    public int Id { get; } = id;
    public string Name { get; } = name;

    public override string ToString() => Name;

    /// <summary>
    /// Returns the first member whose Id matches, so FromValue&lt;UserRoleType&gt;(2) gives
    /// Subscriber, while 4 throws InvalidOperationException.
    /// </summary>
    public static T FromValue<T>(int value) where T : CustomEnumeration? =>
        GetAll<T>().FirstOrDefault(x => x!.Id == value) ?? throw new InvalidOperationException($"'{value}' is not a valid value in {typeof(T)}");

    /// <summary>
    /// Names match exactly and case-sensitively, so "administrator" throws.
    /// </summary>
    public static T FromDisplayName<T>(string displayName) where T : CustomEnumeration? =>
        GetAll<T>().FirstOrDefault(x => x!.Name == displayName) ?? throw new InvalidOperationException($"'{displayName}' is not a valid name in {typeof(T)}");

    private static IEnumerable<T> GetAll<T>()
    {
        // Static properties are read on every lookup, so FeatureType.UserLimit yields a new
        // instance each time. OfType drops nulls and values of other types.
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        return typeof(T).GetFields(flags).Select(f => f.GetValue(null))
            .Concat(typeof(T).GetProperties(flags).Select(p => p.GetValue(null))).OfType<T>();
    }
}

public class UserRoleType : CustomEnumeration
{
    public static readonly UserRoleType Administrator = new(1, "Administrator");
    public static readonly UserRoleType Subscriber = new(2, "Subscriber");
    public static readonly UserRoleType User = new(3, "User");

    /// <summary>
    /// Private, so the three static fields are the only instances.
    /// </summary>
    private UserRoleType(int id, string name) : base(id, name) { }
}

/// <summary>
/// A feature a plan can carry. Its own settable properties are the values stored per plan as text.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(UserLimitFeature), "UserLimit")]
public abstract class FeatureType(int id, string name) : CustomEnumeration(id, name), ICloneable
{
    /// <summary>
    /// A new instance each time, since callers load a plan's values into it.
    /// </summary>
    public static FeatureType UserLimit => new UserLimitFeature(1, "User Limit");

    /// <summary>
    /// A shallow copy of all fields, so a clone's settings can change without touching the
    /// original.
    /// </summary>
    public object Clone() => MemberwiseClone();

    public void LoadProperty(string key, string? value)
    {
        // Lookup is by exact, case-sensitive property name. Unknown keys and get-only properties
        // such as Id and Name are ignored.
        var property = GetType().GetProperty(key);
        if (property is null || !property.CanWrite) return;
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        // For an int property, "25" becomes 25; text that does not convert makes
        // Convert.ChangeType throw.
        property.SetValue(this, value is null ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Only writable properties are listed, so a UserLimit feature with MaxUsers 25 yields the
    /// single pair MaxUsers = "25", in the form LoadProperty reads.
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> GetKeyValuePairs() =>
        GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanWrite)
            .Select(p => new KeyValuePair<string, string>(p.Name, Convert.ToString(p.GetValue(this), CultureInfo.InvariantCulture) ?? ""));

    public abstract PricingFeatureResponse GetDisplay(int id);
}

public class UserLimitFeature(int id, string name) : FeatureType(id, name)
{
    public int MaxUsers { get; set; }

    public override PricingFeatureResponse GetDisplay(int id) =>
        new() { Id = id, Name = Name, Description = $"Up to {MaxUsers} users" };
}

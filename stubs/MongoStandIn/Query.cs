/*
 * Evaluates filters, sorts, projections and $group stages over in-memory BsonDocuments for
 * MongoServer, which calls these methods for each command or pipeline stage.
 */
using MongoDB.Bson;

namespace MongoStandIn;

/// <summary>
/// The query language the stand-in understands: filters, sort, projection and grouping.
/// </summary>
public static class Query
{
    /// <summary>
    /// Only $and and $or are read at the top level; $nor is looked up as a field and matches no
    /// document, unlike in MongoDB.
    /// </summary>
    public static bool Matches(BsonDocument document, BsonDocument filter) => filter.All(element => element.Name switch
    {
        "$and" => element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)),
        "$or" => element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)),
        _ => MatchesField(Get(document, element.Name), element.Value)
    });

    private static bool MatchesField(BsonValue? value, BsonValue condition)
    {
        if (condition is BsonDocument operators && operators.ElementCount > 0 && operators.GetElement(0).Name.StartsWith('$'))
            return operators.All(o => MatchesOperator(value, o.Name, o.Value));
        return Equal(value, condition);
    }

    /// <summary>
    /// Other operators, such as $nin, $exists or $regex, throw NotSupportedException, which the
    /// server answers with BadValue, although MongoDB supports them.
    /// </summary>
    private static bool MatchesOperator(BsonValue? value, string name, BsonValue operand) => name switch
    {
        "$eq" => Equal(value, operand),
        "$ne" => !Equal(value, operand),
        "$gt" => Compare(value, operand) > 0,
        "$gte" => Compare(value, operand) >= 0,
        "$lt" => Compare(value, operand) < 0,
        "$lte" => Compare(value, operand) <= 0,
        "$in" => operand.AsBsonArray.Any(o => Equal(value, o)),
        _ => throw new NotSupportedException($"unknown operator: {name}")
    };

    /// <summary>
    /// A missing field equals null; an array equals a value it holds.
    /// </summary>
    private static bool Equal(BsonValue? value, BsonValue other)
    {
        if (value is null || value.IsBsonNull) return other.IsBsonNull;
        if (value is BsonArray array && other is not BsonArray) return array.Any(v => Compare(v, other) == 0);
        return Compare(value, other) == 0;
    }

    /// <summary>
    /// Numbers compare with numbers and other values with their own type; anything else is not comparable.
    /// </summary>
    public static int? Compare(BsonValue? left, BsonValue? right)
    {
        if (left is null || right is null) return null;
        if (left.IsNumeric && right.IsNumeric) return left.ToDecimal().CompareTo(right.ToDecimal());
        if (left.BsonType != right.BsonType) return null;
        return left.CompareTo(right);
    }

    public static BsonValue? Get(BsonDocument document, string path)
    {
        BsonValue? current = document;
        foreach (var part in path.Split('.'))
            current = current is BsonDocument d && d.TryGetValue(part, out var next) ? next : null;
        return current;
    }

    public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument sort)
    {
        var list = documents.ToList();
        list.Sort((a, b) =>
        {
            foreach (var key in sort)
            {
                // Values of different types are ordered by BsonType number, so null sorts after
                // numbers and strings, whereas MongoDB puts null first. Arrays are compared as
                // whole values rather than by their smallest or largest element.
                var order = Compare(Get(a, key.Name) ?? BsonNull.Value, Get(b, key.Name) ?? BsonNull.Value)
                    ?? (Get(a, key.Name) ?? BsonNull.Value).BsonType.CompareTo((Get(b, key.Name) ?? BsonNull.Value).BsonType);
                if (order != 0) return key.Value.ToInt32() < 0 ? -order : order;
            }
            return 0;
        });
        return list;
    }

    /// <summary>
    /// Inclusion (1), exclusion (0) and fields computed from "$path" or a literal.
    /// </summary>
    public static BsonDocument Project(BsonDocument document, BsonDocument projection)
    {
        var excluding = projection.Where(p => p.Name != "_id").All(p => p.Value is BsonBoolean or BsonInt32 or BsonInt64 or BsonDouble && !p.Value.ToBoolean());
        if (excluding)
        {
            var kept = document.DeepClone().AsBsonDocument;
            foreach (var field in projection) kept.Remove(field.Name);
            return kept;
        }

        var result = new BsonDocument();
        if (!projection.TryGetValue("_id", out var id) || id.ToBoolean()) result["_id"] = document.GetValue("_id", BsonNull.Value);
        foreach (var field in projection.Where(p => p.Name != "_id"))
        {
            var value = field.Value.IsString ? Evaluate(document, field.Value) : field.Value.ToBoolean() ? Get(document, field.Name) : null;
            if (value is not null) result[field.Name] = value;
        }
        return result;
    }

    public static IEnumerable<BsonDocument> Group(IEnumerable<BsonDocument> documents, BsonDocument group)
    {
        var groups = new List<(BsonValue Key, List<BsonDocument> Members)>();
        foreach (var document in documents)
        {
            var key = Evaluate(document, group["_id"]) ?? BsonNull.Value;
            var existing = groups.FindIndex(g => g.Key.Equals(key) || Compare(g.Key, key) == 0);
            if (existing < 0) groups.Add((key, [document]));
            else groups[existing].Members.Add(document);
        }

        return groups.Select(g =>
        {
            var result = new BsonDocument("_id", g.Key);
            foreach (var field in group.Where(f => f.Name != "_id"))
            {
                var accumulator = field.Value.AsBsonDocument.GetElement(0);
                var values = g.Members.Select(m => Evaluate(m, accumulator.Value)).Where(v => v is not null && !v.IsBsonNull).ToList();
                var numbers = values.Where(v => v!.IsNumeric).ToList();
                result[field.Name] = accumulator.Name switch
                {
                    "$sum" => Number(numbers.Sum(v => v!.ToDecimal()), numbers.Any(v => v!.IsDouble)),
                    "$avg" => numbers.Count == 0 ? BsonNull.Value : new BsonDouble((double)numbers.Average(v => v!.ToDecimal())),
                    "$min" => values.Count == 0 ? BsonNull.Value : values.Aggregate((a, b) => Compare(b, a) < 0 ? b : a)!,
                    "$max" => values.Count == 0 ? BsonNull.Value : values.Aggregate((a, b) => Compare(b, a) > 0 ? b : a)!,
                    _ => throw new NotSupportedException($"unknown group operator '{accumulator.Name}'")
                };
            }
            return result;
        }).ToList();
    }

    private static BsonValue Number(decimal value, bool isDouble) =>
        isDouble ? new BsonDouble((double)value)
        : value is >= int.MinValue and <= int.MaxValue ? new BsonInt32((int)value) : new BsonInt64((long)value);

    /// <summary>
    /// "$path" reads a field, a document evaluates each of its fields, anything else is itself.
    /// </summary>
    private static BsonValue? Evaluate(BsonDocument document, BsonValue expression) => expression switch
    {
        BsonString s when s.Value.StartsWith('$') => Get(document, s.Value[1..]),
        BsonDocument d => new BsonDocument(d.Select(e => new BsonElement(e.Name, Evaluate(document, e.Value) ?? BsonNull.Value))),
        _ => expression
    };
}

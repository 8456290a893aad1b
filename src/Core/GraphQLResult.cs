using System.Text.Json.Nodes;

namespace Weldefen.Core;

/// <summary>
/// An answer and where it came from: FromCache is true when the network was unreachable and the
/// last saved answer was served instead, and CachedAt then says when that answer arrived.
/// </summary>
public sealed record GraphQLResult(JsonObject Data, bool FromCache, DateTimeOffset? CachedAt);

/// <inheritdoc cref="GraphQLResult"/>
public sealed record GraphQLResult<T>(T Data, bool FromCache, DateTimeOffset? CachedAt);

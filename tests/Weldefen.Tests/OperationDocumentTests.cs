using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using GraphQLParser;
using GraphQLParser.AST;
using Weldefen.Controls;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

/// <summary>
/// The app ships a document for each operation it sends. Each one must be the operation of a *Data
/// record and select exactly the JSON that record reads: a field left out comes back null, and one
/// no record maps is fetched for nothing.
/// </summary>
[Collection(nameof(TestData))]
public class OperationDocumentTests
{
    private static readonly Assembly App = typeof(IOperationData).Assembly;

    [Fact]
    public void Every_document_is_named_by_its_record_and_selects_exactly_what_the_record_reads()
    {
        var records = App.GetTypes().Where(t => !t.IsInterface && typeof(IOperationData).IsAssignableFrom(t)).ToDictionary(Operations.Name);
        var names = App.GetManifestResourceNames().Where(n => n.EndsWith(".graphql")).Select(n => n[..^".graphql".Length]).ToList();
        Assert.NotEmpty(names);
        foreach (var name in names)
        {
            Assert.True(records.TryGetValue(name, out var record), $"{name}.graphql belongs to no record");
            var operation = Assert.Single(Parser.Parse(Operations.Document(name)).Definitions.OfType<GraphQLOperationDefinition>());
            Assert.Equal(name, operation.Name?.StringValue);
            Assert.Equal(Reads(record, name).Order(), Selects(operation.SelectionSet, name).Order());
        }
    }

    [Fact]
    public void An_operation_without_a_document_throws()
    {
        Assert.Throws<KeyNotFoundException>(() => Operations.Document("NoSuchOperation"));
    }

    /// <summary>
    /// Callers pass C# names (Quotes sends <c>Ids</c>); the client's web naming must turn them into
    /// the document's declared variables, or the server refuses the request.
    /// </summary>
    [Fact]
    public async Task Variables_arrive_under_the_names_the_document_declares()
    {
        var http = new FakeHttp((_, _) => FakeHttp.Json("""{"data":{"companyQuotes":[]}}"""));
        await Quotes.Load(http.GraphQL(), Enumerable.Range(0, 51).Select(i => $"c{i}"));
        var declared = Parser.Parse(Operations.Document("GetCompanyQuotes")).Definitions.OfType<GraphQLOperationDefinition>().Single().Variables!.Items.Select(v => v.Variable.Name.StringValue);
        var sent = http.Sent.Select(s => JsonNode.Parse(s.Body!)!["variables"]!.AsObject()).ToList();
        Assert.All(sent, v => Assert.Equal(declared, v.Select(p => p.Key)));
        Assert.Equal([50, 1], sent.Select(v => v["ids"]!.AsArray().Count).Order().Reverse());
    }

    /// <summary>The JSON paths a record deserializes, down through lists into the app's own records.</summary>
    private static IEnumerable<string> Reads(Type type, string path) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.SetMethod is not null && p.GetCustomAttribute<JsonIgnoreAttribute>() is null)
            .SelectMany(p =>
            {
                var at = path + "." + (p.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? p.Name);
                var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (t != typeof(string) && t.IsGenericType) t = t.GetGenericArguments()[0];
                return t.Assembly == App && !t.IsEnum ? Reads(t, at).Prepend(at) : [at];
            });

    /// <summary>The JSON paths a selection set asks for.</summary>
    private static IEnumerable<string> Selects(GraphQLSelectionSet? set, string path) =>
        set?.Selections.OfType<GraphQLField>().SelectMany(f =>
        {
            var at = path + "." + (f.Alias?.Name ?? f.Name).StringValue;
            return Selects(f.SelectionSet, at).Prepend(at);
        }) ?? [];
}

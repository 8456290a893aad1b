namespace Weldefen.Core;

/// <summary>One row of the grouped reporting list - an earnings date or a scheduled event
/// milestone, kept flat rather than as the generated GraphQL type.</summary>
public sealed class DatedItem
{
    /// <summary>
    /// Taken from the row as is; the reporting list uses it to tell rows apart.
    /// </summary>
    public required string ItemKey { get; init; }
    public required string CompanyId { get; init; }
    public required string Name { get; init; }
    public string? LogoUri { get; init; }
    public required string EventType { get; init; }
    public string? Milestone { get; init; }
    public required string Date { get; init; }
    public string? DeepLink { get; init; }
    public string? SourceId { get; init; }
    public string? SourceTitle { get; init; }
    /// <summary>
    /// Settable, unlike the other fields, so a row can be ticked off after it is built.
    /// </summary>
    public bool Done { get; set; }

    /// <summary>Display label built from the event type and its milestone.</summary>
    public string Label => DatedItems.Label(EventType, Milestone);

    /// <summary>
    /// Copies the GraphQL row into a flat object; a missing source leaves both source fields null.
    /// </summary>
    public static DatedItem From(Api.FollowedCompaniesReportingData.ReportingCalendarRow r) => new()
    {
        ItemKey = r.ItemKey,
        CompanyId = r.CompanyId,
        Name = r.Name,
        LogoUri = r.LogoUri,
        EventType = r.EventType,
        Milestone = r.Milestone,
        Date = r.Date,
        DeepLink = r.DeepLink,
        SourceId = r.Source?.Id,
        SourceTitle = r.Source?.Title,
        Done = r.Done,
    };
}

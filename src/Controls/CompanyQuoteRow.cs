using Weldefen.Core;
using Weldefen.Core.Api;

namespace Weldefen.Controls;

/// <summary>One company's price row: logo, name, code, latest price, movement.</summary>
public sealed record CompanyQuoteRow(
    ICompanyIdentity Company,
    FlowCompanyQuote.CompanyPrice? Quote)
{
    public string Id => Company.Id;
    /// <summary>
    /// This is null when there is no quote, which is separate from a movement of zero.
    /// </summary>
    public double? DeltaPercent => Quote?.DeltaPercent;
}

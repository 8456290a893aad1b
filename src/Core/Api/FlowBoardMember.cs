namespace Weldefen.Core.Api;

/// <summary>
/// A board member or leader: the same person shape the company's people list uses.
/// </summary>
public record FlowBoardMember : GetCompanyBoardData.CompanyData.CompanyPerson;

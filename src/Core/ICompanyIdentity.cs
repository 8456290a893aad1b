namespace Weldefen.Core;

/// <summary>
/// The identity the app shows for a company: its name, its logo and its exchange-qualified
/// ticker. Presentation consumes this interface instead of knowing the companies model's properties.
/// </summary>
public interface ICompanyIdentity {
    string Id        { get; }
    string Name      { get; }
    string LogoUri   { get; }

    /// <summary>Exchange-qualified ticker, TICKER.EXCHANGE.</summary>
    string TickerCode{ get; }

    /// <summary>
    /// The exchange alone, apart from TickerCode's TICKER.EXCHANGE form.
    /// </summary>
    string ExchangeCode { get; }

}

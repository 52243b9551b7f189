/*
 * Stand-in for the Commerce host platform's markets and money: market ids, currencies, amounts in
 * a currency, and the markets the site sells in, each with its default language.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Mediachase.Commerce
{
    public class MarketId
    {
        public MarketId(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static implicit operator MarketId(string value) => new MarketId(value);

        public override bool Equals(object obj) => obj is MarketId other && other.Value == Value;

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        public override string ToString() => Value;
    }

    public class Currency
    {
        public Currency(string currencyCode)
        {
            CurrencyCode = currencyCode;
        }

        public string CurrencyCode { get; }

        public static implicit operator Currency(string currencyCode) => new Currency(currencyCode);
    }

    /// <summary>
    /// An amount in a currency.
    /// </summary>
    public struct Money
    {
        public Money(decimal amount, Currency currency)
        {
            Amount = amount;
            Currency = currency;
        }

        public decimal Amount { get; }

        public Currency Currency { get; }

        public static explicit operator decimal(Money money) => money.Amount;
    }
}

namespace Mediachase.Commerce.Markets
{
    public interface IMarket
    {
        MarketId MarketId { get; }
        CultureInfo DefaultLanguage { get; }
    }

    public class MarketImpl : IMarket
    {
        public MarketId MarketId { get; set; }
        public CultureInfo DefaultLanguage { get; set; }
    }

    public interface IMarketService
    {
        IEnumerable<IMarket> GetAllMarkets();

        /// <summary>
        /// Null when the site has no such market.
        /// </summary>
        IMarket GetMarket(MarketId marketId);
    }
}

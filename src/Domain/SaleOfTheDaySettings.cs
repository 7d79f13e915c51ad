/*
 * Holds the plugin's switches for enabling the feature and showing a countdown timer.
 */
using Nop.Core.Configuration;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Domain
{
    public class SaleOfTheDaySettings : ISettings
    {
	    public bool Enabled { get; set; }
	    public bool ShowSpecialPriceCountdownTimer { get; set; }
    }
}

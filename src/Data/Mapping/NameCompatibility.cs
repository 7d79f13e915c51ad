/*
 * Maps the SaleOfTheDayOffer entity to a fixed table name for the data layer and supplies no
 * column renames.
 */
using System;
using System.Collections.Generic;
using Nop.Data.Mapping;
using ObneRia.Nop.Plugins.SaleOfTheDay.Domain;

namespace ObneRia.Nop.Plugins.SaleOfTheDay.Data.Mapping
{
	public class NameCompatibility : INameCompatibility
	{
		/// <summary>
		/// Each read builds a new dictionary, so callers never share one instance.
		/// </summary>
		public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
		{
            { typeof(SaleOfTheDayOffer), "SS_SOTD_SaleOfTheDayOffer" }
		};

		public Dictionary<(Type, string), string> ColumnName =>
			new Dictionary<(Type, string), string>();
	}
}

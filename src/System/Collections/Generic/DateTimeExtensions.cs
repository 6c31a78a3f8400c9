/*
 * Builds a random date and time in startDate's year and month, then moves it forward by whole
 * years and months.
 */
using System;

namespace System.Collections.Generic
{
	public static class DateTimeExtensions
	{
		public static DateTime RandomDateYearsInFuture(this DateTime startDate, int years)
		{
			return RandomDateYearsAndMonthsInFuture(startDate, years, 0);
		}

		public static DateTime RandomDateMonthsInFuture(this DateTime startDate, int months)
		{
			return RandomDateYearsAndMonthsInFuture(startDate, 0, months);
		}

		public static DateTime RandomDateYearsAndMonthsInFuture(this DateTime startDate, int years, int months)
		{
			// Day, hour, minute and second come from Dice.Roll, while year and month are taken
			// from startDate.
			var rngDate = new DateTime(startDate.Year, startDate.Month, Dice.Roll(27), Dice.Roll(23), Dice.Roll(59), Dice.Roll(59));
			
			// Zero or negative years or months are ignored, so the result then stays in
			// startDate's month.
			if(years > 0)
				rngDate = rngDate.AddYears(years);
			
			if(months > 0)
				rngDate = rngDate.AddMonths(months);

			return rngDate;
		}
	}
}

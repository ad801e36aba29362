/*
 * Turns relative date codes, meaning a type prefix plus a signed count, into dates and spreadsheet
 * serial numbers, and re-expresses literal dates in another culture. DALNORIADate splits a code
 * into its prefix and count, then sends it to the trading-day, week, month, quarter or year
 * helper, using the symbol's fiscal month end for fiscal codes. Trading days are counted from a
 * Sunday base with two days dropped per full week, and GetDateFromTDC inverts that count. The
 * conversion methods keep the prefix through the sign and swap only the part after it. A count
 * above 10000 is read as a serial number rather than a relative offset.
 */
using System;
namespace DALNORIA.Vantage.AddIn 
{
	/// <summary>
	/// Contains the helper functions to convert and modify the date functions 
	/// </summary>
	internal class VantageDate 
	{
		/// <summary>
		/// The private constructor leaves the static Date field as the only instance.
		/// </summary>
		private VantageDate()   //Preventing the instantiation
		{
		}
		#region private

		/// <summary>
		/// helper function to get the TimeBack
		/// </summary>
		/// <returns></returns>
		private int GetTimeBack(string dateInfo)
		{

			// Reads the signed count after the first '+' or '-', so "D-5" gives -5. With no sign,
			// Substring(-1) throws and the catch returns 0, as it does for any text that is not an
			// integer.
			int pos = dateInfo.IndexOfAny(new char[]{'-', '+'});
			int timeBack = 0;
			try
			{
				string timeBakString = dateInfo.Substring(pos);
				timeBack =Convert.ToInt32 (timeBakString);
			}
			catch
			{
				timeBack = 0;
			}
			return timeBack;
		}
		/// <summary>
		/// helper function to get the TimeBack type
		/// </summary>
		/// <returns></returns>
		public string GetTimeBackType(string dateInfo)
		{
			// Returns the prefix through the sign, so "D-5" gives "D-". The conversion methods put
			// this prefix back in front of the converted value.
			int pos = dateInfo.IndexOfAny(new char[]{'-', '+'});
			string timeBackType = dateInfo;
			try
			{
				if (pos != -1)
				{
				  timeBackType = dateInfo.Substring(0, pos+1).Trim();
				}
				else
				{
					// A code with no sign gets a "-" so that it still yields a prefix in the same
					// form.
					timeBackType = timeBackType + "-";
				}
			}
			catch
			{
				timeBackType = dateInfo;
			}
			return timeBackType;
		}

		/// <summary>
		/// helper function to check valid date
		/// </summary>
		/// <returns></returns>
		public bool HasValidDate(string dateInfo, ref System.DateTime dt)
		{
			// Only text holding the date separator of XL.CurrentCulture is tried as a date. Any
			// index or parse failure sets dt to now and returns false.
			try
			{
				if (dateInfo.IndexOf(XL.CurrentCulture.DateTimeFormat.DateSeparator) != -1)
				{
					string ds = dateInfo;
					int pos = dateInfo.IndexOfAny(new char[]{'-', '+'});
					if (pos!=-1) pos = pos+1; 
					// The date part runs from just after the sign up to a double quote or to the
					// end of the text.
					int pos2 = dateInfo.IndexOf('"', pos);
					if (pos2 == -1) pos2 = dateInfo.Length;
					ds = ds.Substring(pos, pos2 - pos);
					dt =DateTime.Parse(ds, XL.CurrentCulture);
					return true;
				}
			}
			catch
			{
				dt = System.DateTime.Now;
				//do nothing
			}
			return false;
		}
		/// <summary>
		/// Public function to create a TDC date
		/// </summary>
		/// <param name="DateInfo"></param>
		/// <param name="Symbol"></param>
		/// <returns></returns>
		public object DALNORIADate(string DateInfo, string Symbol)
		{
			// Returns "N/A" when the symbol is given but unknown or the prefix matches nothing.
			// Returns a DateTime when the code holds a literal date or a relative prefix, and
			// otherwise the stored value from HTDateList.
			string result = "N/A";
			object res = result; 

			string DateInfoUpper = DateInfo.ToUpper().Trim();
			int pos = DateInfoUpper.IndexOfAny(new char[]{'-', '+'});
			int timeBack = 0;
			if(pos == -1) 
			{
				// A code with no sign becomes "<code>-0", which is also the key tried against
				// HTDateList in the last branch.
				DateInfoUpper = DateInfoUpper + "-0";       // This makes the process more robust with dates like d0 & h0
			}
			else
			{
				try 
				{
					DateTime dt = System.DateTime.Now;
					// A literal date after the sign is returned as is, and the symbol is never
					// checked.
					if(HasValidDate(DateInfoUpper, ref dt))
					{
						return dt;
					}
					string timeBakString = DateInfoUpper.Substring(pos);

					timeBack =Convert.ToInt32 (timeBakString);
				}
				catch 
				{
					timeBack = 0;
				}
			}
			
			string strippedSymbol = Symbol.Trim();
			// December is the fiscal year end when no symbol is given, so FQ and FA then behave
			// like CQ and CA.
			int fiscalMonth = 12;
			if(strippedSymbol != "" )
			{
				if (VantageData.HTStocksSymbol.ContainsKey(strippedSymbol))
				{
					fiscalMonth = ((StockItem)VantageData.HTStocksSymbol[strippedSymbol]).FiscalMonthEnd;
				}
				else
				{
					return res;
				}
			}

			// Prefixes are matched on the upper-cased text, so "d-3" and "D-3" give the same
			// result.
			if (DateInfoUpper.StartsWith("CA"))
			{
				//Last + timeBak year from Dec 31st
				res = GetAnnualEndDate(timeBack, 12);
			}
			else if (DateInfoUpper.StartsWith("CQ"))
			{
				//Last + timeBak quarter from Dec 31st
				res = GetQuarterEndDate(timeBack, 12);
			}
			else if (DateInfoUpper.StartsWith("FQ"))
			{
				//Last + timeBak fiscal quarter from fiscal date
				res = GetQuarterEndDate(timeBack, fiscalMonth);
			}
			else if (DateInfoUpper.StartsWith("FA"))
			{
				//Last + timeBak fiscal year from fiscal date
				res = GetAnnualEndDate(timeBack, fiscalMonth);
			}
			else if (DateInfoUpper.StartsWith("D"))
			{
				//Last + timeBak no. of trading days
				res = GetDate(timeBack);
			}
			else if (DateInfoUpper.StartsWith("W"))
			{
				//Last + timeBak  fridays from current date.
				res = GetWeekEndDate(timeBack);
			}
			else if (DateInfoUpper.StartsWith("M"))
			{
				//Last + timeBak month from current month
				res = GetMonthEndDate(timeBack);
			}
			else
			{
				// When no prefix matches, the whole upper-cased code, including any appended "-0",
				// is the lookup key.
				if (VantageData.HTDateList.ContainsKey(DateInfoUpper))
				{
					res = VantageData.HTDateList[DateInfoUpper];
				}
			}
			return res;

		}

		/// <summary>
		/// Gets the month end date based on the timeback
		/// for example timeback = 0  returns the current month end date
		/// timeback = 1  returns the next month end date
		/// timeback = -1  returns the last month end date
		/// </summary>
		/// <param name="timeback"></param>
		/// <returns></returns>
		private DateTime GetMonthEndDate(int timeback)
		{
			// Shifts by whole months and then moves to that month's last day. For example,
			// timeback -1 in the middle of March gives the last day of February.
			DateTime dt = DateTime.Now.AddMonths(timeback);
			return new DateTime(dt.Year, dt.Month, GetEndOfMonthDay(dt.Month, dt.Year));
		}
		/// <summary>
		/// Gets the week end (Friday) date based on the timeback
		/// </summary>
		/// <param name="timeback"></param>
		/// <returns></returns>
		private DateTime GetWeekEndDate(int timeback)
		{
			// Zero returns the current working day itself. Any other count first moves to that
			// week's Friday and then steps whole weeks.
			DateTime dt = GetCurrentWorkingDay();
			if (timeback != 0)
			{
				// DayOfWeek is 1 to 5 here because weekends have already moved back to Friday, so
				// this adds 0 to 4 days. For example, Wednesday plus 2 gives Friday, and timeback
				// -1 then gives the previous Friday.
				dt = dt.AddDays((int)DayOfWeek.Friday - (int)dt.DayOfWeek  );
			}

			return dt.AddDays(timeback * 7);
		}
		/// <summary>
		/// Gets the year end date for the given (fiscal) month end based on the timeback
		/// </summary>
		/// <param name="timeBack"></param>
		/// <param name="fiscalMonth"></param>
		/// <returns></returns>
		private DateTime GetAnnualEndDate(int timeBack, int fiscalMonth)
		{
			int fy = 0;
			// When the fiscal month has already passed this year, the current fiscal year ends
			// next year. For example, fiscal month 3 viewed in June gives next March, and timeBack
			// -1 gives this March. Month 12 is never less than the current month, so CA gives the
			// current year plus timeBack.
			if (fiscalMonth < DateTime.Now.Month) fy = 1;
			DateTime dt = new DateTime(DateTime.Now.Year + timeBack + fy, fiscalMonth, 1);
			return new DateTime(dt.Year, dt.Month, GetEndOfMonthDay(fiscalMonth, dt.Year));
		}

		/// <summary>
		/// Gets the last quarter end date, if the current date is fiscal then the last qtr date is the current date
		/// otherwise it'll depend on the timeback (-1 would return last quarter end date) if timeBack = 0 it'll
		/// return the last fiscal quarter end date
		/// </summary>
		/// <param name="timeBack"></param>
		/// <param name="fiscalMonth"></param>
		/// <returns></returns>
		private DateTime GetQuarterEndDate(int timeBack, int fiscalMonth)
		{
			// Steps forward from the current month to the first month that lies a multiple of
			// three months from the fiscal month. For example, in May with fiscal month 12 the
			// loop stops at June, and in November with fiscal month 1 it reaches 13, which wraps
			// to January of next year.
			DateTime lastFqrDate = DateTime.Now; 
			int currentMonth = DateTime.Now.Month;
			int year         = DateTime.Now.Year;
			//The fiscal-month has to be one of these 
			//Dec = 12, Nov = 11, Oct = 10, Sep = 9, Aug = 8, Jul = 7, Jun = 6, May = 5, Apr = 4, Mar = 3, Feb = 2, Jan = 1
			while( Math.Abs(fiscalMonth - currentMonth) % 3 != 0) 
			{
				currentMonth++;
			}
			if(currentMonth > 12)
			{
				currentMonth = currentMonth % 12;
				year++;
			}
			lastFqrDate = new DateTime(year,  currentMonth, GetEndOfMonthDay(currentMonth,year) );
			// adding the timeback to fq no.
			lastFqrDate = lastFqrDate.AddMonths(timeBack * 3);
			// The month end is set again because AddMonths keeps the day number. For example,
			// three months after the 30th of September gives the 30th of December, and this step
			// moves it to the 31st.
			lastFqrDate = new DateTime(lastFqrDate.Year,  lastFqrDate.Month, GetEndOfMonthDay(lastFqrDate.Month, lastFqrDate.Year) );
			return lastFqrDate;
		}

		/// <summary>
		/// Gets the month end day number
		/// </summary>
		/// <param name="month"></param>
		/// <param name="year"></param>
		/// <returns></returns>
		private int GetEndOfMonthDay(int month, int year)
		{
			//Last day of the month
			switch (month)
			{
				// Returns the day count of the month, using the leap year rule for February.
				case 1:
				case 3:
				case 5:
				case 7:
				case 8:
				case 10:
				case 12:
					return  31;
				case 2: 
					if(DateTime.IsLeapYear(year)) 
						return  29;
                    return	28;
				default :  return 30;
			}
		}
		/// <summary>
		/// Returns today if today is a working day or returns the last Friday date
		/// </summary>
		/// <returns></returns>
		private DateTime GetCurrentWorkingDay()
		{
			// Drops the time of day and moves Saturday back one day and Sunday back two, so a
			// weekend always gives the preceding Friday.
			DateTime dt = DateTime.Now.Date;
			int dayNo = 0;
			switch (dt.DayOfWeek)
			{
				case DayOfWeek.Saturday:
					dayNo = -1;
					break;
				case DayOfWeek.Sunday:
					dayNo = -2;
					break;
				default :
					dayNo = 0;
					break;
			}
			dt = dt.AddDays(dayNo);
			return dt;
		}
		/// <summary>
		/// Helper function to get the tdc number from C# date
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		private int GetTDCFromDate(DateTime dt)
		{
			//The base date from where the calculation of
			//the number of trading days and the dates start.
			DateTime baseDate = new  DateTime(1899, 12, 31);
			TimeSpan dateSpan = dt - baseDate;
			// The base is a Sunday, so days 1 to 5 of each week are weekdays and each full week
			// removes two weekend days. For example, day 7 gives 7 - 2 = 5, and day 8, a Monday,
			// gives 6.
			int tdcNumber = (int)(dateSpan.TotalDays - (int)(dateSpan.TotalDays / 7) * 2);
			return tdcNumber;
		}

		/// <summary>
		/// Helper function to get the C# date from XL date
		/// </summary>
		/// <param name="xlDate"></param>
		/// <returns></returns>
		private DateTime GetDateFromXLDate(int xlDate)
		{
			//The base date from where the XL dates starts
			DateTime baseDate = new  DateTime(1899, 12, 31);
			//XL Date takes into account the leap day 1900/02/29.
			//Whereas DateTime doesn't. Hence the following.
			if (xlDate > 60) //60 = 1900/02/28
			{
				// Spreadsheet serials count a 29th of February 1900 that DateTime lacks, so
				// serials after 60 lose one day. For example, serial 61 becomes 60 days after the
				// base.
				xlDate--;
			}
			return baseDate.AddDays(xlDate);
		}

		/// <summary>
		/// Returns XL date represented by the date passes
		/// </summary>
		/// <param name="xlDate">datetime to be converted</param>
		/// <returns>integer representing XL date</returns>
		public int GetXLNumberFromDate(DateTime xlDate)
		{
			//The base date from where the XL dates starts
			DateTime baseDate = new  DateTime(1899, 12, 31);
			TimeSpan DateSpan = xlDate - baseDate;
			// Convert.ToInt32 rounds the day span to the nearest whole number, and dates past the
			// missing leap day then gain one to match the serial numbering.
			int rt = Convert.ToInt32(DateSpan.TotalDays);
            //XL Date takes into account the leap day 1900/02/29
			//Whereas DateTime doesn't. Hence the following.
			if (xlDate > new DateTime(1900,02,28) )
				//60 = 1900/02/28
			{
				rt ++;
			}
			return rt;
		}

		#region static conversion methods
		#region static public functions

		/// <summary>
		/// To convert the date info string to US Culture Date Info
		/// </summary>
		/// <param name="dateInfo">Date information in the current culture</param>
		/// <returns>Date information in the US culture</returns>
		public string ConvertToUSCultureDateInfo(string dateInfo)
		{
			return ConvertToCultureDateInfo(dateInfo, false, true);
		}

		
		/// <summary>
		/// To convert the date info string to Current Culture Date Info
		/// </summary>
		/// <param name="dateInfo">Date information in the US culture</param>
		/// <param name="useUSDateFormat"></param>
		/// <returns>Date information in the current culture</returns>
		public string ConvertToCurrentCultureDateInfo(string dateInfo, bool useUSDateFormat)
		{
			return ConvertToCultureDateInfo(dateInfo, useUSDateFormat, false);
		}

		#endregion

		#region static private functions


		/// <summary>
		/// USCulture selects the output format. True writes the date in the short pattern of
		/// XL.USCulture, and false writes it in the thread's short date format. Text without a
		/// date, blank text or any exception returns the input unchanged.
		/// </summary>
		private string ConvertToCultureDateInfo(string dateInfo, bool useUSDateFormat, bool USCulture)
		{
			try
			{
				System.DateTime dt = System.DateTime.Today;
				string result = dateInfo;
				if (dateInfo.Trim() != "")
				{
					string timebackType = GetTimeBackType(dateInfo);
					if (GetDateFromDateInfo(dateInfo, useUSDateFormat, timebackType, out dt))
					{
						if (USCulture)
						{
							result = timebackType + dt.Date.ToString(XL.USCulture.DateTimeFormat.ShortDatePattern, XL.USCulture);
						}
						else
						{
							result = timebackType + dt.ToShortDateString();
						}

					}
				}
				return result;
			}
			catch
			{
				return dateInfo;
			}
		}

		/// <summary>
		/// To get the date by removing the timeback from dateinfo
		/// </summary>
		/// <param name="dateInfo">Date information in the current culture</param>
		/// <param name="useUSDateFormat">if true the date info is in the US date format</param>
		/// <param name="dt">the date</param>
		/// <returns>true if the date info holds a date</returns>
		public bool GetDateFromDateInfo(string dateInfo, bool useUSDateFormat, string timebackType, out System.DateTime dt)
		{
			string result = dateInfo;
			bool returnVal = false;
			dt = System.DateTime.Today;
			if (dateInfo.Trim() != "")
			{

				// Removes the prefix and turns any remaining sign into a space before the text is
				// parsed.
				string tmpDate2 = dateInfo.Replace(timebackType, "").Replace('-', ' ').Replace('+',' ');
				// When useUSDateFormat is set and the text holds the US separator, the text is
				// parsed as a US date. Otherwise it is parsed in XL.CurrentCulture only when that
				// culture's separator is present.
				if (useUSDateFormat && dateInfo.IndexOf(XL.USCulture.DateTimeFormat.DateSeparator) != -1)
				{
					dt =DateTime.Parse(tmpDate2, XL.USCulture);
					returnVal =  true;
				}
				else if (dateInfo.IndexOf(XL.CurrentCulture.DateTimeFormat.DateSeparator) != -1)
				{
					dt =DateTime.Parse(tmpDate2, XL.CurrentCulture);
					returnVal =  true;
				}
			}
			return returnVal;
		}

		/// <summary>
		/// Converts the TDC Date into Excel date Info
		/// </summary>
		/// <param name="dateInfo">String in TDC format eg DXXX, MXXX etc.</param>
		/// <param name="symbol">used only when the date pattern is in CA, CQ, FA, FQ etc.</param>
		/// <param name="useUSCulture">true if the date format is in US culture</param>
		/// <returns></returns>
		public string ConvertTDCToXLDateInfo(string dateInfo, string symbol, bool useUSCulture)
		{
			// Produces the prefix followed by a serial number. Text that holds neither a literal
			// date nor a count of 10000 or less is returned unchanged.
			string result = dateInfo;
			if (dateInfo.Trim() != "")
			{
				string timebackType = GetTimeBackType(dateInfo);
				System.DateTime dt = System.DateTime.Today;
				bool hasValidDate = false;
				hasValidDate = GetDateFromDateInfo(dateInfo, useUSCulture, timebackType, out dt);
				if (!hasValidDate)
				{
					int tb = Math.Abs(GetTimeBack(dateInfo));
					// Counts above 10000 are taken as serial numbers already, which is the same
					// threshold ConvertXLDateInfoToTDC uses.
					if (tb <= 10000)
					{
						// Without a symbol, DALNORIADate takes December as the fiscal year end. A
						// code that gives no date ("N/A") is returned unchanged.
						object date = DALNORIADate(dateInfo, symbol);
						if (!(date is DateTime)) return result;
						dt = (DateTime)date;
						hasValidDate = true;
					}
				}
				if (hasValidDate)
				{
					result = timebackType + this.GetXLNumberFromDate(dt).ToString();
				}
			}
			return result;
		}
	
		/// <summary>
		/// Converts the Excel Date number into TDC date info
		/// </summary>
		/// <param name="dateInfo">String in XL number format eg 123 or -123</param>
		/// <returns></returns>
		public string ConvertXLDateInfoToTDC(string dateInfo)
		{
			// Undoes ConvertTDCToXLDateInfo for serials. For example, "D-12345" has the count
			// 12345, which is above 10000, so that number is replaced by its date in MM/dd/yyyy
			// form after the prefix "D-".
			int timeBack = Math.Abs(GetTimeBack(dateInfo));
			string result = dateInfo;
			if (timeBack > 10000)
			{
				result= dateInfo.Replace(timeBack.ToString(), GetDateFromXLDate(timeBack).ToString("MM/dd/yyyy"));
			}
			return result;
		}

		/// <summary>
		/// Helper function to get the C# date from TDC
		/// </summary>
		/// <returns></returns>
		private DateTime GetDateFromTDC(int tdc)
		{
			//The base date from where the calculation of
			//the number of trading days and the dates start.
			DateTime baseDate = new  DateTime(1899, 12, 31);
			// Inverts GetTDCFromDate by adding two weekend days for each completed five-day week.
			// A multiple of five is the Friday that ends a week, so it gets one fewer gap. For
			// example, 5 gives day 5, 6 gives 6 + 2 = 8 (a Monday), and 10 gives 10 + 2 = 12 (a
			// Friday).
			int tmpAdd = 0;
			if (tdc%5 ==0) tmpAdd = 1;
			int addDays = tdc/5 - tmpAdd;
			int actualAddDays = tdc + addDays * 2;
			return baseDate.AddDays(actualAddDays);
		}


		/// <summary>
		/// Helper function to get the D(x)
		/// </summary>
		/// <returns></returns>
		private DateTime GetDate(int timeback)
		{
			// Counts timeback trading days from the current working day. For example, on a Monday
			// with count 6, a timeback of -1 gives count 5, which is the previous Friday.
			DateTime dt = GetCurrentWorkingDay();
			int tdcNumber = GetTDCFromDate(dt);
			return GetDateFromTDC(tdcNumber + timeback);
		}
		#endregion

		#endregion
		#endregion

		#region Static Utilities
		/// <summary>
		/// store the instance of DALNORIADate
		/// </summary>
		public static readonly VantageDate Date = new VantageDate();
		#endregion
	}
}

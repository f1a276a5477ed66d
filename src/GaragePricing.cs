/*
 * Looks up fixed in-game prices: each method maps a product key, bike type, level or count to an
 * integer price. A value that matches no case falls back to a default price. String keys must
 * match exactly, so a null or differently cased key also gets the default.
 */
using System.Collections.Generic;

public static class GaragePricing
{
	private static Dictionary<string, int> priceTable1;

	private static Dictionary<string, int> priceTable2;

	public static int GetPrice_Decal(string product)
	{
		// Keys "1" to "10" step up by 2 from 18 to 36, so "4" costs 24, while any other key costs
		// 30.
		switch (product)
		{
			case "1":
				return 18;
			case "2":
				return 20;
			case "3":
				return 22;
			case "4":
				return 24;
			case "5":
				return 26;
			case "6":
				return 28;
			case "7":
				return 30;
			case "8":
				return 32;
			case "9":
				return 34;
			case "10":
				return 36;
		}
		return 30;
	}

	public static int GetPrice_Avatar(string product)
	{
		return 500;
	}

	public static int GetPrice_Color(string product)
	{
		// Colour names are case-sensitive, so "Red" gets the 600 default.
		switch (product)
		{
			case "red":
				return 500;
			case "green":
				return 550;
			case "yellow":
				return 550;
			case "gray":
				return 600;
			case "blue":
				return 600;
			case "white":
				return 650;
			case "black":
				return 714;
		}
		return 600;
	}

	public static int GetPrice_Bike(BikeType bike)
	{
		switch (bike)
		{
			case BikeType.Bike2:
				return 5960;
			case BikeType.Bike3:
				return 5000;
		}
		return 5000;
	}

	public static int GetPrice_Turbo(int level)
	{
		switch (level)
		{
			case 1:
				return 643;
			case 2:
				return 892;
		}
		return 750;
	}

	public static int GetPrice_Axle(int level)
	{
		switch (level)
		{
			case 1:
				return 286;
			case 2:
				return 357;
		}
		return 300;
	}

	public static int GetPrice_Shield(int count)
	{
		// Counts of 5 and 10 are bundle prices, and any other count costs 800 each, so 3 costs
		// 2400.
		switch (count)
		{
			case 5:
				return 4000;
			case 10:
				return 7500;
		}
		return count * 800;
	}

	public static int GetPrice_Magnet()
	{
		return 500;
	}
}

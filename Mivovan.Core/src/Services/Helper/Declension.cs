/*
 * Chooses one of three noun forms to match a count, going by its last two digits.
 */
namespace Mivovan.Core.Services.Helper
{
	public class Declension
	{
		public static string GetDeclension(int number, string nominativ, string genetiv, string plural)
		{
			number = number % 100;
			// Teens take the plural form. 111 reduces to 11, which is plural, while 121 reduces to
			// 21 and then 1, giving nominativ. Negative counts fall to plural.
			if (number >= 11 && number <= 19)
			{
				return plural;
			}

			var i = number % 10;
			switch (i)
			{
				case (1):
					return nominativ;
				case (2):
				case (3):
				case (4):
					return genetiv;
				default:
					return plural;
			}
		}
	}
}

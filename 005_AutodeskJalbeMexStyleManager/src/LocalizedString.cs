/*
 * Pairs a locale number with non-null text; the locale is fixed at construction and only the text
 * can change later.
 */
using System ;
using System.Globalization ;
namespace Autodesk.JalbeMex.StyleManager
{
	public class LocalizedString
	{
		private int _locale ;

		private string _text ;

		public int Locale
		{
			get
			{
				return _locale ;
			}
		}
		public string Text
		{
			get
			{
				return _text ;
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException() ;
				}
				_text = value ;
			}
		}

		public LocalizedString(ref int locale, ref string text)
		{
			// Validate locale
			try
			{
				// Building a CultureInfo is the only check on the locale, and the instance is
				// thrown away; an unknown number lets its exception escape the constructor.
				new CultureInfo(locale) ;
			}
			catch (Exception)
			{
				throw ;
			}
			// Validate text
			if (text == null)
			{
				throw new System.ArgumentNullException() ;
			}
			_locale = locale ;
			_text = text ;
		}
		public void Dump()
		{
		}
	}
}

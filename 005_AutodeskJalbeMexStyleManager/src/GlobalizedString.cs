using System ;
using System.Collections ;
using System.Globalization ;
using System.Resources ;
using System.Runtime.InteropServices ;
namespace Autodesk.JalbeMex.StyleManager
{
	/// <summary>Provides access to multiple locale-specific strings.</summary>
	/// <remarks>
	/// If you want to use this to access strings defined in a satellite resource assembly, first
	/// use .NET's ResourceManager to load an instance of this type, and then use this object to
	/// acess locale-specific strings.
	/// </remarks>
	/// <example>
	/// ResourceManager rm = AssemblyResources ;
	/// GlobalizedString gs = rm.GetObject("SomeResourceName") ;
	/// int locale = System.Thread.CurrentThread.CurrentUICulture.LCID ;
	/// string localizedString = gs.GetString(ref locale) ;
	/// </example>
	public class GlobalizedString
	{
		/// <summary>
		/// Each locale starts as invariant and is then overwritten in the constructor;
		/// FindBestMatch tries them in the order they are declared here.
		/// </summary>
		private int _inventorLocale ;
		private int _inventorNeutralLocale ;
		private int _currentUiLocale ;
		private int _currentUiNeutralLocale ;
		private int _currentLocale ;
		private int _currentNeutralLocale ;
		private int _installedUiLocale ;
		private int _installedUiNeutralLocale ;
		private ArrayList _localizedStrings ;
		private LocalizedString _bestMatch ;

		/// <summary>Constant set in .NET framework, CultureInfo.LCID, for the invariant locale.</summary>
		private const int InvariantLocale = 0x007f ;
		/// <summary>Integer of value 0.  Not a valid locale per the CultureInfo class.  Returned to indicate error.</summary>
		public const int InvalidLocale = 0 ;
		/// <summary>English-US locale.  U.S. English.</summary>
		private const int EnglishUsLocale = 0X409 ;
		/// <summary>English locale.  Neutral English (Great Britain is dialect).</summary>
		private const int EnglishLocale = 9 ;

		/// <summary>Pass-through property to the internal ArrayList of LocalizedStrings.</summary>
		public ArrayList LocalizedStrings
		{
			get
			{
				return _localizedStrings ;
			}
		}

		/// <summary>Creates a globalized string.</summary>
		/// <remarks>
		/// The following locales are assigned by querying various properties and code objects.  The 
		/// order is significant in the case of the GetString lookup by locale process.  It moves up 
		/// from most specific, to Inventor neutral, to current UI specific, to current neutral, to 
		/// current locale, to current neutral, to installed UI, to installed UI neutral, to en_US, to 
		/// en, to the first item in the ArrayList.
		/// </remarks>
		/// <remarks>
		/// InventorLocale{ApprenticeServer.Locale}, 
		/// InventorNeutralLocale{Parent(ApprenticeServer.Locale)}, 
		/// CurrentUiLocale{CurrentUICulture.LCID}, 
		/// CurrentUiNeutralLocale{Parent(CurrentUICulture)}, 
		/// CurrentLocale{CurrentCulture.LCID}, 
		/// CurrentNeutralLocale{Parent(CurrentCulture)}, 
		/// InstalledUiLocale{InstalledUICulture.LCID}, 
		/// InstalledUiNeutralLocale{Parent(InstalledUICulture)}, 
		/// en_UsLocale, 
		/// enLocale, 
		/// FirstItemInArrayList
		/// </remarks>
		public GlobalizedString()
		{
			_inventorLocale = InvariantLocale ;
			_inventorNeutralLocale = InvariantLocale ;
			_currentUiLocale = InvariantLocale ;
			_currentUiNeutralLocale = InvariantLocale ;
			_currentLocale = InvariantLocale ;
			_currentNeutralLocale = InvariantLocale ;
			_installedUiLocale = InvariantLocale ;
			_installedUiNeutralLocale = InvariantLocale ;
			_localizedStrings = new ArrayList() ;
			try
			{
				// Reads the Apprentice server locale first; if that call throws, the exception is
				// rethrown and no instance is created.
				_inventorLocale = Utilities.oApprentice.Locale ;
				_inventorNeutralLocale = NeutralLocale (ref _inventorLocale) ;
				// System.Threading.Thread.CurrentThread < this is really a CurrentUICulture
				_currentUiLocale = CultureInfo.CurrentUICulture.LCID ;
				CultureInfo currentNeutralThread = CultureInfo.CurrentUICulture ;
				_currentUiNeutralLocale = NeutralLocale (ref currentNeutralThread) ;
				// This assigns the thread's UI culture to the same object it was read from, so the
				// thread's culture is left as it was.
				CultureInfo.CurrentUICulture = currentNeutralThread ;
				// System.Globalization.CultureInfo.CurrentCulture < regional settings of thread >
				_currentLocale = CultureInfo.CurrentCulture.LCID ;
				CultureInfo currentNeutralCulture = CultureInfo.CurrentCulture ;
				_currentNeutralLocale = NeutralLocale (ref currentNeutralCulture) ;
				CultureInfo.CurrentCulture = currentNeutralCulture ;
				//  System.Globalization.CultureInfo.InstalledUICulture < MUI culture >
				_installedUiLocale = CultureInfo.InstalledUICulture.LCID ;
				CultureInfo installedUiNeutralCulture = CultureInfo.InstalledUICulture ;
				_installedUiNeutralLocale = NeutralLocale (ref installedUiNeutralCulture) ;
			}
			catch(Exception)
			{
				throw ;
			}
		}
		/// <summary>Adds a LocalizedString to this instance.</summary>
		/// <returns>
		/// false if the LocalizedString.Locale is the same as one of the existing LocalizedString(s).
		/// </returns>
		public bool Add(ref LocalizedString localizedString)
		{
			// A null argument is rejected before the cached best match is cleared, so the cache
			// survives a failed call.
			if (localizedString == null)
			{
				throw new System.ArgumentNullException() ;
			}
			// Clear to force re-evaluation
			_bestMatch = null ;
			int locale = localizedString.Locale ;
			if (FindExact(ref locale) == null)
			{
				_localizedStrings.Add(localizedString) ;
				return true ;
			}
			else
			{
				return false ;
			}
		}
		/// <summary>If exists, removes the LocalizedString of the specified locale.</summary>
		public bool Remove(ref int locale)
		{
			// Zero is the error value, so it is rejected here instead of being searched for.
			if (locale == InvalidLocale)
			{
				throw new System.ArgumentNullException() ;
			}
			// Clear to force re-evaluation
			_bestMatch = null ;
			LocalizedString exactMatch = FindExact(ref locale) ;
			if (exactMatch != null)
			{
				_localizedStrings.Remove(exactMatch) ;
				return true ;
			}
			else
			{
				return false ;
			}
		}
		/// <summary>Retrieves a LocalizedString by locale (default first best).</summary>
		public LocalizedString GetString([Optional, DefaultParameterValue(0)] ref Int32 locale)
		{
			if (locale != InvalidLocale)
			{
				return FindExact(ref locale) ;
			}
			else
			{
				return FindBestMatch() ;
			}
		}
		public void Dump()
		{
			foreach (LocalizedString localizedString in _localizedStrings)
			{
				localizedString.Dump() ;
			}
		}
		/// <summary>
		/// Returns the parent culture's LCID, for example 0x409 gives 9; a culture whose parent is
		/// invariant keeps its own LCID.
		/// </summary>
		private int NeutralLocale(ref int specificLocale)
		{
			int neutralLocale = specificLocale ;
			try
			{
				// An LCID that .NET does not know makes this constructor throw, and the exception
				// goes to the caller.
				CultureInfo culture = new CultureInfo(specificLocale) ;
				if (culture.Parent.LCID != InvariantLocale)
				{
					neutralLocale = culture.Parent.LCID ;
				}
			}
			catch (Exception)
			{
				throw ;
			}
			return neutralLocale ;
		}
		private int NeutralLocale(ref CultureInfo specificLocale)
		{
			int neutralLocale = specificLocale.LCID ;
			try
			{
				if (specificLocale.Parent.LCID != InvariantLocale)
				{
					neutralLocale = specificLocale.Parent.LCID ;
				}
			}
			catch (Exception)
			{
				throw ;
			}
			return neutralLocale ;
		}
		private LocalizedString FindExact(ref int locale)
		{
			foreach (LocalizedString ls in _localizedStrings)
			{
				if (ls.Locale == locale)
				{
					return ls ;
				}
			}
			return null ;
		}
		/// <summary>
		/// The result is cached until Add or Remove clears it, so later changes to locale settings
		/// are not seen by an existing instance.
		/// </summary>
		private LocalizedString FindBestMatch()
		{       
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}
      
			_bestMatch = FindExact(ref _inventorLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			_bestMatch = FindExact(ref _inventorNeutralLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			_bestMatch = FindExact(ref _currentUiLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			_bestMatch = FindExact(ref _currentUiNeutralLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			_bestMatch = FindExact(ref _currentLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			_bestMatch = FindExact(ref _currentNeutralLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			_bestMatch = FindExact(ref _installedUiLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			_bestMatch = FindExact(ref _installedUiNeutralLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			int fallbackLocale = EnglishUsLocale ;
			_bestMatch = FindExact(ref fallbackLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			fallbackLocale = EnglishLocale ;
			_bestMatch = FindExact(ref fallbackLocale) ;
			if (_bestMatch != null)
			{
				return _bestMatch ;
			}

			// Last resort is the first entry added; when there are none, null is returned and is
			// not cached.
			if (_localizedStrings.Count > 0)
			{
				_bestMatch = (LocalizedString)_localizedStrings[0] ;
			}
			return _bestMatch ;
		}
	} // class GlobalizedString
} // namespace Autodesk.JalbeMex.StyleManager

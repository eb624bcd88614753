/*
 * Wraps one style's XML element and loads its names, one per locale, from its direct Name children
 * into a GlobalizedString. BuildStyleDependencyGraph then resolves SubStyle descendants through
 * the owning library into two-way links, with substyles stored here and this style added to each
 * target's superstyles. DetermineDifferences compares two styles by collection, best-match name
 * and locale, then by an order-independent text form of their XML, to set a match status on both.
 * CloneFromSource swaps in another style's element, names and substyle links, resolved in this
 * style's library. When loading fails, a resource message is stored in ErrorText before the
 * exception is rethrown.
 */
using System ;
using System.Collections ;
using System.Resources ;
using System.Text ;
using System.Xml ;
using Microsoft.VisualBasic ;
namespace Autodesk.JalbeMex.StyleManager
{
	public class Style
	{
		private StyleLibrary _styleLibrary ;
		private StyleCollection _styleCollection ;
		private XmlElement _xmlElement ;
		private GlobalizedString _names ;
		private ArrayList _substyles ;
		private ArrayList _superstyles ;

		public enum MatchStatusEnum
		{
			/// <summary>Not enough cataloging information to determine status</summary>
			Unknown,
			/// <summary>No other matching names</summary>
			Unique,
			/// <summary>At least one other matching name but no descriptive matches</summary>
			Partial,
			/// <summary>Matching name and one or more descriptive matches</summary>
			Full,
		}
		private MatchStatusEnum _matchStatus ;
		private string _normalizedText ;
		private string _errorText ;
		const string C_NAME_ELEMENT_NAME = "Name" ;
		const string C_SUBSTYLE_ELEMENT_NAME = "SubStyle" ;
		const string C_INTERNAL_NAME_ATTRIBUTE_NAME = "InternalName" ;
		const string C_LANGUAGE_ATTRIBUTE_NAME = "Language" ;
		const string C_COLLECTION_ATTRIBUTE_NAME = "Collection" ;

		public StyleLibrary StyleLibrary
		{
			get
			{
				return _styleLibrary ;
			}
		}
		public StyleCollection StyleCollection
		{
			get
			{
				return _styleCollection ;
			}
		}
		public XmlElement XmlElement
		{
			get
			{
				return _xmlElement ;
			}
		}
		/// <summary>
		/// IndexerName exposes this indexer as "Name" to other .NET languages; the default of 0
		/// makes GetString return the best-match name rather than an exact locale.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Name")]
		public LocalizedString this[Int32 locale = 0]
		{
			get
			{
				return _names.GetString(ref locale) ;
			}
		}
		public GlobalizedString Names
		{
			get
			{
				return _names ;
			}
		}
		public ArrayList Substyles
		{
			get
			{
				return _substyles ;
			}
		}
		public ArrayList Superstyles
		{
			get
			{
				return _superstyles ;
			}
		}
		public MatchStatusEnum MatchStatus
		{
			get
			{
				return _matchStatus ;
			}
			set
			{
				_matchStatus = value ;
			}
		}
		public string NormalizedText
		{
			get
			{
				if (string.IsNullOrEmpty(_normalizedText))
				{
					// Computed on first read and cached; CloneFromSource empties the cache so the
					// next read rebuilds it from the new element.
					_normalizedText = AlphabetizeElements(ref _xmlElement) ;
				}
				return _normalizedText ;
			}
		}
		public string ErrorText
		{
			get
			{
				return _errorText ;
			}
		}

		/// <summary>Constructs a Style</summary>
		/// <param name="theStyleLibrary">the Style Library that contains these Style(s)</param>
		/// <param name="theStyleCollection">the parent Style Collection</param>
		/// <param name="theStyleElement">the XML element of the Style</param>
		public Style(ref StyleLibrary theStyleLibrary, ref StyleCollection theStyleCollection, ref XmlElement theStyleElement )
		{
			_names = new GlobalizedString() ;
			_substyles = new ArrayList() ;
			_superstyles = new ArrayList() ;
			if (theStyleLibrary == null || theStyleCollection == null || theStyleElement == null)
			{
				throw new ArgumentNullException() ;
			}
			_styleLibrary = theStyleLibrary ;
			_styleCollection = theStyleCollection ;
			_xmlElement = theStyleElement ;
			// "Name" selects only direct children, whereas the SubStyle query below searches all
			// descendants.
			foreach (XmlElement xmlNameElement in _xmlElement.SelectNodes(C_NAME_ELEMENT_NAME) )
			{
				string theNameText = string.Empty ;
				int theLocale ;
				LocalizedString localizedString ;
				try
				{
					theNameText = xmlNameElement.InnerText ;
					// Conversion.Val reads the leading number of the Language text and ignores
					// what follows, so "42abc" yields 42; a missing attribute makes GetNamedItem
					// return null, and the resulting exception goes to the catch below.
					theLocale = (int)System.Math.Round(Conversion.Val(xmlNameElement.Attributes.GetNamedItem(C_LANGUAGE_ATTRIBUTE_NAME).Value)) ;
					localizedString = new LocalizedString(ref theLocale, ref theNameText) ;
					// Add's result is ignored, so when two Name elements share a locale the first
					// is kept and the second is dropped without error.
					_names.Add(ref localizedString) ;
				}
				catch (Exception)
				{
					// theNameText is still empty here if the failure came before InnerText was
					// read.
					_errorText = SafeLoadString("FailedToLoadStyleN", _styleCollection[0].Text, theNameText) ;
					throw ;
				}
			}
			_matchStatus = MatchStatusEnum.Unknown ;
		}
		public void BuildStyleDependencyGraph()
		{
			// ".//" matches SubStyle elements at any depth below this style, so nested references
			// count as this style's substyles.
			foreach (XmlElement xmlSubstyleElement in _xmlElement.SelectNodes(string.Format(".//{0}", C_SUBSTYLE_ELEMENT_NAME)))
			{
				string theStyleCollectionName = string.Empty ;
				string theStyleName = string.Empty ;
				XmlAttribute xmlInternalNameAttribute ;
				XmlAttribute xmlLanguageAttribute ;
				string theSubstyleInternalName ;
				int theSubstyleLanguage ;
				Style theSubstyle ;
				LocalizedString localizedString ;
				try
				{
					theStyleName = xmlSubstyleElement.InnerText ;
					// The Collection attribute holds the internal name of the target collection; a
					// SubStyle lacking either this or Language is skipped with no error.
					xmlInternalNameAttribute = (XmlAttribute)xmlSubstyleElement.Attributes.GetNamedItem(C_COLLECTION_ATTRIBUTE_NAME) ;
					xmlLanguageAttribute = (XmlAttribute)xmlSubstyleElement.Attributes.GetNamedItem(C_LANGUAGE_ATTRIBUTE_NAME) ;
					if (xmlInternalNameAttribute != null && xmlLanguageAttribute != null)
					{
						theSubstyleInternalName = xmlInternalNameAttribute.InnerText ;
						theSubstyleLanguage = (int)System.Math.Round(Conversion.Val(xmlLanguageAttribute.InnerText)) ;
						// An empty name or collection, or a locale of 0 (what Val returns for text
						// with no leading number), is turned into an XmlException so it reaches
						// the handler below.
						if ((theStyleName == string.Empty) || (theSubstyleInternalName == string.Empty) || (theSubstyleLanguage == GlobalizedString.InvalidLocale))
						{
							throw new XmlException() ;
						}
						// string.Equals is ordinal and case-sensitive, so only these exact
						// spellings are skipped.
						if(string.Equals(theSubstyleInternalName,"Colors") || string.Equals(theSubstyleInternalName, "Materials"))
						{
							//We do not show the substyle relationship for Colors and Materials, 
							//but since they don't show up on the Style panel it doesn't cause problems
							continue;
						}
						StyleCollection theStyleCollection = _styleLibrary.GetStyleCollection(ref theSubstyleInternalName) ;
						// Assigned only after the collection lookup succeeds; the catch block
						// tests it to tell a failed lookup from a failed style lookup.
						theStyleCollectionName = theStyleCollection[0].Text ;
						localizedString = new LocalizedString(ref theSubstyleLanguage, ref theStyleName) ;
						// The target must already exist in its collection, otherwise null comes
						// back and is turned into an error; the substyle is matched by name and
						// locale.
						theSubstyle = theStyleCollection.GetStyle(ref localizedString) ;
						if (theSubstyle == null)
						{
							throw new XmlException() ;
						}
						// Neither list checks for duplicates, so a SubStyle repeated in the XML is
						// linked twice in both directions.
						AddSubstyle(ref theSubstyle) ;
						Style self = this ;
						theSubstyle.AddSuperstyle(ref self) ;
					}
				}
				catch (Exception)
				{
					// Without a resolved collection name or a style name the generic load message
					// is used; otherwise the message also names the substyle's collection and
					// style.
					if ((string.Empty == theStyleCollectionName) || (string.Empty == theStyleName))
					{
						_errorText = SafeLoadString("FailedToLoadStyleN", _styleCollection[0].Text, this[0].Text) ;
					}
					else
					{
						string theFormatString = StyleManager.StyleResources.GetString("FailedToResolveSubstyleReferencesN") ;
						this._errorText = string.Format(theFormatString, _styleCollection[0].Text, this[0].Text, theStyleCollectionName, theStyleName) ;
					}
					throw ;
				}
			}
		}
		public void AddSubstyle(ref Style theSubstyle)
		{
			_substyles.Add(theSubstyle) ;
		} 
		public void RemoveSubstyle(ref Style theSubstyle)
		{
			if (_substyles.Contains(theSubstyle))
			{
				_substyles.Remove(theSubstyle) ;
			}
		}
		public void AddSuperstyle(ref Style theSuperstyle)
		{
			_superstyles.Add(theSuperstyle) ;
		} 
		public void RemoveSuperstyle(ref Style theSuperstyle)
		{
			if (_superstyles.Contains(theSuperstyle))
			{
				_superstyles.Remove(theSuperstyle) ;
			}
		}
		/// <summary>determine if a feature is partially or fully matches</summary>
		public static void DetermineDifferences(ref Style firstStyle, ref Style secondStyle)
		{
			// Both null: nothing is set. Exactly one null: that style becomes Unique. Otherwise a
			// different collection internal name or best-match name (both compared ignoring case)
			// or a different locale sets both to Unknown; matching normalized XML gives Full, and
			// anything else gives Partial.
			if (firstStyle != null || secondStyle != null)
			{
				if (firstStyle != null && secondStyle == null)
				{
					firstStyle._matchStatus = MatchStatusEnum.Unique ;
					return ;
				}
				if (firstStyle == null && secondStyle != null)
				{
					secondStyle._matchStatus = MatchStatusEnum.Unique ;
					return ;
				}
				if (String.Compare(firstStyle.StyleCollection.InternalName, secondStyle.StyleCollection.InternalName, true) != 0
					|| String.Compare(firstStyle[0].Text, secondStyle[0].Text, true) != 0
					|| firstStyle[0].Locale != secondStyle[0].Locale)
				{
					firstStyle.MatchStatus = MatchStatusEnum.Unknown ;
					secondStyle.MatchStatus = MatchStatusEnum.Unknown ;
				}
				else if (firstStyle.NormalizedText.Length == secondStyle.NormalizedText.Length
					&& String.Compare(firstStyle.NormalizedText, secondStyle.NormalizedText, true) == 0)
				{
					firstStyle._matchStatus = MatchStatusEnum.Full ;
					secondStyle._matchStatus = MatchStatusEnum.Full ;
				}
				else
				{
					firstStyle._matchStatus = MatchStatusEnum.Partial ;
					secondStyle._matchStatus = MatchStatusEnum.Partial ;
				}
			}
		}
		public bool CloneFromSource(ref Style theSourceStyle, ref XmlNode newNode)
		{
			// The element, names and substyle links are all replaced; the superstyles list is left
			// as it is.
			_xmlElement = (XmlElement)newNode ;
			_names.LocalizedStrings.Clear() ;
			foreach (LocalizedString sourceLocalizedString in theSourceStyle.Names.LocalizedStrings)
			{
				int locale = sourceLocalizedString.Locale ;
				string text = sourceLocalizedString.Text ;
				// Fresh LocalizedString objects are made so the two styles share no name entries.
				LocalizedString localizedString = new LocalizedString(ref locale, ref text) ;
				_names.Add(ref localizedString) ;
			}
			Style self = this ;
			// This detaches this style from its old substyles' superstyle lists and then clears
			// _substyles, so only the source's substyles are linked below.
			foreach (Style substyle in _substyles)
			{
				substyle.RemoveSuperstyle(ref self) ;
			}
			_substyles.Clear() ;
			foreach (Style sourceSubstyle in theSourceStyle.Substyles)
			{
				string internalName = sourceSubstyle.StyleCollection.InternalName ;
				// The lookup runs in this style's own library, so the copied links point to
				// same-named styles there, not to the source's styles.
				StyleCollection styleCollection = _styleLibrary.GetStyleCollection(ref internalName) ;
				LocalizedString localized = sourceSubstyle[0] ;
				Style style = styleCollection.GetStyle(ref localized) ;
				if (style == null)
				{
					// By this point the element, names and any substyles linked so far have
					// already been replaced.
					return false ;
				}
				this.AddSubstyle(ref style) ;
				style.AddSuperstyle(ref self) ;
			}
			_matchStatus = MatchStatusEnum.Unknown ;
			_normalizedText = string.Empty ;
			return true ;
		}
		public override string ToString()
		{
			return this[0].Text ;
		}
		public void Dump()
		{
			if (_substyles.Count > 0)
			{
				foreach (Style substyle in _substyles)
				{
				}
			}
		}
		private static string AlphabetizeElements(ref XmlElement xmlElement)
		{
			// Builds element name + sorted attributes + (inner text when there is exactly one
			// child node) + ">" + sorted child forms + "<". For <A y="2" x="1"><C/><B>t</B></A>
			// this gives "Ax1y2>BtC<". A lone child element also triggers the inner-text rule, so
			// its text appears twice.
			StringBuilder sb = new StringBuilder(xmlElement.Name, xmlElement.OuterXml.Length) ;
			sb.Append(AlphabetizeAttributes(ref xmlElement)) ;
			if (xmlElement.ChildNodes.Count == 1)
			{
				sb.Append(xmlElement.InnerText) ;
			}
			ArrayList childrenNames = new ArrayList() ;
			XmlNodeList childNodes = xmlElement.SelectNodes("*") ;
			if (childNodes.Count > 0)
			{
				sb.Append(">") ;
			}
			foreach (XmlNode childNode in childNodes)
			{
				XmlElement childElement = (XmlElement)childNode ;
				childrenNames.Add(AlphabetizeElements(ref childElement)) ;
			}
			// Sorting the recursive child forms makes sibling order irrelevant to the result.
			childrenNames.Sort() ;
			foreach (string text in childrenNames)
			{
				sb.Append(text) ;
			}
			if (childNodes.Count > 0)
			{
				sb.Append("<") ;
			}
			return sb.ToString() ;
		}
		private static string AlphabetizeAttributes(ref XmlElement xmlElement)
		{
			int estimatedSize = 0 ;
			ArrayList names = new ArrayList() ;
			foreach (XmlAttribute nameAttributeOuterXml in xmlElement.Attributes)
			{
				// Name and value are joined with no separator, so each string sorts by attribute
				// name first.
				names.Add(nameAttributeOuterXml.Name + nameAttributeOuterXml.Value) ;
				estimatedSize = estimatedSize + ((nameAttributeOuterXml.Name.Length + nameAttributeOuterXml.Value.Length)) ;
			}
			names.Sort() ;
			StringBuilder sb = new StringBuilder(estimatedSize) ;
			foreach (string text in names)
			{
				sb.Append(text) ;
			}
			return sb.ToString() ;
		}
		/// <summary>
		/// The optional items let callers pass fewer than three format values; they are forwarded
		/// by reference to the shared helper.
		/// </summary>
		private static string SafeLoadString(string strName, string item0 = "", string item1 = "", string item2 = "")
		{
			ResourceManager resourceManager = StyleManager.StyleResources ;
			return Utilities.SafeLoadString(ref resourceManager, ref strName, ref item0, ref item1, ref item2) ;
		}

} // class Style
} // namespace Autodesk.JalbeMex.StyleManager

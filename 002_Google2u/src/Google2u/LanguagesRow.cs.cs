/*
 * Holds one row of localized text, with one string per language column, each trimmed when the row
 * is built. Values can be read back by column position through the indexer or
 * GetStringDataByIndex, by column key through GetStringData, or all at once through ToString.
 * Position order, key mapping and ToString output all follow the same twelve-column sequence, from
 * en at 0 to th at 11, which matches the count that Length reports.
 */
namespace Google2u {
	using System;
	using UnityEngine;
	using System.Collections.Generic;
	
	[System.Serializable]
	public class LanguagesRow : IGoogle2uRow {
		
		/// <summary>
		/// Every language argument must be non-null because Trim is called on each one. Leading and
		/// trailing whitespace is stripped, so a cell such as " Hello " is stored as "Hello".
		/// </summary>
		public LanguagesRow(string __lang_id, string __en, string __ko, string __zh_CN, string __ja, string __de, string __fr, string __es, string __ru, string __it, string __ar, string __id, string __th) {
			_en = __en.Trim ();
			_ko = __ko.Trim ();
			_zh_CN = __zh_CN.Trim ();
			_ja = __ja.Trim ();
			_de = __de.Trim ();
			_fr = __fr.Trim ();
			_es = __es.Trim ();
			_ru = __ru.Trim ();
			_it = __it.Trim ();
			_ar = __ar.Trim ();
			_id = __id.Trim ();
			_th = __th.Trim ();
		}
		
		/// <summary>
		/// The field order matches the index order used by GetStringDataByIndex, with en at 0 and
		/// th at 11.
		/// </summary>
		public string _en ;
		public string _ko ;
		public string _zh_CN ;
		public string _ja ;
		public string _de ;
		public string _fr ;
		public string _es ;
		public string _ru ;
		public string _it ;
		public string _ar ;
		public string _id ;
		public string _th ;

		private static Dictionary< string,int > hx = null;
		
		//Length (Number of Properties)
		public int Length { get { return 12; } }

		//Indexer(int)
		public string this[int i] { 
			// This delegates to GetStringDataByIndex, so an index outside 0 to 11 gives an empty
			// string instead of an exception.
			get { return GetStringDataByIndex(i); }
		}
		
		//To Get Specific Data By Index
		public string GetStringDataByIndex(int index) {
            // The value starts as the empty string, so an index such as -1 or 12 matches no case
            // and falls through to return empty.
            string val = string.Empty;
			switch (index) {
		        	            case 0 :
					val = _en.ToString ();
					break;
		        	            case 1 :
					val = _ko.ToString ();
					break;
		        	            case 2 :
					val = _zh_CN.ToString ();
					break;
		        	            case 3 :
					val = _ja.ToString ();
					break;
		        	            case 4 :
					val = _de.ToString ();
					break;
		        	            case 5 :
					val = _fr.ToString ();
					break;
		        	            case 6 :
					val = _es.ToString ();
					break;
		        	            case 7 :
					val = _ru.ToString ();
					break;
		        	            case 8 :
					val = _it.ToString ();
					break;
		        	            case 9 :
					val = _ar.ToString ();
					break;
		        	            case 10 :
					val = _id.ToString ();
					break;
		        	            case 11 :
					val = _th.ToString ();
					break;
			}
			
			return val;
		}
		
		public string GetStringData(string colID) {
			string val = string.Empty;
			
			      			// Keys are compared exactly and case-sensitively. The key "zh-CN" uses
			      			// a hyphen even though its field uses an underscore, and an unknown
			      			// key such as "EN" returns the empty string.
			      			if ( colID == "en" )
				val = _en.ToString ();
			      			else if ( colID == "ko" )
				val = _ko.ToString ();
			      			else if ( colID == "zh-CN" )
				val = _zh_CN.ToString ();
			      			else if ( colID == "ja" )
				val = _ja.ToString ();
			      			else if ( colID == "de" )
				val = _de.ToString ();
			      			else if ( colID == "fr" )
				val = _fr.ToString ();
			      			else if ( colID == "es" )
				val = _es.ToString ();
			      			else if ( colID == "ru" )
				val = _ru.ToString ();
			      			else if ( colID == "it" )
				val = _it.ToString ();
			      			else if ( colID == "ar" )
				val = _ar.ToString ();
			      			else if ( colID == "id" )
				val = _id.ToString ();
			      			else if ( colID == "th" )
				val = _th.ToString ();
			
			return val;
		}

		//Parsed value Outputs
		public override string ToString() {
			// This builds one line of "{key : value} " pairs in column order, each followed by a
			// space, so the result always ends with a trailing space.
			string itemsAsStrings = string.Empty;

			itemsAsStrings += "{en : " + _en.ToString () + "} ";					
			itemsAsStrings += "{ko : " + _ko.ToString () + "} ";					
			itemsAsStrings += "{zh-CN : " + _zh_CN.ToString () + "} ";					
			itemsAsStrings += "{ja : " + _ja.ToString () + "} ";					
			itemsAsStrings += "{de : " + _de.ToString () + "} ";					
			itemsAsStrings += "{fr : " + _fr.ToString () + "} ";					
			itemsAsStrings += "{es : " + _es.ToString () + "} ";					
			itemsAsStrings += "{ru : " + _ru.ToString () + "} ";					
			itemsAsStrings += "{it : " + _it.ToString () + "} ";					
			itemsAsStrings += "{ar : " + _ar.ToString () + "} ";					
			itemsAsStrings += "{id : " + _id.ToString () + "} ";					
			itemsAsStrings += "{th : " + _th.ToString () + "} ";					
			
			return itemsAsStrings;
		}
	}
}

// Replacement for the Google2u asset's interfaces IGoogle2uRow and IGoogle2uDB, which its exported sheet classes (Languages, LanguagesRow) implement.
namespace Google2u
{
	// A row of an exported sheet: a cell by its column name.
	public interface IGoogle2uRow
	{
		string GetStringData(string colID);
	}

	// An exported sheet: a row by its row name.
	public interface IGoogle2uDB
	{
		IGoogle2uRow GetGenRow(string in_RowString);
	}
}

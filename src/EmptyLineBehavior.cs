// What CsvFileReader returns for an empty line.
namespace LocalizationTool.CsvTool
{
	public enum EmptyLineBehavior
	{
		NoColumns,
	}
}

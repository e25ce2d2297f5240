/*
 * Names the four cell sides used as keys into a cell's border style.
 */
namespace ExcelOpenXmlPlugin
{
	public enum Border
	{
		Left,
		Right,
		Top,
		Bottom
	}
}

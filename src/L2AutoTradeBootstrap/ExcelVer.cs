/*
 * Names three Excel releases, each backed by its integer version number.
 */
namespace L2AutoTradeBootstrap
{
	public enum ExcelVer : int
	{
		v2003 = 11,
		v2007 = 12,
		v2010 = 14,
	}
}

/*
 * Right, Left, Bottom and Top are bit flags that combine (Right | Left = 3); the cross kinds count
 * up one by one from 16.
 */
namespace Mimenia.SDK.Road
{
	public enum RoadPointType
	{
		None = 0,
		Right = 1,
		Left = 2,
		LineLR = Right | Left,
		Bottom = 4,
		Top = 8,
		LineUD = Bottom | Top,
		CrossLR = 16,
		CrossTB,
		CrossLeft,
		CrossRight,
		CrossTop,
		CrossBottom,
		CrossRailway
	}
}

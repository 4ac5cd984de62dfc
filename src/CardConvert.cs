/*
 * Maps a CARD_TYPE to a display label by its integer value, so the array order must match the enum
 * order.
 */
using UnityEngine;

public static class CardConvert
{
	private static string[] typeKorea = new string[]
	{
		"노말",
		"레어",
		"에픽",
		"약화",
		"아이템",
		"제니훈",
		"꽝"
	};

	public static string ToKorea(this CARD_TYPE type) => typeKorea[(int)type];
}

/*
 * Shared enumerations and three small interfaces used across the game; nothing here runs. Several
 * enums end in a Count or COUNT member equal to the number of members before it, so code can size
 * arrays or loop over them. Several start at None = -1 so that the first real member is 0.
 */
using System;
using UnityEngine;

public enum TOP_MENU
{
	File,
	Edit,
}
public enum NORMAL_CATEGORY
{
	All = 0,
	Isedol,
	Wakgood,
	Waktaverse,
	Remix,
	Short,
	New,
	Count
}
public enum STORY_STATE
{
	None = -1,
	Invite,
	Main1,
	Main2,
	Main3,
	Win1,
	Win2,
	Win3,
	Defeat1,
	Defeat2,
	Defeat3,
	Clear,
}
public enum RANK
{
	/// <summary>
	/// Mark and None sit below zero so that Noob is 0. Record.GetScoreBase casts a grade index
	/// straight to RANK, so index 0 gives Noob and index 5 gives Kagae.
	/// </summary>
	Mark = -2,
	None = -1,
	Noob,
	Chicken,
	Pro,
	Bob,
	Hacker,
	Kagae,
}
public enum KEY
{
	Key4,
	Key5,
}
public enum NOTE
{
	Single,
	Long,
}
public enum NUMSIGN
{
	Plus,
	Equal,
	Minus,
}
public enum STORY_CATEGORY
{
	DontShow = -1,
	INE,
	JINGBURGER,
	LILPA,
	JURURU,
	GOSEGU,
	VIICHAN,
	ISEDOL,
	WAKGOOD,
	Count,
}
public enum DISPLAY_MODE
{
	FullScreen,
	Window,
	Count,
}
public enum REFRESH_RATE
{
	RATE60,
	RATE90,
	RATE120,
	RATE144,
	RATE165,
	RATE180,
	RATE200,
	RATE240,
	COUNT,
}
public enum BEAT_METER
{
	None = -1,
	BEAT3,
	BEAT4
	// 박자표
}
public enum GAMEMODE
{
	OFF,
	PLUS,
	AUTO,
	MINUS,
	COUNT
}
public enum PATTERN
{
	OFF, // 기본 방식
	MIRROR, // 라인 반전 패턴
	RANDOM, // 노트 섞임 패턴
	COUNT
}
public enum MODE
{
	None = -1,
	Messi,
	Angel,
	Wakgood,
	Minsu,
	Count
}
public enum MUSIC_CATEGORY
{
	None = -1,
	INE,
	JINGBURGER,
	LILPA,
	JURURU,
	GOSEGU,
	VIICHAN,
	ISEDOL,
	WAKGOOD,
	WAKTAVERSE,
	REMIX,
	Short,
	Count,
}
public enum MUSIC_STATE
{
	Challenge,
	Clear,
	Fail
}
public enum STORY_DIFFICULT
{
	Easy, // 이지
	Normal,
	Hard,
	Hell,
	Count,
}
public enum SE_HIT
{
	SNARE,
	CHAP,
	CLAP,
	TEMBURINE,
	WATERDROP,
	KEYBOARD,
	COUNT
}
/// <summary>
/// Perfect through Miss are 0 to 4 and index Record's JUDGE_PER_RATE and JUDGE_PER_SCORE tables, so
/// their order matters. Record also compares judges by value against its cut judge.
/// </summary>
public enum JUDGE
{
	None = -1,
	Perfect = 0,
	Great,
	Good,
	Bad,
	Miss,
	Count
}
public enum SKIN_MEMBER
{
	DEFAULT,
	INE,
	JINGBURGER,
	LILPA,
	JURURU,
	GOSEGU,
	VIICHAN,
	WAKGOOD,
	COUNT
}
public enum CLOSET_OPTION
{
	MODE,
	PATTERN,
	RATE,
	CIRCLE_NOTE,
	HIT,
	SKIN,
}
public enum CARD
{
	None = -1,
	Break,
	Tree,
	Noobpro,
	Snail,
	TrueEye,
	FalseEye,
	Penchi,
	Tool,
	Bmw,
	Water,
	Gomem,
	Subscribe,
	Pop,
	Thief,
	Drops,
	Wakcho,
	Tree2,
	Snail2,
	Break2,
	Tool2,
	Bmw2,
	Noobpro2,
	TrueEye2,
	Wakcho2
}
public enum CARD_TYPE
{
	Passive1,
	Passive2,
	Passive3,
	Debuff,
	Item,
	Equip,
	Nothing
}

public interface ISoloButtons<T>
{
	void Setup(T data);
	void OnSwitchSelected(bool isOn);
	RectTransform Rect { get; }
}
public interface IEditIndex
{
	RectTransform rect { get; set; }
	int editIndex { get; set; }
}
public interface IBundle
{
	void RegestedEvent(Action save, Action load);
}

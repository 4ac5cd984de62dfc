/// <summary>
/// Extension methods turn story and music category values into Korean display names, and story
/// categories into single characters, by indexing fixed arrays with the enum's integer value.
/// DontShow and None return fixed strings instead.
/// </summary>
public static class MemberConvert
{
    static string[] memberKorea = { "아이네", "징버거", "릴파", "주르르", "고세구", "비챤", "이세돌", "우왁굳", "왁타버스", "팬메이드", "쇼츠" };
    public static string ToKorea(this STORY_CATEGORY member)
    {
        if (member == STORY_CATEGORY.DontShow)
            return "등장하지 않음";
        return memberKorea[(int)member];
    }

    static char[] memberKey = { 'i', 'b', 'l', 'j', 'g', 'v', 'd', 'w' };

    public static char ToKey(this STORY_CATEGORY member)
    {
        return memberKey[(int)member];
    }

    public static string ToKorea(this MUSIC_CATEGORY member)
    {
        if (member == MUSIC_CATEGORY.None)
            return "???";
        return memberKorea[(int)member];
    }
}
